using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ticker
{
    /// <summary>
    /// A plain INI text file of [section] headers and key=value lines. Every read loads the file
    /// again and every Put rewrites it, so values last across runs.
    /// </summary>
    public class INI
    {
        private readonly string _path;

        public INI(string path)
        {
            _path = path;
        }

        /// <summary>
        /// A new Section is made on every access and nothing is cached, so each read sees the file
        /// as it is now.
        /// </summary>
        public Section this[string sectionName]
        {
            get { return new Section(this, sectionName); }
        }

        private List<string> readLines()
        {
            // A missing file reads as no lines. The first Put creates it.
            return File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
        }

        private static bool isHeader(string line)
        {
            var t = line.Trim();
            return t.StartsWith("[") && t.EndsWith("]");
        }

        /// <summary>
        /// Returns null when the section or key is missing.
        /// </summary>
        private string read(string section, string key)
        {
            string current = null;
            foreach (var line in readLines())
            {
                if (isHeader(line))
                {
                    // Strips every leading and trailing bracket, so "[[a]]" names section "a".
                    current = line.Trim().Trim('[', ']');
                    continue;
                }
                var eq = line.IndexOf('=');
                // Lines without '=' are skipped. Before the first header current is null, so no
                // key can match.
                if (eq < 0 || !string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return null;
        }

        private void write(string section, string key, string value)
        {
            var lines = readLines();
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                if (isHeader(lines[i]))
                    current = lines[i].Trim().Trim('[', ']');
                // The header line itself sets sectionEnd, so a section with no keys gets its new
                // key right after the header.
                if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                    continue;
                // The new key goes after the section's last line.
                sectionEnd = i + 1;
                var eq = lines[i].IndexOf('=');
                if (!isHeader(lines[i]) && eq >= 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first match is replaced, written with the key exactly as passed.
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(_path, lines);
                    return;
                }
            }
            if (sectionEnd < 0)
            {
                // A missing section is appended at the end of the file with the key under it.
                lines.Add("[" + section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(_path, lines);
        }

        public class Section
        {
            private readonly INI _ini;
            private readonly string _name;

            internal Section(INI ini, string name)
            {
                _ini = ini;
                _name = name;
            }

            public string Get(string key, string defaultValue)
            {
                return _ini.read(_name, key) ?? defaultValue;
            }

            public void Put(string key, string value)
            {
                _ini.write(_name, key, value);
            }

            /// <summary>
            /// A missing or unreadable number reads as 0.
            /// </summary>
            public int GetInt(string key)
            {
                int v;
                // Invariant culture, so "12" gives 12 and "abc" gives 0.
                return int.TryParse(Get(key, "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }

            public void PutInt(string key, int value)
            {
                Put(key, value.ToString(CultureInfo.InvariantCulture));
            }

            public bool GetFlag(string key, bool defaultValue)
            {
                bool v;
                // Case does not matter when reading, and PutFlag writes "True" or "False".
                // Anything else gives the default.
                return bool.TryParse(Get(key, null), out v) ? v : defaultValue;
            }

            public void PutFlag(string key, bool value)
            {
                Put(key, value.ToString());
            }
        }
    }
}
