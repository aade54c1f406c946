// Replacement for IXVEVO.CommonTools.CSI (not in this repository): the log categories the install manager uses.
namespace IXVEVO.CommonTools.CSI
{
    public enum LogCat
    {
        Global,
        Main,
        EntryExit,
        Initialize,
        Installer,
        InstallManager,
        AppInstall,
        Scan
    }
}
