/*
 * Connects the mod to the game. It loads the artwork catalog from an assets folder beside the
 * plugin assembly, builds the texture caches and the picker, applies the Harmony patches and gives
 * each eligible sign already loaded a SignSkin. Each frame the shortcut is detected twice: by
 * polling ZInput in Update and from the IMGUI key event in OnGUI. Either path opens the picker on
 * the hovered sign when the local player may edit it. OnDestroy undoes this in order: picker,
 * skins, patches, caches, then the static instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace RunestoneSigns
{
  [BepInPlugin("local.runestonesigns", "Runestone Signs", "0.1.5")]
  public sealed class Plugin : BaseUnityPlugin
  {
    public static Plugin Instance;
    public Catalog Catalog;
    public TextureCache Full, Thumbs;
    public Picker Picker;
    public ConfigEntry<KeyboardShortcut> Hotkey;
    private Harmony harmony;

    void Awake()
    {
      Instance = this;
      Hotkey = Config.Bind("Controls", "Open picker",
        new KeyboardShortcut(KeyCode.K, KeyCode.LeftControl),
        "Target a vanilla sign, then press this shortcut. Change if another mod uses it.");
      Catalog = new Catalog(Path.Combine(Path.GetDirectoryName(Info.Location), "assets"));
      Full = new TextureCache(Catalog, 48, false);
      Thumbs = new TextureCache(Catalog, 24, true);
      Picker = new Picker(this);
      harmony = new Harmony("local.runestonesigns");
      // Patching before the scan means the Sign.Awake postfix attaches signs created later, while
      // the loop covers signs that are already awake.
      harmony.PatchAll(typeof(Plugin).Assembly);
      foreach (Sign existing in UnityEngine.Object.FindObjectsByType<Sign>(FindObjectsSortMode.None)) Attach(existing);
      Logger.LogInfo("Runestone Signs private candidate: " + Catalog.Entries.Count + " catalog entries");
    }

    void Update()
    {
      if (Picker == null) return;
      Picker.Tick();
      var player = Player.m_localPlayer;
      KeyboardShortcut shortcut = Hotkey.Value;
      // Fires only on the frame the main key goes down, with every modifier held, a main key other
      // than None and TakeInput reporting true; once the picker is open this path is skipped.
      if (!Picker.Open && player && shortcut.MainKey != KeyCode.None
          && ZInput.GetKeyDown(shortcut.MainKey, true)
          && shortcut.Modifiers.All(k => ZInput.GetKey(k, true)) && CanInput(player))
      {
        var hovered = player.GetHoverObject();
        Sign sign = hovered ? hovered.GetComponentInParent<Sign>() : null;
        if (sign && Eligible(sign) && SignSkin.CanEdit(sign, player))
        {
          Attach(sign); Picker.Show(sign);
        }
      }
    }

    /// <summary>
    /// Invokes the game's private Player.TakeInput by reflection; because InputPatch postfixes that
    /// method, this returns false while the picker is open.
    /// </summary>
    internal static bool CanInput(Player p)
    {
      var method = AccessTools.Method(typeof(Player), "TakeInput");
      return (bool)method.Invoke(p, null);
    }

    /// <summary>
    /// A second detection path driven by the IMGUI KeyDown event, with Control, Alt and Shift read
    /// from the event flags; Use consumes the event after opening, and Draw runs on every GUI pass.
    /// </summary>
    void OnGUI()
    {
      var e = Event.current;
      KeyboardShortcut shortcut = Hotkey.Value;
      Player player = Player.m_localPlayer;
      if (Picker != null && !Picker.Open && player && e.type == EventType.KeyDown
          && shortcut.MainKey != KeyCode.None
          && e.keyCode == shortcut.MainKey && shortcut.Modifiers.All(k => ModifierHeld(k, e))
          && CanInput(player))
      {
        GameObject hover = player.GetHoverObject();
        Sign sign = hover ? hover.GetComponentInParent<Sign>() : null;
        if (sign && Eligible(sign) && SignSkin.CanEdit(sign, player))
        {
          Attach(sign);
          Picker.Show(sign);
          e.Use();
        }
      }
      Picker?.Draw();
    }

    static bool ModifierHeld(KeyCode key, Event e)
    {
      if (key == KeyCode.LeftControl || key == KeyCode.RightControl) return e.control;
      if (key == KeyCode.LeftAlt || key == KeyCode.RightAlt) return e.alt;
      if (key == KeyCode.LeftShift || key == KeyCode.RightShift) return e.shift;
      return ZInput.GetKey(key, true);
    }

    /// <summary>
    /// Only the plain sign prefab qualifies: it must carry a Piece, have the prefab name exactly
    /// "sign" and have a network view with a valid ZDO.
    /// </summary>
    internal static bool Eligible(Sign sign)
    {
      return sign && sign.GetComponent<Piece>() && Utils.GetPrefabName(sign.gameObject) == "sign"
        && (sign.GetComponent<ZNetView>()?.IsValid() ?? false);
    }

    internal static void Attach(Sign sign)
    {
      // Repeated calls are harmless because a sign that already has a SignSkin is skipped, so the
      // scan in Awake and the patch may overlap.
      if (Instance && Eligible(sign) && !sign.GetComponent<SignSkin>())
        sign.gameObject.AddComponent<SignSkin>();
    }

    void OnDestroy()
    {
      // Skins are cleaned before the caches are disposed and Instance is cleared, so each skin can
      // still release its texture through Full and restore its text widget.
      Picker?.Dispose();
      foreach (var skin in UnityEngine.Object.FindObjectsByType<SignSkin>(FindObjectsSortMode.None))
      {
        skin.Cleanup();
        UnityEngine.Object.Destroy(skin);
      }
      harmony?.UnpatchSelf();
      Full?.Dispose(); Thumbs?.Dispose();
      Instance = null;
    }
  }

  [HarmonyPatch(typeof(Sign), "Awake")]
  static class AttachPatch
  {
    static void Postfix(Sign __instance) => Plugin.Attach(__instance);
  }

  [HarmonyPatch(typeof(Player), "TakeInput")]
  static class InputPatch
  {
    static void Postfix(ref bool __result)
    {
      if (Plugin.Instance?.Picker?.Open == true) __result = false;
    }
  }

  [HarmonyPatch(typeof(PlayerController), "TakeInput")]
  static class ControllerInputPatch
  {
    static void Postfix(ref bool __result)
    {
      // Also refuses input through frame Picker.SuppressMenuThrough inclusive; if it holds 1000,
      // frames up to 1000 report false.
      if (Plugin.Instance?.Picker?.Open == true
          || Time.frameCount <= Picker.SuppressMenuThrough) __result = false;
    }
  }

  // Keep the cursor free while the picker is open.
  [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
  static class CursorPatch
  {
    static bool Prefix()
    {
      if (Plugin.Instance?.Picker?.Open != true) return true;
      ZCursor.LockState = CursorLockMode.None;
      ZCursor.Show();
      return false;
    }
  }

  // Append the shortcut hint only for eligible signs the local player may edit.
  [HarmonyPatch(typeof(Sign), "GetHoverText")]
  static class HoverPatch
  {
    static void Postfix(Sign __instance, ref string __result)
    {
      if (Plugin.Instance && Plugin.Eligible(__instance)
          && SignSkin.CanEdit(__instance, Player.m_localPlayer))
        __result += "\n[" + Plugin.Instance.Hotkey.Value + "] Sign style";
    }
  }
}
