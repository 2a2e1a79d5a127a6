/*
 * Reads and rewrites an INI file line by line, with no caching. Every call loads the whole file
 * and finds the key under its section. Any change writes all lines back in UTF-8. A missing file
 * or folder reads as an empty file, so reads then find nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DormeVio
{
    /// <summary>
    /// Чтение и запись ключей INI файла ([секция], ключ=значение).
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Второй аргумент - журнал вызывающего кода, файлу он не нужен.
        /// </summary>
        public IniFile(string path, string log) : this(path)
        {
        }

        /// <summary>
        /// A key with an empty value such as "k=" still counts, since ReadINI then returns ""
        /// rather than null.
        /// </summary>
        public bool KeyExists(string key, string section)
        {
            return ReadINI(section, key) != null;
        }

        /// <summary>
        /// Значение ключа, или null, если ключа нет.
        /// </summary>
        public string ReadINI(string section, string key)
        {
            var lines = ReadLines();
            int index = FindKey(lines, section, key);
            // Everything after the first '=' is returned trimmed, so "Key = a=b" gives "a=b".
            return index < 0 ? null : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public void Write(string section, string key, string value)
        {
            var lines = ReadLines();
            int index = FindKey(lines, section, key);
            // An existing line is rewritten as "key=value", losing any spaces or indentation it
            // had.
            if (index >= 0)
                lines[index] = key + "=" + value;
            else
            {
                // A new key goes directly under its section header. A missing section is appended
                // at the end of the file, with the key after it.
                int sectionIndex = lines.FindIndex(l => l.Trim() == "[" + section + "]");
                if (sectionIndex < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionIndex = lines.Count - 1;
                }
                lines.Insert(sectionIndex + 1, key + "=" + value);
            }
            File.WriteAllLines(path, lines, Encoding.UTF8);
        }

        public void DeleteKey(string key, string section)
        {
            var lines = ReadLines();
            int index = FindKey(lines, section, key);
            // Only the first matching line is removed, and the file is not rewritten when the key
            // is absent.
            if (index < 0) return;
            lines.RemoveAt(index);
            File.WriteAllLines(path, lines, Encoding.UTF8);
        }

        private List<string> ReadLines()
        {
            try
            {
                return File.ReadAllLines(path, Encoding.UTF8).ToList();
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return new List<string>();
            }
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            string current = null;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Section and key names compare exactly, case included. Lines before the first
                // header belong to no named section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2);
                else if (current == section && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim() == key)
                    return i;
            }
            return -1;
        }
    }
}
