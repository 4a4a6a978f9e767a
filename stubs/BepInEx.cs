// Stand-in for BepInEx, the mod loader (namespaces BepInEx, BepInEx.Configuration and
// BepInEx.Logging), which can't be had here: only the members that the plugin calls, plus what a
// host needs to read its shortcut. Settings are not saved to a file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    public class PluginInfo
    {
        /// <summary>The path of the plugin's DLL.</summary>
        public string Location { get; internal set; }
    }

    /// <summary>A plugin, added to a GameObject with AddComponent as the loader does.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; } = new ConfigFile();
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> _entries = new Dictionary<(string, string), object>();

        /// <summary>The entry bound under this section and key.</summary>
        public object this[string section, string key] => _entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            _entries[(section, key)] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>A main key with modifiers, read from Unity's Input.</summary>
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) => (MainKey, Modifiers) = (mainKey, modifiers);

        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        public bool IsDown() => Input.GetKeyDown(MainKey) && ModifiersHeld();
        public bool IsPressed() => Input.GetKey(MainKey) && ModifiersHeld();
        public bool IsUp() => Input.GetKeyUp(MainKey) && ModifiersHeld();

        private bool ModifiersHeld() => Modifiers.All(Input.GetKey);
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints each line with its level and source, as the loader's console does.</summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data) => System.Console.WriteLine($"[{level}: {_sourceName}] {data}");
    }
}
