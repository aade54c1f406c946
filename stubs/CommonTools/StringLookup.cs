// Replacement for IXVEVO.CommonTools.CSI (not in this repository): one string table per locale, read from
// "<locale>.txt" (key=value lines, lower-case file names) in the folder given to the constructor.
using System.Collections.Generic;
using System.IO;

namespace IXVEVO.CommonTools.CSI
{
    public class StringLookup : IStringLookup
    {
        private readonly string m_folder;
        private Dictionary<string, string> m_strings = new Dictionary<string, string>();

        public StringLookup(string folder, string locale)
        {
            m_folder = folder;
            NewLocale = locale;
        }

        public string NewLocale
        {
            set
            {
                Dictionary<string, string> strings = new Dictionary<string, string>();
                string path = Path.Combine(m_folder, value.ToLowerInvariant() + ".txt");

                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int separator = line.IndexOf('=');
                        if (separator > 0)
                        {
                            strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                        }
                    }
                }

                m_strings = strings;
            }
        }

        public string GetString(string key)
        {
            string value;
            return m_strings.TryGetValue(key, out value) ? value : null;
        }
    }
}
