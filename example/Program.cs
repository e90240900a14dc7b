// The start: builds a small world, loads the plug-in as the mod loader would, then plays the
// game's part from commands on standard input, one a line, printing the state after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RunestoneSigns;
using Stubs;
using UnityEngine;

namespace Example
{
  static class Program
  {
    /// <summary>
    /// A sign's number in commands and printouts is its index plus one; new signs are named from
    /// the count, so the third sign made is "Sign 3".
    /// </summary>
    static readonly List<Sign> signs = new List<Sign>();

    static void Main()
    {
      Player player = Host.World();
      signs.Add(Host.Sign(new Vector3(0, 0, 2), "Sign 1"));
      // Every behaviour, the plug-in included, gets one frame before the first printout.
      Host.Look(signs[0]);
      Plugin plugin = Host.Load<Plugin>();
      Host.Frame();
      Print(player);
      string line;
      while ((line = Console.ReadLine()) != null)
      {
        // Splits at the first space only: "walk 1 0 3" gives the command "walk" and the argument
        // "1 0 3".
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : "";
        Console.WriteLine("> " + line);
        try
        {
          switch (words[0])
          {
            // "look 2" targets signs[1]; an index out of range throws ArgumentOutOfRangeException,
            // which is an ArgumentException, so the line is reported as unreadable.
            case "look": Host.Look(arg == "none" ? null : signs[int.Parse(arg) - 1]); Host.Frame(); break;
            case "press":
              // "press LeftControl+K" holds both keys and presses K, the last one.
              KeyCode[] keys = arg.Split('+').Select(Enum.Parse<KeyCode>).ToArray();
              Host.Frame(keys.Last(), keys);
              break;
            case "type": Host.Frame(type: arg); break;
            case "click":
              // Matches the text or tooltip of anything drawn at the last Repaint and clicks the
              // center of its screen rect.
              Drawn target = Host.Drawn.FirstOrDefault(d => d.Text == arg || d.Tooltip == arg);
              if (target == null) { Console.WriteLine("nothing drawn as \"" + arg + "\""); continue; }
              Host.Frame(click: target.Rect.center);
              break;
            // Runs 60 frames a second and at least one frame: "wait 0.5" runs 30 frames, "wait 0"
            // runs 1.
            case "wait": for (int i = 0; i < Math.Max(1, (int)(Number(arg) * 60)); i++) Host.Frame(); break;
            case "walk": player.transform.position = Position(arg); Host.Frame(); break;
            case "sign": signs.Add(Host.Sign(Position(arg), "Sign " + (signs.Count + 1))); Host.Frame(); break;
            case "unload": Host.Unload(plugin); Host.Frame(); break;
            default: Console.WriteLine("unknown command: " + line); continue;
          }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException)
        {
          Console.WriteLine("cannot read: " + line);
          continue;
        }
        Print(player);
      }
    }

    /// <summary>
    /// Invariant culture reads "0.5" the same under any locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static Vector3 Position(string text)
    {
      float[] v = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
      return new Vector3(v[0], v[1], v[2]);
    }

    static string Quote(string text) => "\"" + text.Replace("\n", "\\n") + "\"";

    static void Print(Player player)
    {
      GameObject hover = player.GetHoverObject();
      // The hover object is the board mesh under the sign, so the Sign is found by walking up its
      // parents.
      Sign hovered = hover ? hover.GetComponentInParent<Sign>() : null;
      Console.WriteLine("hover: " + (hovered ? hovered.GetHoverText().Replace("\n", " ") : ""));
      // A missing plug-in instance or picker counts as closed.
      if (Plugin.Instance?.Picker?.Open == true)
      {
        Console.WriteLine("picker: open");
        foreach (Drawn d in Host.Drawn)
          Console.WriteLine("  " + d.Kind + " " + (d.Kind == "texture" ? d.Text : Quote(d.Text != "" ? d.Text : d.Tooltip))
            + (d.Enabled ? "" : " disabled"));
      }
      else Console.WriteLine("picker: closed");
      for (int i = 0; i < signs.Count; i++)
      {
        var art = Host.Artwork(signs[i]);
        // "artwork" needs an image beside the text widget and the widget turned off; otherwise the
        // sign prints "text".
        Console.WriteLine("sign " + (i + 1) + ": design " + Quote(signs[i].GetComponent<ZNetView>().GetZDO().GetString(SignSkin.Key))
          + (art && !signs[i].m_textWidget.enabled ? ", artwork " + art.texture.width + "x" + art.texture.height : ", text"));
      }
      Console.WriteLine(Host.Controls());
    }
  }
}
