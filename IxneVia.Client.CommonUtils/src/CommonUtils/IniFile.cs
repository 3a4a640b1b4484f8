using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Reads and writes "key=value" entries under "[section]" headers of a text INI file.
    /// Section and key names match without regard to case.
    /// </summary>
    public class IniFile
    {
        private readonly string m_Path;

        public IniFile(string i_Path)
        {
            m_Path = i_Path;
        }

        /// <summary>
        /// The entry's value; for a missing file, section or key, null when i_NullIfMissing,
        /// else an empty string.
        /// </summary>
        public string IniReadValue(string i_Section, string i_Key, bool i_NullIfMissing = false)
        {
            var lines = readLines();
            int index = findKey(lines, i_Section, i_Key, out _);
            if (index < 0)
            {
                return i_NullIfMissing ? null : string.Empty;
            }
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Sets the entry, adding the section or key when missing; the file is created when needed.
        /// </summary>
        public void IniWriteValue(string i_Section, string i_Key, string i_Value)
        {
            var lines = readLines();
            string entry = i_Key + "=" + i_Value;
            int index = findKey(lines, i_Section, i_Key, out int sectionEnd);
            if (index >= 0)
            {
                lines[index] = entry;
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, entry);
            }
            else
            {
                lines.Add("[" + i_Section + "]");
                lines.Add(entry);
            }

            // Opened in place rather than recreated: a hidden file cannot be recreated on Windows.
            using (var stream = new FileStream(m_Path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                stream.SetLength(0);
                foreach (string line in lines)
                {
                    writer.WriteLine(line);
                }
            }
        }

        private List<string> readLines()
        {
            return File.Exists(m_Path) ? new List<string>(File.ReadAllLines(m_Path)) : new List<string>();
        }

        /// <summary>
        /// Index of the key's line in the section, or -1; o_SectionEnd is where a new key of the
        /// section goes (-1 when there is no such section).
        /// </summary>
        private static int findKey(List<string> i_Lines, string i_Section, string i_Key, out int o_SectionEnd)
        {
            o_SectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < i_Lines.Count; i++)
            {
                string line = i_Lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), i_Section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        o_SectionEnd = i + 1;
                    }
                    continue;
                }
                if (!inSection || line.Length == 0)
                {
                    continue;
                }
                o_SectionEnd = i + 1;
                int equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), i_Key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
