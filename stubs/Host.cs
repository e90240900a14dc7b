// The host driver, used by the example and the tests: it plays the mod loader's part (load and
// unload the plug-in), the game's (the world, its signs and wards) and the engine's (frames of
// input, and what the last Repaint drew). It stands in for no real program.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Stubs
{
  public static class Host
  {
    public const long PlayerID = 100;
    public static IReadOnlyList<Drawn> Drawn => GUI.drawn;

    // A new world, everything before it destroyed: the menu, the camera and the local player at
    // the origin.
    public static Player World()
    {
      foreach (GameObject g in GameObject.all.ToArray()) Object.Destroy(g);
      GUI.drawn.Clear(); GUIUtility.keyboardControl = 0;
      Menu.visible = false; ZCursor.LockState = CursorLockMode.None;
      new GameObject("_GameMain", typeof(Menu), typeof(GameCamera));
      Player player = new GameObject("Player", typeof(ZNetView), typeof(PlayerController)).AddComponent<Player>();
      player.m_playerID = PlayerID;
      return Player.m_localPlayer = player;
    }

    // A vanilla sign the local player built: a valid network view this peer owns, the text
    // widget on a canvas, and the board mesh.
    public static Sign Sign(Vector3 at, string text)
    {
      var sign = new GameObject("sign(Clone)", typeof(ZNetView), typeof(Piece));
      sign.transform.localPosition = at;
      sign.GetComponent<Piece>().m_creator = PlayerID;
      var canvas = (RectTransform)Child("Canvas", sign.transform, typeof(RectTransform)).transform;
      canvas.localPosition = new Vector3(0, 1.5f, .06f);
      canvas.localRotation = new Quaternion(0, 1, 0, 0);
      canvas.localScale = Vector3.one * .01f;
      canvas.sizeDelta = new Vector2(200, 110);
      var widget = Child("Text", canvas, typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>();
      widget.rectTransform.sizeDelta = new Vector2(180, 90);
      widget.text = text;
      Child("wood_pole (1)", Child("New", sign.transform).transform, typeof(MeshFilter)).GetComponent<MeshFilter>().sharedMesh
        = new Mesh { bounds = new Bounds(new Vector3(0, 1.5f, 0), new Vector3(2, 1.1f, .1f)) };
      Sign component = sign.AddComponent<Sign>();
      component.m_textWidget = widget;
      return component;
    }

    private static GameObject Child(string name, Transform parent, params System.Type[] types)
    {
      var child = new GameObject(name, types);
      child.transform.SetParent(parent, false);
      return child;
    }

    public static PrivateArea Ward(Vector3 at, float radius, long creator, bool enabled = true, long permitted = 0)
    {
      var ward = new GameObject("guard_stone(Clone)", typeof(ZNetView), typeof(Piece));
      ward.transform.localPosition = at;
      ward.GetComponent<Piece>().m_creator = creator;
      PrivateArea area = ward.AddComponent<PrivateArea>();
      area.m_radius = radius; area.m_enabled = enabled;
      if (permitted != 0) area.m_permitted.Add(permitted);
      return area;
    }

    // Another peer, which does not run here, becomes the owner of the sign's ZDO.
    public static void SetOwner(Sign sign, long peer) => sign.GetComponent<ZNetView>().GetZDO().SetOwner(peer);

    // The player targets the sign's board, or nothing.
    public static void Look(Sign sign) => Player.m_localPlayer.m_hovering = sign ? sign.transform.Find("New/wood_pole (1)").gameObject : null;

    public static T Load<T>() where T : Component => new GameObject("BepInEx_Manager").AddComponent<T>();
    public static void Unload(Component plugin) => Object.Destroy(plugin.gameObject);

    // One frame: time moves on 1/60 s, Update then LateUpdate run on every live behaviour, then
    // OnGUI once for each input event (the pressed key, each typed character, the click) and once
    // for Repaint. keyEventOnly sends the pressed key as a GUI event alone, unseen by ZInput.
    public static void Frame(KeyCode press = KeyCode.None, KeyCode[] hold = null, string type = "", Vector2? click = null, bool keyEventOnly = false)
    {
      hold = hold ?? new KeyCode[0];
      Time.frameCount++;
      Time.unscaledTime += 1f / 60;
      ZInput.held.Clear();
      if (!keyEventOnly) ZInput.held.UnionWith(hold.Append(press));
      ZInput.pressed = keyEventOnly ? KeyCode.None : press;
      Send("Update");
      Send("LateUpdate");
      var events = new List<Event>();
      if (press != KeyCode.None)
        events.Add(new Event
        {
          type = EventType.KeyDown, keyCode = press,
          control = hold.Contains(KeyCode.LeftControl) || hold.Contains(KeyCode.RightControl),
          alt = hold.Contains(KeyCode.LeftAlt) || hold.Contains(KeyCode.RightAlt),
          shift = hold.Contains(KeyCode.LeftShift) || hold.Contains(KeyCode.RightShift)
        });
      events.AddRange(type.Select(c => new Event { type = EventType.KeyDown, character = c }));
      if (click is Vector2 at) events.Add(new Event { type = EventType.MouseDown, mousePosition = at });
      foreach (Event e in events) { GUI.Begin(e); Send("OnGUI"); }
      GUI.drawn.Clear();
      GUI.Begin(new Event { type = EventType.Repaint });
      Send("OnGUI");
    }

    private static void Send(string message)
    {
      foreach (Behaviour b in GameObject.all.SelectMany(g => g.components).OfType<Behaviour>().ToArray())
        if (b && b.enabled) Object.Send(b, message);
    }

    // The artwork drawn on a sign in place of its text, if any.
    public static RawImage Artwork(Sign sign)
      => sign.m_textWidget.transform.parent.children.Select(c => c.GetComponent<RawImage>()).FirstOrDefault(i => i);

    public static string Controls()
    {
      Player player = Player.m_localPlayer;
      return "menu: " + (Menu.visible ? "open" : "closed")
        + ", cursor: " + (ZCursor.LockState == CursorLockMode.Locked ? "locked" : "free")
        + ", game input: " + (player.TakeInput() && player.GetComponent<PlayerController>().TakeInput() ? "on" : "off");
    }
  }
}
