/*
 * Builds a fresh game world for each test and drives it one simulated frame at a time through the
 * static Host stubs. Its helpers press the picker shortcut, click drawn elements by text or
 * tooltip, and wait in frames. Tests run one at a time because these helpers and Plugin.Instance
 * are shared static state.
 */
using System;
using System.IO;
using System.Linq;
using RunestoneSigns;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RunestoneSigns.Tests
{
  // A world as the example builds it: the player at the origin targeting sign 1 two units in
  // front, built before the plug-in loads with the default config.
  public abstract class InGame : IDisposable
  {
    protected const string ConfigPath = "BepInEx/config/local.runestonesigns.cfg";
    protected readonly Player player;
    protected readonly Sign sign;
    protected Plugin plugin;

    protected InGame()
    {
      // Removes any config an earlier test edited, so each load starts from the default shortcut.
      if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
      player = Host.World();
      sign = Host.Sign(new Vector3(0, 0, 2), "Sign 1");
      Host.Look(sign);
      plugin = Host.Load<Plugin>();
      Host.Frame();
    }

    /// <summary>
    /// Unity's bool operator makes this false once a test has already unloaded the plug-in.
    /// </summary>
    public void Dispose() { if (plugin) Host.Unload(plugin); }

    protected static bool PickerOpen => Plugin.Instance?.Picker?.Open == true;
    protected static void Open() => Host.Frame(KeyCode.K, new[] { KeyCode.LeftControl });
    protected static void Click(string text) => Host.Frame(click: Host.Drawn.First(d => d.Text == text || d.Tooltip == text).Rect.center);
    /// <summary>
    /// Counts 60 frames per second: Wait(.27f) runs frames 0 to 16, 17 in all.
    /// </summary>
    protected static void Wait(float seconds) { for (int i = 0; i < seconds * 60; i++) Host.Frame(); }
    protected static bool Shows(string text) => Host.Drawn.Any(d => d.Text == text);
    protected ZDO Zdo => sign.GetComponent<ZNetView>().GetZDO();
    protected void Apply(string title) { Open(); Click(title); Click("Apply"); }
  }

  internal static class Art
  {
    // A catalog folder of its own, each entry with the shipped placeholder art.
    public static string Catalog(params string[] lines)
    {
      string root = Directory.CreateTempSubdirectory().FullName;
      File.WriteAllLines(Path.Combine(root, "catalog.tsv"), lines);
      // Only three-field lines get images; comments, blank lines and malformed lines stay in the
      // file without art.
      foreach (string[] f in lines.Select(l => l.Split('\t')).Where(f => f.Length == 3))
        foreach (string kind in new[] { "signs", "thumbs" })
        {
          Directory.CreateDirectory(Path.Combine(root, kind, f[0]));
          File.Copy(Path.Combine(AppContext.BaseDirectory, "assets", kind, "oak", "barley.jpg"), Path.Combine(root, kind, f[0], f[1] + ".jpg"), true);
        }
      return root;
    }
  }
}
