// Stand-in for the BepInEx mod loader: the plug-in attribute and base class, the loaded plug-ins
// that the host fills in, and a config file whose values live in memory.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The GUID, name and version are dropped here; in BepInEx the attribute keeps them as
        /// properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }

    public class PluginInfo { }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        internal readonly AcceptableValueBase acceptableValues;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) => this.acceptableValues = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;
        /// <summary>
        /// Accepts a minimum that is not below the maximum, which BepInEx rejects with an
        /// ArgumentException.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { min = minValue; max = maxValue; }
        internal override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public class ConfigEntry<T>
    {
        readonly AcceptableValueBase range;
        T value;
        public ConfigDefinition Definition { get; }
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigDefinition definition, T value, ConfigDescription description)
        {
            Definition = definition;
            range = description?.acceptableValues;
            this.value = Clamp(value);
        }

        T Clamp(T value) => range == null ? value : (T)range.Clamp(value);

        public T Value
        {
            get => value;
            set
            {
                value = Clamp(value);
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, object> entries = new();
        public ICollection<ConfigDefinition> Keys => entries.Keys;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (!entries.TryGetValue(definition, out var entry))
                entries[definition] = entry = new ConfigEntry<T>(definition, defaultValue, configDescription);
            return (ConfigEntry<T>)entry;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    class IsExternalInit { }
}
