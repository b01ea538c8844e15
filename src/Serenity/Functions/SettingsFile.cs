using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Serenity.Functions
{
    /// <summary>
    /// The settings file: an INI text file of [section] lines and key=value lines.
    /// </summary>
    public class SettingsFile
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new();

        public SettingsFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }

            Dictionary<string, string> section = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith('[') && text.EndsWith(']'))
                {
                    section = Section(text[1..^1]);
                }
                else if (section != null && equals > 0)
                {
                    section[text[..equals].Trim()] = text[(equals + 1)..];
                }
            }
        }

        /// <summary>The value of the key, read as the default's type; the default when the section or the key is missing.</summary>
        public T ReadSetting<T>(string section, string key, T defaultValue)
        {
            if (sections.TryGetValue(section, out Dictionary<string, string> values) && values.TryGetValue(key, out string value))
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        public void WriteSetting(string section, string key, object value)
        {
            Section(section)[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            using StreamWriter writer = new(path);
            foreach (KeyValuePair<string, Dictionary<string, string>> section in sections)
            {
                writer.WriteLine($"[{section.Key}]");
                foreach (KeyValuePair<string, string> setting in section.Value)
                {
                    writer.WriteLine($"{setting.Key}={setting.Value}");
                }
            }
        }

        private Dictionary<string, string> Section(string name)
        {
            if (!sections.TryGetValue(name, out Dictionary<string, string> section))
            {
                sections[name] = section = new Dictionary<string, string>();
            }

            return section;
        }
    }
}
