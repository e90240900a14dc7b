// Stand-in for the BepInEx mod loader: only the members the plug-in calls. The config file is
// BepInEx/config/<GUID>.cfg under the working folder; log lines go to the console. Also the one
// Harmony member the plug-in calls that Lib.Harmony does not have.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class BepInPlugin : Attribute
  {
    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }
    public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
  }

  public sealed class PluginInfo { public string Location { get; internal set; } }

  public abstract class BaseUnityPlugin : MonoBehaviour
  {
    public ConfigFile Config { get; }
    public PluginInfo Info { get; }
    protected ManualLogSource Logger { get; }

    protected BaseUnityPlugin()
    {
      var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
      Info = new PluginInfo { Location = GetType().Assembly.Location };
      Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"));
      Logger = new ManualLogSource(meta.Name);
    }
  }
}

namespace BepInEx.Configuration
{
  public sealed class ConfigEntry<T> { public T Value { get; set; } }

  public sealed class ConfigFile
  {
    private readonly string path;
    public ConfigFile(string path) { this.path = path; }

    // The value is read from the file ("key = value" under "[section]"). A missing entry is
    // written with its description and default; a value that does not read keeps the default.
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
      List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
      string current = null, text = null;
      foreach (string line in lines.Select(l => l.Trim()))
        if (line.StartsWith("[")) current = line.Trim('[', ']');
        else if (current == section && line.StartsWith(key + " =")) text = line.Substring(key.Length + 2).Trim();
      if (text == null)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.AppendAllLines(path, new[] { "[" + section + "]", "", "## " + description, "# Default value: " + defaultValue, key + " = " + defaultValue, "" });
        return new ConfigEntry<T> { Value = defaultValue };
      }
      object value = typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Parse(text) : Convert.ChangeType(text, typeof(T));
      return new ConfigEntry<T> { Value = value == null ? defaultValue : (T)value };
    }
  }

  // Kept in the file as its text, modifiers first: "LeftControl + K".
  public struct KeyboardShortcut
  {
    public KeyCode MainKey { get; }
    public IEnumerable<KeyCode> Modifiers { get; }
    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers; }
    public override string ToString() => string.Join(" + ", Modifiers.Append(MainKey));

    internal static object Parse(string text)
    {
      var keys = new List<KeyCode>();
      foreach (string name in text.Split('+'))
        if (Enum.TryParse(name.Trim(), out KeyCode key)) keys.Add(key);
        else return null;
      return new KeyboardShortcut(keys.Last(), keys.Take(keys.Count - 1).ToArray());
    }
  }
}

namespace BepInEx.Logging
{
  public sealed class ManualLogSource
  {
    private readonly string source;
    public ManualLogSource(string source) { this.source = source; }
    public void LogInfo(object data) => Console.WriteLine("[Info: " + source + "] " + data);
  }
}

namespace HarmonyLib
{
  public static class HarmonyUnpatch
  {
    // Removes every patch this Harmony instance made.
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
  }
}
