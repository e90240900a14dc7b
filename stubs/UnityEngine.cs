// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro): only the members the
// plug-in calls, written from those calls. Objects, components, transforms and their math are
// real; nothing is rendered. Stubs.Host drives frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
  public enum FindObjectsSortMode { None }
  public enum TextureFormat { RGB24, RGBA32 }
  public enum TextureWrapMode { Clamp }
  public enum FilterMode { Bilinear }
  public enum CursorLockMode { None, Locked }

  public class Object
  {
    internal bool destroyed;
    // False when null or destroyed, as the engine's objects read.
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    // Runs at once: OnDestroy is called, then the object reads as false. A GameObject takes its
    // children and components with it.
    public static void Destroy(Object o)
    {
      if (!o) return;
      if (o is GameObject g)
      {
        foreach (Transform child in g.transform.children.ToArray()) Destroy(child.gameObject);
        g.transform.SetParent(null, false);
        foreach (Component c in g.components.ToArray()) Destroy(c);
        GameObject.all.Remove(g);
      }
      else if (o is Component c)
      {
        c.gameObject.components.Remove(c);
        Send(c, "OnDestroy");
      }
      o.destroyed = true;
    }

    public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
      => GameObject.all.SelectMany(g => g.components).OfType<T>().ToArray();

    // Unity messages (Awake, Update, OnGUI, OnDestroy) are found by name, as the engine does.
    internal static void Send(object target, string message)
      => target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
  }

  public sealed class GameObject : Object
  {
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    public string name;
    public Transform transform { get; }

    public GameObject(string name, params Type[] components)
    {
      this.name = name;
      all.Add(this);
      Type own = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
      transform = (Transform)AddComponent(own);
      foreach (Type t in components) if (t != own) AddComponent(t);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    // Awake runs at once.
    internal Component AddComponent(Type type)
    {
      var c = (Component)Activator.CreateInstance(type, true);
      c.gameObject = this;
      components.Add(c);
      Send(c, "Awake");
      return c;
    }

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T GetComponentInParent<T>() where T : Component
    {
      for (Transform t = transform; t; t = t.parent)
      {
        T found = t.gameObject.GetComponent<T>();
        if (found) return found;
      }
      return null;
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
  }

  public class Behaviour : Component { public bool enabled = true; }
  public class MonoBehaviour : Behaviour { }
  public sealed class CanvasRenderer : Component { }
  public sealed class MeshFilter : Component { public Mesh sharedMesh; }
  public sealed class Mesh : Object { public Bounds bounds; }

  public class Transform : Component
  {
    internal readonly List<Transform> children = new List<Transform>();
    public Transform parent { get; private set; }
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Vector3 position
    {
      get => parent ? parent.TransformPoint(localPosition) : localPosition;
      set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
    }

    // Local values are kept as they are, as with worldPositionStays false.
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
      parent?.children.Remove(this);
      parent = newParent;
      newParent?.children.Add(this);
    }

    public void SetAsLastSibling() { if (parent) { parent.children.Remove(this); parent.children.Add(this); } }

    public Transform Find(string path)
    {
      Transform t = this;
      foreach (string part in path.Split('/'))
        if (!(t = t.children.FirstOrDefault(c => c.gameObject.name == part))) return null;
      return t;
    }

    public Vector3 TransformPoint(Vector3 point)
    {
      Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
      return parent ? parent.TransformPoint(p) : p;
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
      if (parent) point = parent.InverseTransformPoint(point);
      Vector3 p = localRotation.Inverse() * (point - localPosition);
      return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
    }
  }

  public sealed class RectTransform : Transform
  {
    public enum Axis { Horizontal, Vertical }
    public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
    public Vector2 sizeDelta;
    public Vector3 anchoredPosition3D;

    // The size is sizeDelta plus the anchors' share of the parent rect.
    public Rect rect
    {
      get
      {
        Vector2 p = Parent(), size = new Vector2(sizeDelta.x + p.x * (anchorMax.x - anchorMin.x), sizeDelta.y + p.y * (anchorMax.y - anchorMin.y));
        return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
      }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
      Vector2 p = Parent();
      if (axis == Axis.Horizontal) sizeDelta.x = size - p.x * (anchorMax.x - anchorMin.x);
      else sizeDelta.y = size - p.y * (anchorMax.y - anchorMin.y);
    }

    private Vector2 Parent() => parent is RectTransform r ? r.rect.size : new Vector2(0, 0);
  }

  public struct Vector2
  {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
  }

  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
    internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
  }

  public struct Quaternion
  {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    internal Quaternion Inverse() => new Quaternion(-x, -y, -z, w);

    // Rotates v by this unit quaternion.
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      Vector3 u = new Vector3(q.x, q.y, q.z), c = Vector3.Cross(u, v);
      return v + c * (2 * q.w) + Vector3.Cross(u, c) * 2;
    }
  }

  // Translation, rotation and scale, which is all GUI.matrix is built from.
  public struct Matrix4x4
  {
    private Vector3 t, s; private Quaternion r;
    public static Matrix4x4 identity => TRS(Vector3.zero, Quaternion.identity, Vector3.one);
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4 { t = pos, r = q, s = s };
    public Vector3 MultiplyPoint(Vector3 p) => t + r * Vector3.Scale(s, p);
  }

  public struct Bounds
  {
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * .5f; }
  }

  public struct Rect
  {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public Vector2 size => new Vector2(width, height);
    public Vector2 center => new Vector2(x + width / 2, y + height / 2);
    public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
  }

  public struct Color
  {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
  }

  public static class Mathf
  {
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
  }

  public class Texture : Object { public int width { get; internal set; } public int height { get; internal set; } }

  public sealed class Texture2D : Texture
  {
    public TextureWrapMode wrapMode;
    public FilterMode filterMode;
    public static Texture2D whiteTexture { get; } = new Texture2D(1, 1);
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    /// <summary>
    /// Format and mip chain are ignored and only the size is kept, unlike Unity, which allocates
    /// pixels in that format.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
  }

  public static class ImageConversion
  {
    // Decodes PNG or JPEG data and takes its size; data that does not decode returns false.
    public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
    {
      try
      {
        ImageResult image = ImageResult.FromMemory(data);
        // Only width and height are taken; the decoded pixels and markNonReadable are dropped,
        // whereas Unity loads the pixels into the texture.
        tex.width = image.Width; tex.height = image.Height;
        return true;
      }
      catch (Exception) { return false; }
    }
  }

  public static class Time
  {
    public static int frameCount { get; internal set; }
    public static float unscaledTime { get; internal set; }
  }

  public static class Screen
  {
    /// <summary>
    /// Fixed at 1920 by 1080, where Unity reports the current window size.
    /// </summary>
    public static int width => 1920;
    public static int height => 1080;
  }
}

namespace UnityEngine.UI
{
  public sealed class RawImage : Behaviour
  {
    public Texture texture;
    public bool raycastTarget = true;
    public RectTransform rectTransform => (RectTransform)transform;
  }
}

namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On } }
namespace UnityEngine.SceneManagement { public struct Scene { } }

namespace TMPro
{
  public class TMP_Text : UnityEngine.Behaviour
  {
    /// <summary>
    /// A plain field: changing it lays out and draws nothing, whereas TextMeshPro's text property
    /// marks the text for a rebuild.
    /// </summary>
    public string text;
    public UnityEngine.RectTransform rectTransform => (UnityEngine.RectTransform)transform;
  }
}
