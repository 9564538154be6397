using System;
using System.IO;

namespace Evritor.UpgradeUtility
{
    /// <summary>
    /// Reads values from an INI file as Windows' profile functions do: section and key names are
    /// case-insensitive, values are trimmed, and a missing file, section or key reads as "".
    /// </summary>
    public class INIFile
    {
        private readonly string path;

        public INIFile(string INIPath)
        {
            path = INIPath;
        }

        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
            {
                return "";
            }

            string currentSection = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int equals = line.IndexOf('=');
                if (equals > 0
                    && string.Equals(currentSection, Section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }

            return "";
        }
    }
}
