/*
 * Tests Catalog parsing, searching and path lookup, plus TextureCache size limits and eviction,
 * directly with no world or plug-in, on folders built by Art.Catalog.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RunestoneSigns.Tests
{
  public class RuleTests
  {
    [Fact]
    public void CatalogReadsEntriesAndRejectsAnyBadLine()
    {
      // Comment and blank lines are skipped, and the same id in two folders yields two keys.
      var catalog = new Catalog(Art.Catalog("# comment", "", "oak\tbarley\tBarley", "frosthold\tbarley\tBarley"));
      Assert.Equal(new[] { "frosthold/barley", "oak/barley" }, catalog.Entries.Keys.OrderBy(k => k));
      // One bad line fails the whole catalog: two fields, folder pine, uppercase, a dot or leading
      // dash in the id, an 81-character title, or an embedded newline that repeats oak/barley.
      foreach (string bad in new[] { "oak\tbarley", "pine\tbarley\tB", "oak\tBarley\tB", "oak\tbar.ley\tB", "oak\t-barley\tB",
        "oak\tbarley\t" + new string('x', 81), "oak\tbarley\tB\noak\tbarley\tC" })
        Assert.Throws<InvalidDataException>(() => new Catalog(Art.Catalog("oak\tgood\tGood", bad)));
      // A folder with no catalog file gives an empty catalog rather than an error.
      Assert.Empty(new Catalog(Directory.CreateTempSubdirectory().FullName).Entries);
    }

    [Fact]
    public void SearchMatchesTitlesIgnoringCaseInOrdinalOrderAndPathsFollowIds()
    {
      string root = Art.Catalog("oak\tb\tbeta", "oak\ta\tAlpha", "oak\tc\tGamma ALPHA", "frosthold\td\tAlpha");
      var catalog = new Catalog(root);
      Assert.Equal(new[] { "Alpha", "Gamma ALPHA" }, catalog.Search("oak", "alpha").Select(e => e.Title));
      // Ordinal order puts uppercase first: A (65) and G (71) sort before b (98).
      Assert.Equal(new[] { "Alpha", "Gamma ALPHA", "beta" }, catalog.Search("oak", null).Select(e => e.Title));
      Assert.Equal(Path.Combine(root, "thumbs", "oak", "a.jpg"), catalog.PathFor("oak/a", true));
      Assert.Equal(Path.Combine(root, "signs", "oak", "a.jpg"), catalog.PathFor("oak/a", false));
      Assert.Null(catalog.PathFor("oak/z", false));
    }

    [Fact]
    public void TextureCacheTakesOnlyExactSizesUnderOneMiB()
    {
      string root = Art.Catalog("oak\ta\tA", "oak\tb\tB", "oak\tc\tC");
      // The full image for a is replaced by the smaller thumbnail and b is padded by 1 MiB, so the
      // cache refuses both while c loads at 282 high.
      File.Copy(Path.Combine(root, "thumbs", "oak", "a.jpg"), Path.Combine(root, "signs", "oak", "a.jpg"), true);
      string big = Path.Combine(root, "signs", "oak", "b.jpg");
      File.WriteAllBytes(big, File.ReadAllBytes(big).Concat(new byte[1048576]).ToArray());
      var catalog = new Catalog(root);
      var full = new TextureCache(catalog, 4, false);
      Assert.Null(full.Get("oak/a"));
      Assert.Null(full.Get("oak/b"));
      Assert.Equal(282, full.Get("oak/c").height);
      Assert.Equal(88, new TextureCache(catalog, 4, true).Get("oak/a").height);
    }

    [Fact]
    public void TextureCacheEvictsLeastRecentlyUsedAndNeverPinned()
    {
      var cache = new TextureCache(new Catalog(Art.Catalog("oak\ta\tA", "oak\tb\tB", "oak\tc\tC")), 2, true);
      Texture2D a = cache.Get("oak/a"), b = cache.Get("oak/b");
      cache.Get("oak/a");
      // Capacity 2: touching a made b least recently used, so loading c destroys b.
      Assert.True(cache.Get("oak/c"));
      Assert.False(b);
      Assert.True(a);
      cache.Get("oak/a", true);
      cache.Get("oak/c", true);
      // With a and c pinned, the full cache can't load b; releasing c, even twice, lets b load and
      // evict it.
      Assert.Null(cache.Get("oak/b"));
      cache.Release("oak/c");
      cache.Release("oak/c");
      Assert.True(cache.Get("oak/b"));
      Assert.True(a);
      Assert.Equal(2, cache.Count);
    }
  }
}
