// Stand-in for Unity's immediate-mode GUI: only the members the plug-in calls. Nothing is
// rendered: each Repaint records what is drawn with its screen rect (Stubs.Host.Drawn), buttons
// take clicks mapped through GUI.matrix, and the focused text field takes typed characters.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public enum EventType { MouseDown, KeyDown, Repaint, Used }
  /// <summary>
  /// Only these keys exist here, and Unity numbers KeyCode differently (Backspace is 8 there), so
  /// only the names carry over.
  /// </summary>
  public enum KeyCode
  {
    None, Backspace, Escape,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
  }
  public enum FontStyle { Normal, Bold }
  public enum TextAnchor { MiddleLeft, MiddleCenter }
  public enum ScaleMode { StretchToFill, ScaleToFit }

  public sealed class Event
  {
    public static Event current;
    public EventType type;
    public KeyCode keyCode;
    public char character;
    public bool control, alt, shift;
    public Vector2 mousePosition;
    public void Use() => type = EventType.Used;
  }

  // One thing a Repaint drew: a label, button, field or texture, at its rect on the screen.
  public sealed class Drawn
  {
    public string Kind, Text, Tooltip;
    public bool Enabled;
    public Rect Rect;
  }

  public static class GUI
  {
    public static Matrix4x4 matrix = Matrix4x4.identity;
    public static Color color = Color.white, backgroundColor = Color.white;
    public static bool enabled = true;
    public static GUISkin skin = new GUISkin();
    internal static readonly List<Drawn> drawn = new List<Drawn>();
    private static readonly Dictionary<string, int> names = new Dictionary<string, int>();
    private static string nextName;
    private static int lastId;

    // Each OnGUI pass starts from the defaults; control ids count from 1 in drawing order.
    internal static void Begin(Event e)
    {
      Event.current = e;
      matrix = Matrix4x4.identity; color = backgroundColor = Color.white; enabled = true;
      names.Clear(); nextName = null; lastId = 0;
    }

    private static Rect OnScreen(Rect r)
    {
      Vector3 a = matrix.MultiplyPoint(new Vector2(r.x, r.y)), b = matrix.MultiplyPoint(new Vector2(r.x + r.width, r.y + r.height));
      return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
    }

    private static void Record(string kind, string text, Rect r, string tooltip = "")
    {
      if (Event.current.type == EventType.Repaint)
        drawn.Add(new Drawn { Kind = kind, Text = text, Tooltip = tooltip, Enabled = enabled, Rect = OnScreen(r) });
    }

    public static void Label(Rect position, string text, GUIStyle style) => Record("label", text, position);
    public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);
    public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => Record("texture", image.width + "x" + image.height, position);
    /// <summary>
    /// Draws and records nothing here, unlike Unity, which draws the box.
    /// </summary>
    public static void Box(Rect position, GUIContent content, GUIStyle style) { }

    /// <summary>
    /// Returns true on the mouse-down inside the rect; Unity's GUI.Button reports the click on the
    /// mouse-up that follows a press on it.
    /// </summary>
    public static bool Button(Rect position, GUIContent content, GUIStyle style)
    {
      if (content.text != "" || content.tooltip != "") Record("button", content.text, position, content.tooltip);
      Event e = Event.current;
      if (e.type != EventType.MouseDown || !enabled || !OnScreen(position).Contains(e.mousePosition)) return false;
      e.Use();
      return true;
    }

    /// <summary>
    /// Only appends a typed character or drops the last one on Backspace; Unity's text field also
    /// keeps a caret and a selection.
    /// </summary>
    public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
    {
      int id = ++lastId;
      if (nextName != null) names[nextName] = id;
      nextName = null;
      Record("field", text, position);
      Event e = Event.current;
      if (e.type != EventType.KeyDown || !enabled || GUIUtility.keyboardControl != id) return text;
      if (e.keyCode == KeyCode.Backspace && text.Length > 0) text = text.Substring(0, text.Length - 1);
      else if (e.character >= ' ' && text.Length < maxLength) text += e.character;
      else return text;
      e.Use();
      return text;
    }

    public static void SetNextControlName(string name) => nextName = name;
    public static void FocusControl(string name) => GUIUtility.keyboardControl = names.TryGetValue(name, out int id) ? id : 0;
    public static string GetNameOfFocusedControl()
      => names.FirstOrDefault(p => p.Value == GUIUtility.keyboardControl).Key ?? "";
  }

  public static class GUIUtility
  {
    public static int keyboardControl, hotControl;
  }

  public sealed class GUIContent
  {
    public static readonly GUIContent none = new GUIContent("", "");
    public string text, tooltip;
    public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
  }

  public sealed class GUISkin
  {
    public GUIStyle label = new GUIStyle(), button = new GUIStyle(), textField = new GUIStyle();
  }

  public sealed class GUIStyleState
  {
    public Texture2D background;
    public Color textColor;
    internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
  }

  public sealed class RectOffset
  {
    public int left, right, top, bottom;
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
  }

  public sealed class GUIStyle
  {
    public int fontSize;
    public FontStyle fontStyle;
    public bool wordWrap;
    public TextAnchor alignment;
    public RectOffset border, padding;
    public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
    public GUIStyle() { }
    public GUIStyle(GUIStyle other)
    {
      fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; alignment = other.alignment;
      border = other.border; padding = other.padding;
      normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
    }
  }
}
