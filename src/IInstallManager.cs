/*
 * Declares the contract a front end uses to drive an installation through its phases, from system
 * checks to cleanup, or an uninstall. Long phases take a launchNewThread flag and expose their
 * progress through percent-complete and Is...Complete properties and, for most of them, a
 * completion event. A caller can either wait for the event or poll the properties. The contract
 * also covers PnP listening, network and Wi-Fi discovery, user errors, reboot and cancel.
 */
using System;
using System.Collections.Generic;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Callback type that takes no arguments and returns nothing.
    /// </summary>
    public delegate void SubscribeForCancel();
    
    public interface IInstallManager
    {
        ProductInformationData ProductInfo { get; }
        InstallationInfoData InstallationInfo { get; }

        //public supporting methods
        ReturnStatusType Initialize();
        /// <summary>
        /// Feeds the user-error members below: GetUserErrorTitle, GetUserErrors, ClearUserErrors
        /// and IsUserErrorPresent.
        /// </summary>
        void SetUserError(UserError userError);

        ReturnStatusType SuppressPnPEvents();
        ReturnStatusType UnSuppressPnPEvents();

        /// <summary>
        /// Its progress members are SystemChecksPercentComplete, IsSystemChecksComplete and the
        /// SystemChecksComplete event; the list of checks is SystemChecks.
        /// </summary>
        ReturnStatusType RunSystemChecks(bool launchNewThread);
        ReturnStatusType PrepareToInstall(bool launchNewThread);

        /// <summary>
        /// Listening is reported through the PnPConnectStart, PnPConnectComplete and PnPDisconnect
        /// events, with IsPnPStarted, IsPnPComplete and PnPPercentComplete for polling.
        /// </summary>
        ReturnStatusType ListenForPnPEvents();
        ReturnStatusType StopListeningForPnPEvents();
        /// <summary>
        /// Discovery progress shows in NetworkDeviceDiscoveryPercentComplete,
        /// IsNetworkDeviceDiscoveryDone and the NetworkDeviceDiscoveryComplete event; found devices
        /// come back from GetDiscoveredNetworkDevices and DiscoveredDevices.
        /// </summary>
        ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType);
        ReturnStatusType StopNetworkDeviceDiscovery();
        List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices();
        ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice);
        List<Installer_NetworkPrinter> GetNewerNetworkDevices();
        /// <summary>
        /// These four format checks answer with a plain bool, unlike the status-returning calls
        /// around them.
        /// </summary>
        bool IsValidIPAddress(string ipAddress);
        bool IsValidIPv6Address(string ipv6Address);
        bool IsValidIPHostname(string hostname);
        bool IsValidMACAddress(string macAddress);
        ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter networkDevice);
        
        /// <summary>
        /// The only phase method that takes a device; NetworkDeviceToInstall is the matching
        /// settable property.
        /// </summary>
        ReturnStatusType Install(bool launchNewThread, Installer_NetworkPrinter networkPrinter);

        /// <summary>
        /// Unlike the other phases, no completion event is declared for this one, so callers poll
        /// IsFinishInstallComplete or FinishPercentComplete.
        /// </summary>
        ReturnStatusType FinishInstall(bool launchNewThread);

        /// <summary>
        /// PostInstall has a completion event and IsPostInstallComplete but no percent-complete
        /// property.
        /// </summary>
        ReturnStatusType PostInstall(bool launchNewThread);
        
        ReturnStatusType Cleanup(bool launchNewThread);

        /// <summary>
        /// Progress shows in UninstallPercentComplete, IsUninstallComplete and the
        /// UninstallComplete event.
        /// </summary>
        ReturnStatusType Uninstall(bool launchNewThread);

        ReturnStatusType RemoveAllUSBEndPoints();

        //this is to clean up any USB SOW printers in the event system.  Does not touch USB Mopiers
        ReturnStatusType UninstallUSBSOWPrintQueue();

        //User Error Methods
        string GetUserErrorTitle();
        List<string> GetUserErrors();
        void ClearUserErrors();

        /// <summary>
        /// The delay is unsigned, so a negative delay cannot be passed.
        /// </summary>
        ReturnStatusType RebootNow(uint delaySeconds);
        ReturnStatusType Cancel();

        ReturnStatusType ReLockPort();

        ReturnStatusType TurnOnRadio();
        /// <summary>
        /// Wi-Fi scan results; GetWifiNetworksWithSSID takes an SSID string, and
        /// CashedDiscoveredWifiList is a separate settable list.
        /// </summary>
        List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks();
        List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string SSID);
        Installer_NetworkPrinter GetDeviceNetworkAttributes();
        /// <summary>
        /// Takes the chosen network with its credentials; IsDeviceAssociatedWithWifiNetwork is the
        /// read-only status beside it.
        /// </summary>
        ReturnStatusType AssociateWithANetwork( WiFiNetworkArchitecture accessPointCredentials);
        List<WirelessVSACode> GetVSACodes();
        /// <summary>
        /// Returns nothing; CurrentWiFiNetwork is the read-only property that exposes a current
        /// network.
        /// </summary>
        void SetCurrentWiFiNetwork();
        /// <summary>
        /// Takes three integer timing values; StopWPSSearch is its counterpart.
        /// </summary>
        void StartWPSSearch(int timeoutPeriod, int timerInterval, int timeoutBuffer);
        void StopWPSSearch();

         /// <summary>
        /// Check if supported device connected on USB
        /// </summary>
        bool IsSupportedDeviceConnectedOnUSB();
        
        //public status properties
        List<InstallFeaturePageItem> InstallFeaturePages { get; set; }

        /// <summary>
        /// Available and selected feature lists are settable for install and post-install alike,
        /// except PostInstallFeaturesAvailable, which is read-only.
        /// </summary>
        List<CustomerVisibleFeature> InstallFeaturesAvailable {get;set;}
        List<CustomerVisibleFeature> InstallFeaturesSelected { get; set; }
        List<NavigationPageItem> NavigationPages { get; }

        /// <summary>
        /// ConnectionsSupported is read-only; ConnectionSelection is the settable choice among
        /// connection types.
        /// </summary>
        List<DeviceConnectionType> ConnectionsSupported { get; }
        DeviceConnectionType ConnectionSelection {get;set;}
        IConnectionState ConnectionState { get; }
        WiFiNetworkArchitecture SelectedWifiNetwork { get; set; }
        WiFiNetworkArchitecture CurrentWiFiNetwork { get; }
        DeviceDiscoverySelection DiscoverySelection { get; set; }

        List<Installer_NetworkPrinter> DiscoveredDevices { get; }
        Installer_NetworkPrinter NetworkDeviceToInstall { get; set; }
        List<WiFiNetworkArchitecture> CashedDiscoveredWifiList { get; set; }
        
        List<CustomerVisibleFeature> PostInstallFeaturesAvailable {get;}
        List<CustomerVisibleFeature> PostInstallFeaturesSelected { get; set; }
        
        List<SystemCheckClassificationType> SystemChecks { get; }
        
        bool IsRebootNeeded { get; }
        bool IsReLaunch { get; }
    
        //indicates whether any final install steps should occur.  IsHPInstall should say whether it 
        //can unlock the port...
        bool IsReConnect { get; set; }

        //if reconnect is true, say whether which order to do things in, if it was a device already connected
        bool IsHWFirst { get; set; }
        
        bool IsFireWallEnabled { get; }
        bool IsIPv4Available { get; }
        bool IsIPv6Available { get; }
        bool IsNetworkDeviceDiscoveryDone { get; }
        /// <summary>
        /// CurrentNetworkPrinterPort is read-only, while ManuallySetPrinterPort is the settable
        /// port a caller can supply.
        /// </summary>
        Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; }
        Installer_NetworkPrinterPort ManuallySetPrinterPort { get; set; }

        bool LastDeviceDiscoveryStopped { get; }
        bool IsUninstall { get; }
        bool IsForcedUninstall { get; }
        bool IsUpgrade { get; }

        bool IsInitialized { get; }
        bool IsConnectionComplete { get; }
        /// <summary>
        /// Both flags are settable here and on IPDUManager as well.
        /// </summary>
        bool IsMinimumInstall { get; set; }
        bool IsForcedMinimumInstall { get; set; }

        /// <summary>
        /// Percent values are ints; FinishPercentComplete belongs to FinishInstall.
        /// </summary>
        int SystemChecksPercentComplete { get; }
        int PrepareToInstallPercentComplete { get; }
        int PnPPercentComplete { get; }
        int NetworkDeviceDiscoveryPercentComplete {get;}
        int InstallPercentComplete { get; }
        int FinishPercentComplete { get; }
        int CleanupPercentComplete { get; }
        int UninstallPercentComplete { get; }

        /// <summary>
        /// A double, unlike the integer percent properties.
        /// </summary>
        double DataTransfered { get; }
        
        bool IsSystemChecksComplete {get;}
        bool IsPrepareToInstallComplete { get; }
        bool IsPnPStarted { get; }
        bool IsPnPComplete {get;}
        bool IsInstallComplete { get; }
        bool IsFinishInstallComplete { get; }
        bool IsPostInstallComplete { get; }
        bool IsCleanupComplete { get; }
        bool IsUninstallComplete { get; }
        /// <summary>
        /// The read-only status beside Cancel.
        /// </summary>
        bool CanCancel { get; }
        bool IsUserErrorPresent { get; }

        string NetworkModelFilter { get; set; }

        bool DoesDeviceHaveWireless { get; }
        bool IsEthernetCableConnected { get; }

        bool IsDeviceAssociatedWithWifiNetwork { get; }
        List<WirelessVSACode> VsaCodes { get;set;}
        string CurrentLocale { get; set; }

        //public event notifications
        event EventHandler StatusEvent;

        //eventhandlers for the various events the IM can fire..  
        //Not currently using the sender/EventArgs params
        //instead, just register for the event and query the state of the IM on notification
        event EventHandler SystemChecksComplete;
        event EventHandler PrepareToInstallComplete;
        event EventHandler PnPConnectStart;
        event EventHandler PnPConnectComplete;
        event EventHandler PnPDisconnect;
        event EventHandler NetworkDeviceDiscoveryComplete;
        event EventHandler InstallComplete;
        event EventHandler PostInstallComplete;
        event EventHandler CleanupComplete;
        event EventHandler UninstallComplete;

        //help method - called by the help content provider 
        LaunchActionItem GetHelpItem(string name);
    }
}
