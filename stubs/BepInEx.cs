// Stand-in for BepInEx, the plug-in loader, which cannot be had here: the plug-in attribute and
// base class, reading a config file in BepInEx's "[Section]" / "Key = Value" form, keyboard shortcuts
// over keys the host holds and presses, and a log written to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; }
    }

    public static class Paths
    {
        public static string ConfigPath = ".";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; }
        public Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"), true);
            Logger = new Logging.ManualLogSource(guid);
        }
    }

    // The keys the host holds, and those it presses in the current frame.
    public class UnityInput
    {
        public static readonly UnityInput Current = new UnityInput();
        public readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Pressed = new HashSet<KeyCode>();
        public bool GetKey(KeyCode key) => Held.Contains(key) || Pressed.Contains(key);
        public bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();

        public ConfigFile(string path, bool saveOnInit)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                    _read[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        // Binds a setting, taking its value from the file when the file has one.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (_read.TryGetValue(section + "." + key, out string text)) entry.SetSerializedValue(text);
            return entry;
        }
    }

    public abstract class ConfigEntryBase
    {
        public abstract void SetSerializedValue(string text);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        // Parses the text as the setting's type; text that does not parse leaves the value as it was.
        public override void SetSerializedValue(string text)
        {
            try
            {
                object v = typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
                    : typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true)
                    : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                Value = (T)v;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                System.Console.WriteLine("[Warning:BepInEx] Could not set value: " + text);
            }
        }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers; }

        // True in the frame the main key goes down while every modifier is held.
        public bool IsDown() => UnityInput.Current.GetKeyDown(MainKey) && Modifiers.All(UnityInput.Current.GetKey);

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;
        public ManualLogSource(string source) { _source = source; }
        public void LogWarning(object data) => System.Console.WriteLine("[Warning:" + _source + "] " + data);
    }
}
