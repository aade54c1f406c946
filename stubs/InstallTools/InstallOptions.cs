// Replacement for IXVEVO.InstallTools.CSI (not in this repository): the installer's command-line options, "/Name" or
// "/Name=Value"; names are compared without case.
using System;
using System.Collections.Generic;

namespace IXVEVO.InstallTools.CSI
{
    public interface IInstallOptions
    {
        bool CheckOption(string name);

        /// <summary>
        /// The option's value, empty for an option given without one, null for an option not given.
        /// </summary>
        string GetOption(string name);
    }

    public class InstallOptions : IInstallOptions
    {
        private readonly Dictionary<string, string> m_options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public InstallOptions(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/", StringComparison.Ordinal))
                {
                    int separator = arg.IndexOf('=');
                    string name = separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1);
                    m_options[name] = separator < 0 ? string.Empty : arg.Substring(separator + 1);
                }
            }
        }

        public bool CheckOption(string name)
        {
            return m_options.ContainsKey(name);
        }

        public string GetOption(string name)
        {
            string value;
            return m_options.TryGetValue(name, out value) ? value : null;
        }
    }
}
