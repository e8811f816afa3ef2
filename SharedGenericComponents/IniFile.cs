/*
 * Caches each ini file's parsed sections in a static map keyed by full path, shared by every
 * instance, and guards all access with one lock on that map. Read, Write and KeyExists each call
 * getContent first, which reparses the file whenever its length or UTC write time differs from
 * what was last recorded. Write changes the cached dictionaries, then rewrites the whole file and
 * records its new length and time. Comment lines are not carried into the rewritten file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SharedGenericComponents
{
    /// <summary>
    /// Managed ini file: "[section]" lines followed by "key=value" lines.
    /// Sections and keys are case-insensitive like the Windows API, a '\' in the path is a separator,
    /// values are kept whole, and every IniFile object on the same file shares one content, so they see each other's writes.
    /// </summary>
    public class IniFile
    {
        private class IniContent
        {
            public Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            public DateTime lastWriteTime;
            /// <summary>
            /// With -1 and the default time, a missing file matches a new content, so nothing is
            /// parsed; any existing file differs and is read on first use.
            /// </summary>
            public long length = -1;
        }

        /// <summary>
        /// Keys use the default case-sensitive comparer, so paths differing only in case get
        /// separate contents.
        /// </summary>
        private static Dictionary<string, IniContent> contentByPath = new Dictionary<string, IniContent>();
        private string path;

        public IniFile(string path)
        {
            // Turning '\' into the platform separator before GetFullPath lets Windows-style paths
            // work elsewhere, and gives one key however the path was written.
            this.path = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
        }

        public string Read(string key, string section)
        {
            lock (contentByPath)
            {
                Dictionary<string, string> keys;
                string value;
                if (getContent().sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
                {
                    return value;
                }
                // An absent section or key gives "" as well as an empty value does; KeyExists
                // tells them apart.
                return "";
            }
        }

        public void Write(string key, string value, string section)
        {
            lock (contentByPath)
            {
                IniContent content = getContent();
                if (!content.sections.ContainsKey(section))
                {
                    content.sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                content.sections[section][key] = value;
                save(content);
            }
        }

        public bool KeyExists(string key, string section)
        {
            lock (contentByPath)
            {
                Dictionary<string, string> keys;
                return getContent().sections.TryGetValue(section, out keys) && keys.ContainsKey(key);
            }
        }

        // Loads the file again when it was changed outside of this process.
        private IniContent getContent()
        {
            IniContent content;
            if (!contentByPath.TryGetValue(path, out content))
            {
                content = new IniContent();
                contentByPath[path] = content;
            }
            FileInfo fileInfo = new FileInfo(path);
            long length = fileInfo.Exists ? fileInfo.Length : -1;
            DateTime lastWriteTime = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : DateTime.MinValue;
            // A file rewritten outside to the same length still reloads if its write time changed.
            if (length != content.length || lastWriteTime != content.lastWriteTime)
            {
                content.sections.Clear();
                Dictionary<string, string> keys = null;
                foreach (string line in fileInfo.Exists ? File.ReadAllLines(path, Encoding.UTF8) : new string[0])
                {
                    string trimmed = line.Trim();
                    // "  [ Main ]  " gives section "Main"; a repeated header reuses its
                    // dictionary, so its keys merge and later values win.
                    if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                    {
                        string section = trimmed.Substring(1, trimmed.Length - 2).Trim();
                        if (!content.sections.TryGetValue(section, out keys))
                        {
                            keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            content.sections[section] = keys;
                        }
                    }
                    else if (keys != null && trimmed.Contains("=") && !trimmed.StartsWith(";"))
                    {
                        int separator = trimmed.IndexOf('=');
                        keys[trimmed.Substring(0, separator).Trim()] = trimmed.Substring(separator + 1).Trim();
                    }
                }
                content.length = length;
                content.lastWriteTime = lastWriteTime;
            }
            return content;
        }

        private void save(IniContent content)
        {
            // Creating the folder lets the first Write succeed when it does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in content.sections)
            {
                text.Append("[").Append(section.Key).Append("]\n");
                foreach (KeyValuePair<string, string> entry in section.Value)
                {
                    text.Append(entry.Key).Append("=").Append(entry.Value).Append("\n");
                }
            }
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
            FileInfo fileInfo = new FileInfo(path);
            // Recording the written length and time keeps the next getContent from reparsing this
            // process's own output.
            content.length = fileInfo.Length;
            content.lastWriteTime = fileInfo.LastWriteTimeUtc;
        }
    }
}
