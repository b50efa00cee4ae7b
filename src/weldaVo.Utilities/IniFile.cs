using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Reads an ini file: "[section]" lines, "key=value" lines under them, ";" comment lines.
    /// Section and key names match without regard to case; lines before the first section are
    /// not part of any section.
    /// </summary>
    public interface IfIniFile
    {
        string Path { get; set; }

        /// <summary>
        /// The section names in file order, or null when the file cannot be read.
        /// </summary>
        string[] IniReadSections();

        /// <summary>
        /// The keys of the section in file order, or null when there is no such section.
        /// </summary>
        string[] IniReadKeys(string section);

        /// <summary>
        /// The value of the key in the section, or an empty string when there is none.
        /// </summary>
        string IniReadValue(string section, string key);
    }

    /// <summary>
    /// Creates ini file readers.
    /// </summary>
    public static class IniFile
    {
        public static IfIniFile CreateInstance() => new ManagedIniFile();

        private class ManagedIniFile : IfIniFile
        {
            private class Section
            {
                public string Name;
                public readonly List<KeyValuePair<string, string>> Keys = new List<KeyValuePair<string, string>>();
            }

            public string Path { get; set; }

            public string[] IniReadSections() => Read()?.Select(s => s.Name).ToArray();

            public string[] IniReadKeys(string section) => Find(section)?.Keys.Select(k => k.Key).ToArray();

            public string IniReadValue(string section, string key)
            {
                return Find(section)?.Keys.FirstOrDefault(k => string.Equals(k.Key, key, StringComparison.OrdinalIgnoreCase)).Value ?? string.Empty;
            }

            private Section Find(string section) =>
                Read()?.FirstOrDefault(s => string.Equals(s.Name, section, StringComparison.OrdinalIgnoreCase));

            /// <summary>
            /// The sections with their keys and values; the encoding follows the file's byte order
            /// mark. Null when the file cannot be read.
            /// </summary>
            private List<Section> Read()
            {
                string[] lines;
                try
                {
                    lines = File.ReadAllLines(Path);
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.EX_EXPECTED, ex, "read ini file " + Path);
                    return null;
                }
                var sections = new List<Section>();
                foreach (string raw in lines)
                {
                    string line = raw.Trim('\0', ' ', '\t');
                    if (line.Length == 0 || line.StartsWith(";"))
                        continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        sections.Add(new Section { Name = line.Substring(1, line.Length - 2).Trim() });
                        continue;
                    }
                    int equals = line.IndexOf('=');
                    if (sections.Count > 0 && equals > 0)
                        sections[sections.Count - 1].Keys.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
                }
                return sections;
            }
        }
    }
}
