// Stand-in for BepInEx: the plug-in base class and attribute, settings bound in memory, a logger writing
// to the console, and the loader's part (a plug-in assembly's plugins added onto one GameObject).
using System;
using System.Collections;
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
        /// <summary>
        /// GUID and Version are dropped here; BepInEx keeps both on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = Logging.Logger.CreateLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        public ConfigFile Config { get; } = new();
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>The settings, in the order bound. The real one also saves them to a file.</summary>
    public class ConfigFile : IEnumerable<ConfigEntryBase>
    {
        private readonly List<ConfigEntryBase> _entries = new();
        /// <summary>
        /// Section and key are ignored, so binding the same key twice gives a second entry, whereas
        /// BepInEx returns the one already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntry<T> entry = new(defaultValue, configDescription);
            _entries.Add(entry);
            return entry;
        }
        public IEnumerator<ConfigEntryBase> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class AcceptableValueBase { }

    public class ConfigDescription
    {
        /// <summary>
        /// acceptableValues is dropped here; BepInEx keeps it.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            Tags = tags ?? new object[0];
        }
        public string Description { get; }
        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDescription description) => Description = description;
        public ConfigDescription Description { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(T value, ConfigDescription description) : base(description) => Value = value;
        public T Value { get; set; }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;
        public KeyCode MainKey { get; }
        /// <summary>
        /// Only the main key counts in this stub; BepInEx also requires the shortcut's modifier
        /// keys to be held.
        /// </summary>
        public bool IsDown() => Input.GetKeyDown(MainKey);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly List<BaseUnityPlugin> Plugins = new();
        private static GameObject _manager;

        /// <summary>Adds each [BepInPlugin] class of the assembly onto the manager object, which runs its Awake.</summary>
        public static void LoadPlugins(Assembly assembly)
        {
            _manager ??= new GameObject("BepInEx_Manager");
            foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
                Plugins.Add((BaseUnityPlugin)_manager.AddComponent(type));
        }
    }
}
