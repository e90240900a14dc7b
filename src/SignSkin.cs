/*
 * Draws catalog artwork over a sign's text and handles requests to change which artwork a sign
 * shows. A client asks for a change with a Request RPC carrying the id, the value it expects to
 * replace and a token. The peer that owns the ZDO validates the request, writes the id and answers
 * with a Reply RPC, which is routed to the picker. Separately, Update polls Refresh, which builds
 * or removes a RawImage over the text widget to match the stored id.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;

namespace RunestoneSigns
{
  // Presentation is derived from a value stored on the ZDO. The MonoBehaviour is only a
  // disposable renderer; removing the component cannot corrupt sign text.
  public sealed class SignSkin : MonoBehaviour
  {
    public const string Key = "runestonesigns.skin.v1";
    private const string Request = "RunestoneSigns.Apply.v1";
    private const string Reply = "RunestoneSigns.Reply.v1";
    private Sign sign; private ZNetView view; private RawImage image;
    private string rendered; private bool changedText, priorTextEnabled, registered;
    private float nextRefresh, nextRequest;
    public string Current => view && view.IsValid() ? view.GetZDO().GetString(Key) : "";

    // Never stack artwork over signs managed by Sign Link.
    public static bool SignLinkOwns(Sign s)
    {
      // Any of three ZDO keys marks the sign as taken: a nonzero long, a nonzero int or a
      // non-empty string.
      ZDO z = s ? s.GetComponent<ZNetView>()?.GetZDO() : null;
      return z != null && (z.GetLong("signlink_made".GetStableHashCode(), 0L) != 0L
        || z.GetInt("signlink_copy".GetStableHashCode(), 0) != 0
        || !string.IsNullOrEmpty(z.GetString("signlink_src".GetStableHashCode(), "")));
    }

    public static bool CanEdit(Sign s, Player p)
    {
      bool prefabOk = Plugin.Eligible(s);
      bool playerOk = p && !p.IsDead() && !p.IsTeleporting() && !p.InCutscene();
      bool close = playerOk && Vector3.Distance(p.GetEyePoint(), s.transform.position) <= p.m_maxInteractDistance;
      return prefabOk && close && PrivateArea.CheckAccess(s.transform.position, 0f, false, false)
        && !SignLinkOwns(s);
    }

    void Awake()
    {
      sign = GetComponent<Sign>(); view = GetComponent<ZNetView>();
      view.Register<string, string, int>(Request, Receive);
      view.Register<int, string>(Reply, Acknowledge);
      registered = true;
    }

    /// <summary>
    /// True means the request was sent, not applied; the result comes back through Acknowledge with
    /// the same token, and expected lets the owner reject the request if the stored value changed
    /// meanwhile.
    /// </summary>
    public bool Apply(string id, string expected, int token)
    {
      if (!CanEdit(sign, Player.m_localPlayer) || (id != "" && !Plugin.Instance.Catalog.Valid(id))) return false;
      view.InvokeRPC(Request, id, expected, token); return true;
    }

    private void Acknowledge(long sender, int token, string status)
    {
      if (!view || !view.IsValid() || sender != view.GetZDO().GetOwner()) return;
      Plugin.Instance?.Picker?.Acknowledge(this, token, status);
    }

    private void Receive(long sender, string id, string expected, int token)
    {
      if (!view.IsValid() || !view.IsOwner()) return;
      string status = "Access denied or sign unavailable";
      // The requester is the player whose ZDO is owned by the sender; with no match, player stays
      // null and the final check fails.
      var player = Player.GetAllPlayers().FirstOrDefault(p => p && p.GetComponent<ZNetView>()?.GetZDO()?.GetOwner() == sender);
      // The first failing check sets the status: rate limit, an id or expected value that is null
      // or over 120 characters, an unknown id, a stale expected value, then player state, reach
      // capped at 5 even when interact distance is larger, wards and signlink markers. Success
      // delays the next request by 0.25 s and zeroes nextRefresh so the owner redraws next frame.
      if (Time.unscaledTime < nextRequest)
        status = "Please wait, then try again";
      else if (id == null || id.Length > 120 || expected == null || expected.Length > 120
          || (id != "" && !Plugin.Instance.Catalog.Valid(id)))
        status = "Unknown sign design";
      else if (Current != expected)
        status = "Sign changed; close and reopen the picker";
      else if (player && !player.IsDead() && !player.IsTeleporting() && !player.InCutscene()
          && Vector3.Distance(player.GetEyePoint(), transform.position) <= Math.Min(player.m_maxInteractDistance, 5f)
          && WardAccess(player.GetPlayerID()) && !SignLinkOwns(sign))
      { nextRequest = Time.unscaledTime + 0.25f; view.GetZDO().Set(Key, id); status = "Applied"; nextRefresh = 0; }
      view.InvokeRPC(sender, Reply, token, status);
    }

    /// <summary>
    /// Only enabled wards containing the sign count. Access holds if any of them was created by or
    /// permits the player, or if none blocks: an owned and a foreign ward overlapping allow the
    /// change, while a lone foreign ward denies it.
    /// </summary>
    private bool WardAccess(long playerId)
    {
      var list = (System.Collections.Generic.List<PrivateArea>)AccessTools.Field(
        typeof(PrivateArea), "m_allAreas").GetValue(null);
      var inside = AccessTools.Method(typeof(PrivateArea), "IsInside");
      var enabled = AccessTools.Method(typeof(PrivateArea), "IsEnabled");
      var permitted = AccessTools.Method(typeof(PrivateArea), "IsPermitted");
      bool ownedAny = false, blocked = false;
      foreach (PrivateArea a in list)
      {
        if (!a || !(bool)enabled.Invoke(a, null)
            || !(bool)inside.Invoke(a, new object[] { transform.position, 0f })) continue;
        bool owned = a.GetComponent<Piece>().GetCreator() == playerId
          || (bool)permitted.Invoke(a, new object[] { playerId });
        ownedAny |= owned; blocked |= !owned;
      }
      return ownedAny || !blocked;
    }

    void Update() { if (Time.unscaledTime >= nextRefresh) { nextRefresh = Time.unscaledTime + .25f; Refresh(); } }

    public void Refresh()
    {
      Plugin p = Plugin.Instance;
      if (!p || !view || !view.IsValid() || !sign || !sign.m_textWidget) { ClearVisual(); return; }
      string id = Current;
      bool viewable = (bool)AccessTools.Field(typeof(Sign), "m_isViewable").GetValue(sign);
      var player = Player.m_localPlayer;
      // Artwork is removed when the sign isn't viewable, there is no local player, the player is
      // over 64 units away, the id isn't in the catalog or signlink markers are set.
      if (!viewable || !player || Vector3.Distance(player.transform.position, transform.position) > 64
          || !p.Catalog.Valid(id) || SignLinkOwns(sign)) { ClearVisual(); return; }
      if (id == rendered && image) return;
      ClearVisual();
      // ClearVisual pairs this Get with a Release of the same id; with no texture, rendered stays
      // null and the next refresh tries again.
      Texture2D art = p.Full.Get(id, true);
      if (!art) return;
      rendered = id;
      GameObject go = new GameObject("RunestoneSigns artwork", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
      image = go.GetComponent<RawImage>();
      RectTransform source = sign.m_textWidget.rectTransform, rect = image.rectTransform;
      rect.SetParent(source.parent, false);
      rect.localPosition = source.localPosition;
      rect.localRotation = source.localRotation;
      rect.localScale = source.localScale;
      rect.anchorMin = source.anchorMin; rect.anchorMax = source.anchorMax;
      rect.pivot = source.pivot; rect.sizeDelta = source.sizeDelta; rect.anchoredPosition3D = source.anchoredPosition3D;
      Vector2 available = source.rect.size;
      // Fits a 512:282 box inside the text area: a 2 by 1 area gives width min(2, 1.82) = 1.82 and
      // height 1.82 × 282 / 512 = 1.0.
      float width = Mathf.Min(available.x, available.y * 512f / 282f);
      rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
      rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, width * 282f / 512f);
      FitBoard(rect, source);
      image.texture = art; image.raycastTarget = false; rect.SetAsLastSibling();
      priorTextEnabled = sign.m_textWidget.enabled; sign.m_textWidget.enabled = false; changedText = true;
    }

    // Fit the artwork to the board mesh's footprint; if the mesh is unavailable,
    // keep the layout taken from the text widget rather than guessing coordinates.
    private void FitBoard(RectTransform rect, RectTransform original)
    {
      var mesh = transform.Find("New/wood_pole (1)")?.GetComponent<MeshFilter>();
      if (!mesh || !mesh.sharedMesh || !original.parent) return;
      Bounds b = mesh.sharedMesh.bounds;
      Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, 0f);
      Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, 0f);
      // Bits 0, 1 and 2 of i pick the x, y and z sign of each bounds corner; each corner goes to
      // world space, then into the text widget's parent space, whose x and y extremes form the
      // footprint.
      for (int i = 0; i < 8; i++)
      {
        Vector3 local = b.center + Vector3.Scale(b.extents,
          new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1,
          (i & 4) == 0 ? -1 : 1));
        Vector3 parent = original.parent.InverseTransformPoint(mesh.transform.TransformPoint(local));
        min = Vector3.Min(min, parent); max = Vector3.Max(max, parent);
      }
      Vector3 size = max - min;
      if (size.x <= 0 || size.y <= 0) return;
      // Centered anchors and pivot with unit scale and no rotation make the position and size
      // below read directly in parent units; z keeps the text widget's depth.
      rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(.5f, .5f);
      rect.localScale = Vector3.one; rect.localRotation = Quaternion.identity;
      rect.localPosition = new Vector3((min.x + max.x) * .5f, (min.y + max.y) * .5f,
        original.localPosition.z);
      rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
      rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
    }

    private void ClearVisual()
    {
      if (image) { UnityEngine.Object.Destroy(image.gameObject); image = null; }
      if (rendered != null) Plugin.Instance?.Full?.Release(rendered);
      rendered = null;
      if (changedText && sign && sign.m_textWidget) sign.m_textWidget.enabled = priorTextEnabled;
      changedText = false;
    }

    /// <summary>
    /// Plugin.OnDestroy calls this before destroying the component, and OnDestroy calls it again;
    /// the registered flag stops a second unregistration.
    /// </summary>
    public void Cleanup()
    {
      ClearVisual();
      if (registered && view) { view.Unregister(Request); view.Unregister(Reply); }
      registered = false;
    }
    void OnDestroy() => Cleanup();
  }
}
