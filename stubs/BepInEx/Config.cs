// Stand-in for BepInEx 5's configuration: a .cfg file of [Section], ## description and Key = value lines,
// read and written in the invariant culture; not BepInEx's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string m_Path;
        readonly Dictionary<string, string> m_Read = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> m_Entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            m_Path = configPath;
            if (!File.Exists(configPath)) return;
            var section = string.Empty;
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains("="))
                    m_Read[section + "\n" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        // The value from the file where it has one that reads, else the default; the file is written back.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding a section and key that is already bound adds a second entry here, and Save
            // then writes that key twice. BepInEx instead returns the entry already bound.
            var entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (m_Read.TryGetValue(section + "\n" + key, out var text))
                try { entry.m_Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception) { }
            m_Entries.Add(entry);
            Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = m_Entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            return entry != null;
        }

        /// <summary>
        /// This writes only the section headers, each description and each Key = value line.
        /// BepInEx also writes a header and a setting-type and default-value comment for each
        /// entry.
        /// </summary>
        internal void Save()
        {
            var text = new StringBuilder();
            foreach (var section in m_Entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (var entry in section)
                    text.AppendLine("## " + entry.Description).AppendLine(entry.Key + " = " + entry.Text).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_Path));
            File.WriteAllText(m_Path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile m_File;
        internal T m_Value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        {
            m_File = file;
            Section = section;
            Key = key;
            Description = description;
            m_Value = value;
        }

        public event EventHandler SettingChanged;

        // Setting a different value saves the file and raises SettingChanged.
        public T Value
        {
            get => m_Value;
            set
            {
                if (Equals(m_Value, value)) return;
                m_Value = value;
                m_File.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text => m_Value is bool b ? (b ? "true" : "false") : Convert.ToString(m_Value, CultureInfo.InvariantCulture);
    }
}
