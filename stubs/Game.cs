// Stand-in for the game the plug-in patches: only the members the plug-in calls, plain enough to
// run it. This process is one network peer; methods the plug-in patches are not inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class Sign : MonoBehaviour
{
  public TMP_Text m_textWidget;
#pragma warning disable CS0414 // read by the plug-in through reflection
  private bool m_isViewable = true;
#pragma warning restore CS0414

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void Awake() { }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public string GetHoverText() => m_textWidget.text;
}

public class Player : MonoBehaviour
{
  public static Player m_localPlayer;
  private static readonly List<Player> s_players = new List<Player>();
  public float m_maxInteractDistance = 5f;
  internal long m_playerID;
  internal GameObject m_hovering;

  private void Awake() => s_players.Add(this);
  private void OnDestroy() => s_players.Remove(this);
  public static List<Player> GetAllPlayers() => s_players;
  public GameObject GetHoverObject() => m_hovering;
  public bool IsDead() => false;
  public bool IsTeleporting() => false;
  public bool InCutscene() => false;
  public Vector3 GetEyePoint() => transform.position + new Vector3(0, 1.6f, 0);
  public long GetPlayerID() => m_playerID;

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal bool TakeInput() => true;
}

public class PlayerController : MonoBehaviour
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal bool TakeInput() => true;
}

public class GameCamera : MonoBehaviour
{
  public static GameCamera instance;
  private void Awake() => instance = this;
  private void LateUpdate() => UpdateMouseCapture();

  // Locks the cursor for mouse look, every frame.
  [MethodImpl(MethodImplOptions.NoInlining)]
  public void UpdateMouseCapture() => ZCursor.LockState = CursorLockMode.Locked;
}

public static class ZCursor
{
  public static CursorLockMode LockState;
  public static void Show() { } // the cursor is never drawn here
}

public class Menu : MonoBehaviour
{
  internal static bool visible;

  // Escape opens or closes the menu.
  [MethodImpl(MethodImplOptions.NoInlining)]
  private void Update() { if (ZInput.GetKeyDown(KeyCode.Escape, true)) visible = !visible; }
}

public static class ZInput
{
  internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
  internal static KeyCode pressed;
  public static bool GetKeyDown(KeyCode key, bool logWarning = true) => key != KeyCode.None && key == pressed;
  public static bool GetKey(KeyCode key, bool logWarning = true) => held.Contains(key);
}

public class Piece : MonoBehaviour
{
  internal long m_creator;
  public long GetCreator() => m_creator;
}

public class PrivateArea : MonoBehaviour
{
  private static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
  internal float m_radius;
  internal bool m_enabled = true;
  internal readonly List<long> m_permitted = new List<long>();

  private void Awake() => m_allAreas.Add(this);
  private void OnDestroy() => m_allAreas.Remove(this);
  private bool IsInside(Vector3 point, float radius) => Vector3.Distance(transform.position, point) < m_radius + radius;
  private bool IsEnabled() => m_enabled;
  private bool IsPermitted(long playerID) => m_permitted.Contains(playerID);

  // False when enabled wards cover the point and the local player neither created nor is
  // permitted on any of them.
  public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
  {
    long id = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0;
    var covering = m_allAreas.Where(a => a.IsEnabled() && a.IsInside(point, radius)).ToList();
    return covering.Count == 0 || covering.Any(a => a.GetComponent<Piece>().GetCreator() == id || a.IsPermitted(id));
  }
}

public class ZNetView : MonoBehaviour
{
  internal const long LocalPeer = 1;
  private ZDO m_zdo;
  private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

  private void Awake() => m_zdo = new ZDO(LocalPeer);
  public bool IsValid() => m_zdo != null;
  public ZDO GetZDO() => m_zdo;
  public bool IsOwner() => m_zdo.GetOwner() == LocalPeer;

  // A name registered twice throws, as a conflict.
  public void Register<T1, T2>(string name, Action<long, T1, T2> f) => m_functions.Add(name, f);
  public void Register<T1, T2, T3>(string name, Action<long, T1, T2, T3> f) => m_functions.Add(name, f);
  public void Unregister(string name) => m_functions.Remove(name);

  public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.GetOwner(), method, parameters);

  // A call for this peer runs its handler at once, with this peer as sender. No other peer runs
  // here, so a call for one is dropped, as when that peer lacks the mod.
  public void InvokeRPC(long target, string method, params object[] parameters)
  {
    if (target == LocalPeer && m_functions.TryGetValue(method, out Delegate f))
      f.DynamicInvoke(new object[] { LocalPeer }.Concat(parameters).ToArray());
  }
}

public class ZDO
{
  private long m_owner;
  private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
  public ZDO(long owner) { m_owner = owner; }
  public long GetOwner() => m_owner;
  internal void SetOwner(long owner) => m_owner = owner;
  public void Set(string name, string value) => m_values[name.GetStableHashCode()] = value;
  public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
  public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
  public long GetLong(int hash, long defaultValue = 0) => Get(hash, defaultValue);
  public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
  private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) && v is T t ? t : defaultValue;
}

public static class StringExtensionMethods
{
  // FNV-1a over the characters: the same on every run and every peer.
  public static int GetStableHashCode(this string str)
  {
    unchecked
    {
      int hash = (int)2166136261;
      foreach (char c in str) hash = (hash ^ c) * 16777619;
      return hash;
    }
  }
}

public static class Utils
{
  public static string GetPrefabName(GameObject gameObject) => gameObject.name.Replace("(Clone)", "");
}
