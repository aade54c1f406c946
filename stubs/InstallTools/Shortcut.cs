// Replacement for IXVEVO.InstallTools.CSI (not in this repository): removes a shortcut file.
using System.IO;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallTools.CSI
{
    public class Shortcut
    {
        private readonly ILogger m_logger;

        public Shortcut(ILogger logger)
        {
            m_logger = logger;
        }

        public void DeleteShortcut(string folder, string name, int flags)
        {
            string path = Path.Combine(folder, name);

            if (File.Exists(path))
            {
                File.Delete(path);
                m_logger.LogInfo("Deleted shortcut " + path, LogCat.InstallManager);
            }
        }
    }
}
