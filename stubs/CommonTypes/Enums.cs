// Replacement for IXVEVO.CommonTypes.CSI (not in this repository): the enumerations the install manager shares with the wizard.
namespace IXVEVO.CommonTypes.CSI
{
    public enum ReturnStatusType
    {
        None,
        Working,
        Success,
        Warning,
        Failure,
        FinishFailWarning,
        FinishFailError,
        Canceled
    }

    public enum DeviceConnectionType
    {
        Unspecified,
        NotSet,
        USB,
        Network,
        NetworkIPv6
    }

    public enum StatusEventType
    {
        SystemChecksEvent,
        PrepareToInstallEvent,
        PrepareToInstallComplete,
        InstallEvent,
        InstallComplete,
        FinishInstallEvent,
        PostInstallEvent,
        CleanupEvent,
        CleanupComplete,
        UninstallEvent,
        UninstallComplete,
        PnPEvent,
        NetworkDeviceDiscoveryEvent,
        WPSProgress
    }

    public enum LaunchActionItemType
    {
        File,
        Url,
        Command
    }
}
