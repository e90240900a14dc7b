/*
 * Exercises the loaded plug-in end to end in the InGame world. Each test presses keys or clicks
 * drawn elements frame by frame, then checks what is drawn, the design id stored on the sign's
 * ZDO, the sign's text widget and the control state Host reports. Requests reach the owner either
 * through the picker or straight through the Apply RPC, which tests the owner's checks apart from
 * the picker.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RunestoneSigns.Tests
{
  public class JobTests : InGame
  {
    /// <summary>
    /// An empty string here means the sign shows its vanilla text.
    /// </summary>
    private string Stored => Zdo.GetString(SignSkin.Key);

    // A request as a client's picker sends it, a moment after the last one.
    private void Request(string id)
    {
      // Waits out the cooldown that refuses an immediate second apply, then calls the RPC directly
      // with the current stored value as the expected prior design, so only the rule under test
      // can refuse it.
      Wait(.3f);
      sign.GetComponent<ZNetView>().InvokeRPC("RunestoneSigns.Apply.v1", id, Stored, 0);
    }

    [Fact]
    public void LoadBindsHotkeyReadsCatalogPatchesAndSkinsSigns()
    {
      Host.Unload(plugin);
      TextWriter console = Console.Out;
      var log = new StringWriter();
      Console.SetOut(log);
      // The finally restores the process-wide console even if loading throws.
      try { plugin = Host.Load<Plugin>(); } finally { Console.SetOut(console); }
      Assert.Contains("8 catalog entries", log.ToString());
      Assert.Contains("Open picker = LeftControl + K", File.ReadAllText(ConfigPath));
      Assert.True(Harmony.HasAnyPatches("local.runestonesigns"));
      Assert.True(sign.GetComponent<SignSkin>());
      // A sign spawned after load gets the component too, not only signs present at load.
      Assert.True(Host.Sign(new Vector3(0, 0, 3), "Sign 2").GetComponent<SignSkin>());
    }

    [Fact]
    public void EditedShortcutOpensPickerAndShowsInHint()
    {
      Host.Unload(plugin);
      // Edits the written binding while unloaded; the plug-in reads it on the next load.
      File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("= LeftControl + K", "= LeftAlt + J"));
      plugin = Host.Load<Plugin>();
      Assert.EndsWith("\n[LeftAlt + J] Sign style", sign.GetHoverText());
      Open();
      Assert.False(PickerOpen);
      Host.Frame(KeyCode.J, new[] { KeyCode.LeftAlt });
      Assert.True(PickerOpen);
      Host.Unload(plugin);
      // A binding of None disables the picker shortcut, so typed input can't open it.
      File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("= LeftAlt + J", "= None"));
      plugin = Host.Load<Plugin>();
      Host.Frame(type: "x");
      Assert.False(PickerOpen);
    }

    [Fact]
    public void HoverHintOnlyOnSignsThePlayerMayEdit()
    {
      Assert.Equal("Sign 1\n[LeftControl + K] Sign style", sign.GetHoverText());
      // Twenty units back the player is out of reach, so the hint disappears.
      player.transform.position = new Vector3(0, 0, -20);
      Assert.Equal("Sign 1", sign.GetHoverText());
      player.transform.position = Vector3.zero;
      // A ward by another creator that covers the sign also hides the hint.
      PrivateArea ward = Host.Ward(new Vector3(0, 0, 2), 10, creator: 7);
      Assert.Equal("Sign 1", sign.GetHoverText());
      UnityEngine.Object.Destroy(ward.gameObject);
      Zdo.Set("signlink_src", "another sign");
      Assert.Equal("Sign 1", sign.GetHoverText());
      Sign notice = Host.Sign(new Vector3(1, 0, 2), "Sign 2");
      notice.gameObject.name = "sign_notice(Clone)";
      Assert.Equal("Sign 2", notice.GetHoverText());
    }

    [Fact]
    public void ShortcutOpensPickerOnlyOnTargetedSignInReach()
    {
      Host.Look(null);
      Open();
      Assert.False(PickerOpen);
      Host.Look(sign);
      player.transform.position = new Vector3(0, 0, -20);
      Open();
      Assert.False(PickerOpen);
      player.transform.position = Vector3.zero;
      Open();
      Assert.True(PickerOpen);
      // The open picker frees the cursor and turns game input off without opening the menu.
      Assert.Equal("menu: closed, cursor: free, game input: off", Host.Controls());
    }

    [Fact]
    public void ShortcutAsKeyEventAloneOpensPicker()
    {
      // K alone doesn't count; with LeftControl held, the key event alone is enough.
      Host.Frame(KeyCode.K, keyEventOnly: true);
      Assert.False(PickerOpen);
      Host.Frame(KeyCode.K, new[] { KeyCode.LeftControl }, keyEventOnly: true);
      Assert.True(PickerOpen);
    }

    [Fact]
    public void BrowseStylesSearchPagesAndSelect()
    {
      // An empty catalog folder has no entries, so the picker shows a notice instead of styles.
      plugin.Catalog = new Catalog(Directory.CreateTempSubdirectory().FullName);
      Open();
      Assert.True(Shows("Artwork is not installed. This development build cannot apply skins."));
      Host.Frame(KeyCode.Escape);
      plugin.Catalog = new Catalog(Art.Catalog(Enumerable.Range(1, 10).Select(i => "oak\tcrate-" + i + "\tCrate " + i.ToString("00"))
        .Append("frosthold\tfurs\tFurs and Hides").ToArray()));
      plugin.Thumbs = new TextureCache(plugin.Catalog, 24, true);
      plugin.Full = new TextureCache(plugin.Catalog, 48, false);
      Open();
      Click("Frosthold");
      Assert.True(Shows("1 / 1 | 1 labels") && Shows("Furs and Hides"));
      Click("Oak");
      Assert.True(Shows("1 / 2 | 10 labels"));
      // Nine thumbnails at 160x88 fill page 1, so ten oak entries take two pages and Crate 10
      // lands on page 2.
      Assert.Equal(9, Host.Drawn.Count(d => d.Text == "160x88"));
      Click("Next page");
      Assert.True(Shows("2 / 2 | 10 labels") && Shows("Crate 10"));
      // Search ignores case: CRATE 0 matches Crate 01 to Crate 09, nine labels, but not Crate 10.
      // The typed x then empties the result, and Backspace removes it again.
      Host.Frame(type: "CRATE 0");
      Assert.True(Shows("1 / 1 | 9 labels"));
      Host.Frame(type: "x");
      Assert.True(Shows("No labels match your search."));
      Host.Frame(KeyCode.Backspace);
      Assert.True(Shows("1 / 1 | 9 labels"));
      // Apply stays disabled until an entry is chosen; choosing one also loads its 512x282 full
      // image.
      Assert.False(Host.Drawn.Single(d => d.Text == "Apply").Enabled);
      Click("Crate 05");
      Assert.True(Shows("512x282"));
      Assert.True(Host.Drawn.Single(d => d.Text == "Apply").Enabled);
    }

    [Fact]
    public void EscapeCancelAndCloseButtonCloseWithMenuHeldOff()
    {
      Open();
      // Escape closes the picker and locks the cursor. Game input stays off through another Escape
      // on the next frame and comes back after one quiet frame; only then does Escape open the
      // menu.
      Host.Frame(KeyCode.Escape);
      Assert.False(PickerOpen);
      Assert.Equal("menu: closed, cursor: locked, game input: off", Host.Controls());
      Host.Frame(KeyCode.Escape);
      Assert.Equal("menu: closed, cursor: locked, game input: off", Host.Controls());
      Host.Frame();
      Assert.Equal("menu: closed, cursor: locked, game input: on", Host.Controls());
      Host.Frame(KeyCode.Escape);
      Assert.StartsWith("menu: open", Host.Controls());
      foreach (string button in new[] { "Cancel", "Close picker" })
      {
        Open();
        Click(button);
        Assert.False(PickerOpen);
      }
    }

    [Fact]
    public void ApplyStoresDesignAndDrawsArtworkFittedToBoard()
    {
      Apply("Barley Stores");
      Assert.False(PickerOpen);
      Assert.Equal("oak/barley", Stored);
      Host.Frame();
      RawImage art = Host.Artwork(sign);
      Assert.Equal((512, 282), (art.texture.width, art.texture.height));
      Assert.False(sign.m_textWidget.enabled);
      Transform board = sign.transform.Find("New/wood_pole (1)");
      Bounds b = board.GetComponent<MeshFilter>().sharedMesh.bounds;
      // Compares world-space corners: the artwork's rectangle must match the board mesh bounds in
      // x and y to three decimals.
      Vector3 lo = board.TransformPoint(b.center - b.extents), hi = board.TransformPoint(b.center + b.extents);
      Rect r = art.rectTransform.rect;
      Vector3 p = art.rectTransform.TransformPoint(new Vector2(r.x, r.y)), q = art.rectTransform.TransformPoint(new Vector2(r.x + r.width, r.y + r.height));
      Assert.Equal(lo.x, Math.Min(p.x, q.x), 3);
      Assert.Equal(hi.x, Math.Max(p.x, q.x), 3);
      Assert.Equal(lo.y, Math.Min(p.y, q.y), 3);
      Assert.Equal(hi.y, Math.Max(p.y, q.y), 3);
      // Waits past the cooldown before applying a second design.
      Wait(.3f);
      Open();
      Click("Frosthold");
      Click("Furs and Hides");
      Click("Apply");
      Host.Frame();
      Assert.Equal("frosthold/furs", Stored);
      // Replacing the design leaves one RawImage in the scene instead of adding another.
      Assert.Single(UnityEngine.Object.FindObjectsByType<RawImage>(FindObjectsSortMode.None));
    }

    [Fact]
    public void RestoreVanillaClearsDesignAndShowsText()
    {
      Apply("Barley Stores");
      Wait(.3f);
      Open();
      Click("Restore vanilla");
      Host.Frame();
      Assert.Equal("", Stored);
      Assert.True(sign.m_textWidget.enabled);
      Assert.False(Host.Artwork(sign));
    }

    [Fact]
    public void RefusalsShowAsStatusOrLeaveTheDesign()
    {
      Apply("Barley Stores");
      Open();
      Click("Apply");
      // A second apply right after the first is refused with a status, and the picker stays open.
      Assert.True(PickerOpen && Shows("Please wait, then try again"));
      Wait(.3f);
      // Changing the stored value behind the open picker makes its next apply stale.
      Zdo.Set(SignSkin.Key, "");
      Click("Apply");
      Assert.True(Shows("Sign changed; close and reopen the picker"));
      Host.Frame(KeyCode.Escape);
      player.m_maxInteractDistance = 7;
      // The player is about 6.2 units from the sign, sqrt(1.6² + 6²). That is within the raised
      // reach of 7, so the picker opens, yet the apply is refused.
      player.transform.position = new Vector3(0, -1.6f, -4);
      Apply("Barley Stores");
      Assert.True(Shows("Access denied or sign unavailable"));
      Host.Frame(KeyCode.Escape);
      player.transform.position = Vector3.zero;
      // Unknown ids and linked signs are refused without a message, and the design stays empty.
      Request("oak/unknown");
      Assert.Equal("", Stored);
      Zdo.Set("signlink_src", "another sign");
      Request("oak/barley");
      Assert.Equal("", Stored);
      Zdo.Set("signlink_src", "");
      // With another peer owning the sign, the picker waits for confirmation and reports none by
      // 6.1 seconds.
      Host.SetOwner(sign, 2);
      Apply("Barley Stores");
      Assert.True(Shows("Waiting for sign owner."));
      Wait(6.1f);
      Assert.True(Shows("No confirmation. Owner may lack the mod; reopen before retrying."));
    }

    [Fact]
    public void OwnerAllowsEditUnderWardsWhenAnyCoveringEnabledWardIsThePlayers()
    {
      // A covering ward by another creator refuses the request.
      PrivateArea foreign = Host.Ward(new Vector3(0, 0, 2), 10, creator: 7);
      Request("oak/barley");
      Assert.Equal("", Stored);
      // This ward is 5 units from the sign, inside its radius of 10, so the player's own covering
      // ward allows the edit despite the foreign one.
      PrivateArea own = Host.Ward(new Vector3(5, 0, 2), 10, creator: Host.PlayerID);
      Request("oak/barley");
      Assert.Equal("oak/barley", Stored);
      UnityEngine.Object.Destroy(own.gameObject);
      PrivateArea permitted = Host.Ward(new Vector3(0, 0, 2), 10, creator: 8, permitted: Host.PlayerID);
      Request("frosthold/furs");
      Assert.Equal("frosthold/furs", Stored);
      UnityEngine.Object.Destroy(permitted.gameObject);
      UnityEngine.Object.Destroy(foreign.gameObject);
      // A disabled foreign ward no longer blocks.
      Host.Ward(new Vector3(0, 0, 2), 10, creator: 7, enabled: false);
      Request("oak/barley");
      Assert.Equal("oak/barley", Stored);
    }

    [Fact]
    public void StoredValueDrawnWithinQuarterSecondAndDroppedBeyond64Units()
    {
      Zdo.Set(SignSkin.Key, "oak/barley");
      // 17 frames, about 0.28 s, are enough for the stored id to be drawn.
      Wait(.27f);
      Assert.True(Host.Artwork(sign) && !sign.m_textWidget.enabled);
      // At z = -63 the player is 65 units from the sign, beyond 64, so the artwork is dropped and
      // the text returns.
      player.transform.position = new Vector3(0, 0, -63);
      Wait(.27f);
      Assert.False(Host.Artwork(sign));
      Assert.True(sign.m_textWidget.enabled);
    }

    [Fact]
    public void UnloadRestoresTextUnregistersUnpatchesAndFreesTextures()
    {
      Apply("Barley Stores");
      Host.Frame();
      Texture art = Host.Artwork(sign).texture;
      Host.Unload(plugin);
      Assert.True(sign.m_textWidget.enabled);
      Assert.False(Host.Artwork(sign));
      // Unity's bool operator shows the cached texture was destroyed on unload.
      Assert.False(art);
      Assert.Equal("Sign 1", sign.GetHoverText());
      Assert.False(Harmony.HasAnyPatches("local.runestonesigns"));
      // Reloading attaches the component to the surviving sign again.
      plugin = Host.Load<Plugin>();
      Assert.True(sign.GetComponent<SignSkin>());
    }
  }
}
