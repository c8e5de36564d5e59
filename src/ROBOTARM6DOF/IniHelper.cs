using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// Reads and writes INI files (ParameterRobot.dat, LastPosition.ini) with the rules of the
    /// Windows profile functions: section and key names are case-insensitive, values are trimmed,
    /// and a write creates the file, section or key as needed and keeps every other line.
    /// </summary>
    public static class IniHelper
    {
        private static readonly object _fileLock = new object();

        public static string GetFromIni(string section, string key, string path, string def)
        {
            lock (_fileLock)
            {
                if (!File.Exists(path)) return def;
                string[] lines = File.ReadAllLines(path);
                int keyLine = FindKey(lines, section, key, out _);
                if (keyLine < 0) return def;
                string value = lines[keyLine].Substring(lines[keyLine].IndexOf('=') + 1).Trim();
                // A value in matching quotes is returned without them, as Windows does.
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                    value = value.Substring(1, value.Length - 2);
                return value;
            }
        }

        public static double GetDoubleFromIni(string section, string key, string path, double def)
        {
            string text = GetFromIni(section, key, path, null);
            return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double value) ? value : def;
        }

        public static void WriteToIni(string section, string key, string value, string path)
        {
            lock (_fileLock)
            {
                List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
                string entry = key + "=" + (value ?? string.Empty);
                int keyLine = FindKey(lines.ToArray(), section, key, out int sectionEnd);
                if (keyLine >= 0)
                {
                    lines[keyLine] = entry;
                }
                else if (sectionEnd >= 0)
                {
                    // The key goes after the section's last non-blank line.
                    int insertAt = sectionEnd;
                    while (insertAt > 0 && lines[insertAt - 1].Trim().Length == 0) insertAt--;
                    lines.Insert(insertAt, entry);
                }
                else
                {
                    if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0) lines.Add(string.Empty);
                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
                File.WriteAllLines(path, lines);
            }
        }

        public static void SaveToIni(string section, string key, string value, string path)
        {
            WriteToIni(section, key, value, path);
        }

        /// <summary>
        /// Returns the line of the key inside the section, or -1. sectionEnd is the index just past
        /// the section's last line, or -1 when the section is missing.
        /// </summary>
        private static int FindKey(string[] lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            int found = -1;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection) return found;
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) sectionEnd = i + 1;
                    continue;
                }
                if (!inSection) continue;
                sectionEnd = i + 1;
                int eq = line.IndexOf('=');
                if (found < 0 && eq > 0 && !line.StartsWith(";") &&
                    string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    found = i;
            }
            return found;
        }
    }
}
