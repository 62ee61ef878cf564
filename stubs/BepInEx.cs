/*
 * Stand-in for BepInEx 6 (IL2CPP), the loader that creates the plugin: the plugin attribute, the
 * plugin base with its log and config file, config entries, and a log source that writes to the
 * console.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = new ManualLogSource(info.Name);
            // The game's folder is the working directory.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile(string path)
    {
        private readonly Dictionary<(string Section, string Key), object> _entries = new();

        /// <summary>
        /// The value in the file wins over the default; a missing one is written with its
        /// description. Binding the same section and key again returns the same entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue((section, key), out object? bound))
                return (ConfigEntry<T>)bound;
            string? stored = Read(section, key);
            var entry = new ConfigEntry<T>(this, key, description, stored == null
                ? defaultValue
                : (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture));
            _entries[(section, key)] = entry;
            if (stored == null) Save();
            return entry;
        }

        private string? Read(string section, string key)
        {
            if (!File.Exists(path)) return null;
            string current = "";
            foreach (string line in File.ReadLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                    current = line[1..^1];
                else if (current == section && !line.StartsWith('#') && line.Split('=', 2) is [var k, var v]
                         && k.Trim() == key)
                    return v.Trim();
            }
            return null;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Key.Section))
                text.Append($"[{section.Key}]\n\n").AppendJoin("", section.Select(e => $"{e.Value}\n\n"));
            File.WriteAllText(path, text.ToString());
        }
    }

    public class ConfigEntry<T>(ConfigFile file, string key, string description, T value)
    {
        private T _value = value;

        /// <summary>Setting it saves the file and raises SettingChanged.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler? SettingChanged;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "## {0}\n{1} = {2}", description, key, _value);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level}: {sourceName}] {data}");
    }
}
