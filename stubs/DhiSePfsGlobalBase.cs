// Stand-in for the host's setup-editor base class DhiSePfsGlobalBase, which can't be had here. It
// keeps an editor's settings in a parameter file of its own plain text layout, with only what
// CompareData calls plus the host's WriteFile and ReadFile:
//   [TimeSeriesComparator]
//      [Observation]
//         filename = |obs.txt|
//         itemnumber = 1
//      EndSect  // Observation
//   EndSect  // TimeSeriesComparator
// Strings stand in single quotes, file names between bars, dates as yyyy-MM-dd HH:mm:ss, bools as
// true/false, numbers in the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DHI.SetupEditorEx.Data
{
    public class DhiSePfsGlobalBase
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly StringBuilder m_text = new StringBuilder();
        private readonly Stack<string> m_openSections = new Stack<string>();
        // A section's handle is its place in this list plus one, so IntPtr.Zero is no section.
        private readonly List<Section> m_sections = new List<Section>();
        private string m_folder = string.Empty;

        public string TargetName { get; set; }

        #region host calls

        /// <summary>
        /// Writes one top section named TargetName holding whatever WriteData writes.
        /// </summary>
        public void WriteFile(string fileName)
        {
            m_text.Clear();
            m_openSections.Clear();
            PfsAddSection(IntPtr.Zero, TargetName);
            WriteData(IntPtr.Zero);
            PfsEndSection(IntPtr.Zero);
            File.WriteAllText(fileName, m_text.ToString());
        }

        /// <summary>
        /// Parses the file and hands the top section named TargetName to ReadData.
        /// </summary>
        public void ReadFile(string fileName)
        {
            m_folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            m_sections.Clear();
            Section current = new Section(string.Empty, null);
            m_sections.Add(current);
            foreach (string raw in File.ReadLines(fileName))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Section(line.Substring(1, line.Length - 2), current);
                    m_sections.Add(current);
                }
                else if (line.StartsWith("EndSect") && current.Parent != null)
                    current = current.Parent;
                else if (eq > 0)
                    current.Keywords.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
            }
            IntPtr top = PfsGetSection(new IntPtr(1), TargetName);
            if (top == IntPtr.Zero)
                throw new InvalidDataException(string.Format("{0} holds no [{1}] section", fileName, TargetName));
            ReadData(top);
        }

        #endregion host calls

        #region editor overrides

        protected virtual void WriteData(IntPtr pfsRoot) { }

        protected virtual void ReadData(IntPtr pfsHandle) { }

        #endregion editor overrides

        #region writing: every call writes into the innermost open section

        protected void PfsAddSection(IntPtr pfsRoot, string name)
        {
            WriteLine("[" + name + "]");
            m_openSections.Push(name);
        }

        protected void PfsEndSection(IntPtr pfsRoot)
        {
            string name = m_openSections.Pop();
            WriteLine("EndSect  // " + name);
        }

        protected void PfsWriteKeyword(IntPtr pfsRoot, string key, int value)
        {
            WriteLine(key + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        protected void PfsWriteKeyword(IntPtr pfsRoot, string key, bool value)
        {
            WriteLine(key + " = " + (value ? "true" : "false"));
        }

        protected void PfsWriteKeyword(IntPtr pfsRoot, string key, string value)
        {
            WriteLine(key + " = '" + value + "'");
        }

        protected void PfsWriteKeyword(IntPtr pfsRoot, string key, DateTime value)
        {
            WriteLine(key + " = " + value.ToString(DateFormat, CultureInfo.InvariantCulture));
        }

        protected void PfsWriteFilename(IntPtr pfsRoot, string key, string path)
        {
            WriteLine(key + " = |" + path + "|");
        }

        private void WriteLine(string text)
        {
            m_text.Append(' ', 3 * m_openSections.Count).Append(text).Append('\n');
        }

        #endregion writing

        #region reading: a missing section or keyword gives the default

        protected IntPtr PfsGetSection(IntPtr handle, string name)
        {
            Section parent = handle == IntPtr.Zero ? null : m_sections[handle.ToInt32() - 1];
            Section found = parent == null ? null : m_sections.Find(s => s.Parent == parent && s.Name == name);
            return found == null ? IntPtr.Zero : new IntPtr(m_sections.IndexOf(found) + 1);
        }

        /// <summary>
        /// Reads an int, bool, string or DateTime; each keyword of this layout holds one value, so
        /// only paramNo 1 is found.
        /// </summary>
        protected T PfsReadParam<T>(IntPtr handle, string key, int paramNo, int keyNo, T defaultValue)
        {
            string raw = FindValue(handle, key, paramNo, keyNo);
            if (raw == null)
                return defaultValue;
            if (typeof(T) == typeof(string))
                return (T)(object)raw.Substring(1, raw.Length - 2);
            if (typeof(T) == typeof(DateTime))
                return (T)(object)DateTime.ParseExact(raw, DateFormat, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A relative file name is resolved against the folder of the settings file.
        /// </summary>
        protected string PfsReadFilename(IntPtr handle, string key, int paramNo, int keyNo, string defaultValue)
        {
            string raw = FindValue(handle, key, paramNo, keyNo);
            if (raw == null)
                return defaultValue;
            string path = raw.Substring(1, raw.Length - 2);
            return path.Length == 0 ? path : Path.GetFullPath(path, m_folder);
        }

        private string FindValue(IntPtr handle, string key, int paramNo, int keyNo)
        {
            if (handle == IntPtr.Zero || paramNo != 1)
                return null;
            return m_sections[handle.ToInt32() - 1].Keywords.Where(k => k.Key == key).Select(k => k.Value).ElementAtOrDefault(keyNo - 1);
        }

        #endregion reading

        private class Section
        {
            public string Name { get; private set; }
            public Section Parent { get; private set; }
            public List<KeyValuePair<string, string>> Keywords { get; private set; }

            public Section(string name, Section parent)
            {
                Name = name;
                Parent = parent;
                Keywords = new List<KeyValuePair<string, string>>();
            }
        }
    }
}
