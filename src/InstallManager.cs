#pragma warning disable 1591

namespace IXVEVO.InstallManager.CSI
{
	using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using IXVEVO.CommonTools.CSI;
    using IXVEVO.CommonTypes.CSI;
    using IXVEVO.ConnectManager.CSI;
    using IXVEVO.DeviceCommunication.CSI;
    using IXVEVO.InstallConfig.CSI;
    using IXVEVO.InstallTools.CSI;

    /// <summary>
    /// Primary class for the GalraRo
    /// </summary>
    public class InstallManager : IInstallManager
    {
        /// <summary>
        /// The maximum value displayed for "percent complete" in a timer update,
        /// when the timer is the only source updating the progress bar.  When an actual
        /// install step completes, that gets displayed.  This just prevents the progress
        /// bar from appearing "complete" though it actually isn't. 
        /// </summary>
        private const int m_maximumPercentCompleteDisplayed = 99;

        /// <summary>
        /// Whether or not the object has been initialized.
        /// </summary>
        private bool m_isInitialized = false;

        /// <summary>
        /// Whether or not a connection was established.
        /// </summary>
        private bool m_isConnectionComplete = false;

        /// <summary>
        /// Whether or not the reconnect flag is set.
        /// </summary>
        private bool m_isReConnect = false;

        /// <summary>
        /// Flag to indicate CloseAfterHWConnection option is true.
        /// </summary>
        private bool m_isHWFirst = false;

        /// <summary>
        /// Whether or not cancel has been called.
        /// </summary>
        private bool m_isCancelInProgress = false;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger m_logger; 

        /// <summary>
        /// Install Configuration data.
        /// </summary>
        private readonly IInstallerConfig m_installerConfig;

        /// <summary>
        /// Connection Manager object.
        /// </summary>
        private readonly ConnectManager.CSI.IConnectionManager m_connectionManager;

        /// <summary>
        /// Install Pdu Manager (Print Driver Update Manager) object.
        /// </summary>
        private readonly IPDUManager m_pduManager;

        /// <summary>
        /// Disk space object
        /// </summary>
        private readonly IDiskSpace m_diskSpace;

        /// <summary>
        /// System Checks Manager object.
        /// </summary>
        private readonly ISystemChecksManager m_systemChecksManager;

        /// <summary>
        /// Create event marshaller.
        /// </summary>
        private readonly ICreateInstallerEvent m_createInstallerEvent;

        /// <summary>
        /// Client for DIFxService.
        /// </summary>
        private readonly IDIFxServiceClient m_difxServiceClient;

        /// <summary>
        /// User error object.
        /// </summary>
        private readonly IUserErrors m_userErrors;

        /// <summary>
        /// String Lookup object.
        /// </summary>
        private readonly IStringLookup m_stringLookup;

        /// <summary>
        /// Install Options object.
        /// </summary>
        private readonly IInstallOptions m_installOptions;

        /// <summary>
        /// Install Data object
        /// </summary>
        private readonly IInstallData m_installData;

        /// <summary>
        /// Object storing the device and connection a user has selected to use.
        /// </summary>
        private DeviceDiscoverySelection m_deviceDiscoverySelection;

        /// <summary>
        /// Network device was manually set to install by the client.
        /// </summary>
        private Installer_NetworkPrinter m_networkDeviceToInstall = null;

        /// <summary>
        /// Manually set printer port.
        /// Can be set by the client in the case where a user must enter a
        /// printer name manually.
        /// </summary>
        private Installer_NetworkPrinterPort m_manuallySetPrinterPort;

        /// <summary>
        /// // Object storing device name and connection type
        /// of the last device returned by network discovery call.
        /// </summary>
        private List<Installer_NetworkPrinter> m_initialDiscoveredDevices;

        /// <summary>
        /// System Checks Thread
        /// </summary>
        private Thread m_systemChecksThread;

        /// <summary>
        /// Prepare To Install Thread
        /// </summary>
        private Thread m_prepareToInstallThread;

        /// <summary>
        /// Install Thread
        /// </summary>
        private Thread m_installThread;

        /// <summary>
        /// Finish Install Thread
        /// </summary>
        private Thread m_finishInstallThread;

        /// <summary>
        /// Post Install Thread
        /// </summary>
        private Thread m_postInstallThread;

        /// <summary>
        /// Cleanup Thread
        /// </summary>
        private Thread m_cleanupThread;

        /// <summary>
        /// Uninstall Thread
        /// </summary>
        private Thread m_uninstallThread;

        /// <summary>
        /// Thread Watch Dog Timer - monitors threaded activities for activity
        /// beyond a specified "timeout value."
        /// </summary>
        private Timer m_threadWatchDogTimer;

        /// <summary>
        /// The current thread type running in the thread watch dog.
        /// </summary>
        private StatusEventType m_threadType;

        /// <summary>
        /// Default thread watch dog timeout period, in seconds.
        /// This is the period of time that must expire without an event firing before
        /// the galraro will abort a thread.  The value is loaded from an
        /// element in the InstallerConfig file.
        /// </summary>
        private int m_defaultThreadTimeoutSeconds;

        /// <summary>
        /// Status event update timer - updates client with status events for
        /// idential time periods.
        /// </summary>
        private Timer m_statusUpdateTimer;

        /// <summary>
        /// Flag for System Check completion
        /// </summary>
        private bool m_isSystemChecksComplete = false;

        /// <summary>
        /// Flag for Prepare to Install completion
        /// </summary>
        private bool m_isPrepareToInstallComplete = false;

        /// <summary>
        /// Flag for PnP Start
        /// </summary>
        private bool m_isPnPStarted = false;

        /// <summary>
        /// Flag for PnP Complete
        /// </summary>
        private bool m_isPnPComplete = false;

        /// <summary>
        /// Flag for Network Discovery completion
        /// </summary>
        private bool m_isLastDeviceDiscoveryStopped = false;

        /// <summary>
        /// Flag to indicate upgrade is running
        /// </summary>
        private bool m_isUpgrade = false;

        /// <summary>
        /// Flag for Install completion
        /// </summary>
        private bool m_isInstallComplete = false;

        /// <summary>
        /// Flag for Finish Install completion
        /// </summary>
        private bool m_isFinishInstallComplete = false;

        /// <summary>
        /// Flag for Post Install completion
        /// </summary>
        private bool m_isPostInstallComplete = false;

        /// <summary>
        /// Flag for Cleanup completion
        /// </summary>
        private bool m_isCleanupComplete = false;

        /// <summary>
        /// Flag for Uninstall completion
        /// </summary>
        private bool m_isUninstallComplete = false;

        /// <summary>
        /// Local drive letter on the current system on which the product is
        /// installed.  Typically, this will be C: on most systems.
        /// </summary>
        private string m_installDrive = string.Empty;

        /// <summary>
        /// Name of the shortcut created for recovery mode
        /// </summary>
        private string m_recoveryShortCutName = null;

        /// <summary>
        /// Flag for cancel capabilities.
        /// </summary>
        private bool m_canCancel = false;

        /// <summary>
        /// Network model filter.
        /// </summary>
        private string m_networkModelFilter;

        /// <summary>
        /// Current locale in use.
        /// </summary>
        private string m_currentLocale = string.Empty;

        /// <summary>
        /// The selected WiFi network access point.
        /// </summary>
        private WiFiNetworkArchitecture m_selectedWifiNetwork = null;

        /// <summary>
        /// The Access Point credentials the device is currently associated with, if one is present.
        /// </summary>
        private WiFiNetworkArchitecture m_currentlyAssocaiatedWifiNetwork = null;

        /// <summary>
        /// Amount of "time" the WPS search is allowed to run, in milliseconds.
        /// </summary>
        private int m_wpsTimeoutPeriod;

        /// <summary>
        /// Buffered time, in millisecond, in advanced of the full timeout period.
        /// When currentTime plus buffer is greater than timeout, convert to scan for
        /// wirelss only.
        /// </summary>
        private int m_wpsTimeoutBuffer;

        /// <summary>
        /// Interval between timer ticks, in milliseconds.  The interval period measures
        /// how often code that updates the GUI, etc, will be called and/or reevaluated.
        /// </summary>
        private int m_wpsTimerInterval;

        /// <summary>
        /// A count of the number of times the WPS timer has looped.  Multiplied by the
        /// interval to calculate the time elapsed since the WPS scan began.
        /// </summary>
        private int m_wpsTimerCount;

        /// <summary>
        /// Timer for WPS setup.
        /// </summary>
        private System.Timers.Timer m_timer;

        /// <summary>
        /// Percent complete for "System Checks" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_systemChecksPercentComplete = -1;

        /// <summary>
        /// Percent complete for "Network Discovery" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_networkDiscoveryPercentComplete = -1;

        /// <summary>
        /// Percent complete for "PnP" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_pnpPercentComplete = -1;

        /// <summary>
        /// Percent complete for "Prepare to Install" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_prepareToInstallPercentComplete = -1;

        /// <summary>
        /// Percent complete for "Install" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_installPercentComplete = -1;

        /// <summary>
        /// Percent complete for "Finish" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_finishPercentComplete = -1;

        /// <summary>
        /// Percent complete for "Cleanup" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_cleanupPercentComplete = -1;

        /// <summary>
        /// Percent complete for "Uninstall" activity.  Used in this object's "PercentComplete" property.
        /// </summary>
        private int m_uninstallPercentComplete = -1;

        /// <summary>
        /// List of VSA codes the current printer has corrresponding access points to.
        /// </summary>
        private List<WirelessVSACode> m_vsaCodes = null;

        /// <summary>
        /// Initializes a new instance of the InstallManager class.
        /// </summary>
        /// <param name="logger">Pass-through logger object for use in diagnostic logging.</param>
        /// <param name="installerConfig">InstallerConfig file reader object.</param>
        /// <param name="createInstallerEvent">EventWaitHandle factory for client events.</param>
        /// <param name="pduManager">PDU Mananger object.</param>
        /// <param name="connectionManager">List of connection objects, sorted by conneciton type.</param>
        /// <param name="diskSpace">Disk space object.</param>
        /// <param name="userErrors">User error object.</param>
        /// <param name="systemChecksManager">System checks manager object.</param>
        /// <param name="difxServiceClient">DIFxService client manager object.</param>
        /// <param name="stringLookup">String lookup object.</param>
        /// <param name="connectionState">Connection state object.</param>
        /// <param name="installOptions">Install options object</param>
        /// <param name="installData">Install data object.</param>
        public InstallManager(ILogger logger, IInstallerConfig installerConfig, ICreateInstallerEvent createInstallerEvent, IPDUManager pduManager, ConnectManager.CSI.IConnectionManager connectionManager, IDiskSpace diskSpace, IUserErrors userErrors, ISystemChecksManager systemChecksManager, IDIFxServiceClient difxServiceClient, IStringLookup stringLookup, IConnectionState connectionState, IInstallOptions installOptions, IInstallData installData)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_createInstallerEvent = createInstallerEvent;
            m_pduManager = pduManager;
            m_connectionManager = connectionManager;
            m_diskSpace = diskSpace;
            m_userErrors = userErrors;
            m_systemChecksManager = systemChecksManager;
            m_difxServiceClient = difxServiceClient;
            m_stringLookup = stringLookup;
            ConnectionState = connectionState;
            m_installOptions = installOptions;
            m_installData = installData;

            DiscoveredDevices = new List<Installer_NetworkPrinter>();
            CashedDiscoveredWifiList = new List<WiFiNetworkArchitecture>();
            
            m_logger.LogInfo("InstallManager started up in " + Directory.GetCurrentDirectory(), LogCat.InstallManager);
        }

        /// <summary>
        /// The product information object that describes the current install.
        /// </summary>
        public ProductInformationData ProductInfo
        {
            get
            {
                if (m_installerConfig != null)
                {
                    if (m_installerConfig.ProductInfo != null)
                    {
                        return m_installerConfig.ProductInfo;
                    }
                    else
                    {
                        throw new ApplicationException("Product Info section of Installer Config object is null.");
                    }
                }
                else
                {
                    throw new ApplicationException("Installer Config object is null.");
                }
            }
        }

        /// <summary>
        /// The installation information object that describes the current install.
        /// </summary>
        public InstallationInfoData InstallationInfo
        {
            get
            {
                if (m_installerConfig != null)
                {
                    if (m_installerConfig.InstallationInfo != null)
                    {
                        return m_installerConfig.InstallationInfo;
                    }
                    else
                    {
                        throw new ApplicationException("InstallationInfo section of Installer Config object is null.");
                    }
                }
                else
                {
                    throw new ApplicationException("Installer Config object is null.");
                }
            }
        }

        /// <summary>
        /// A listing of the "Navigation Page Items" applicable to the current device,
        /// as defined in the InstallConfig.
        /// </summary>
        public List<NavigationPageItem> NavigationPages
        {
            get
            {
                List<NavigationPageItem> returnList;

                if (m_installerConfig.NavPageItems.IsNotNull())
                {
                    returnList = m_installerConfig.NavPageItems;
                }
                else
                {
                    returnList = new List<NavigationPageItem>();
                }

                StringBuilder builder;

                foreach (var page in returnList)
                {
                    m_logger.LogInfo(" Navigation Page: " + page.Name, LogCat.InstallManager);

                    // Every page and link is logged on each read of this property. A null
                    // LaunchItems list throws here.
                    foreach (LaunchActionItem link in page.LaunchItems)
                    {
                        builder = new StringBuilder("  }}}  ");

                        builder.Append(link.Name).Append(": ");

                        if (link.ActionType.Equals(LaunchActionItemType.File))
                        {
                            builder.Append("File: ");

                            if (String.IsNullOrEmpty(link.FileName))
                            {
                                builder.Append("NULL OR EMPTY FILE ITEM.  THIS IS A BAD THING.");
                            }
                            else
                            {
                                builder.Append(link.FileName);
                            }
                        }
                        else if (link.ActionType.Equals(LaunchActionItemType.Url))
                        {
                            builder.Append("URL: ");

                            if (String.IsNullOrEmpty(link.URL))
                            {
                                builder.Append("NULL OR EMPTY URL ITEM.  THIS IS A BAD THING.");
                            }
                            else
                            {
                                builder.Append(link.URL);
                            }
                        }
                        else /* is a command */
                        {
                            builder.Append("Command: ");

                            if (String.IsNullOrEmpty(link.Command))
                            {
                                builder.Append("NULL OR EMPTY Command ITEM.  THIS IS A BAD THING.");
                            }
                            else
                            {
                                builder.Append(link.Command).Append(", CommandPath = ").Append(link.CommandPath);

                                if (!String.IsNullOrEmpty(link.CommandOptions))
                                {
                                    builder.Append(", CommandOptions = ").Append(link.CommandOptions);
                                }
                            }
                        }

                        m_logger.LogInfo(builder.ToString(), LogCat.InstallManager);
                    }
                }

                return returnList;
            }
        }
        
        /// <summary>
        /// Read-Only property indicating whether a reboot is needed to complete the install
        /// </summary>
        public bool IsRebootNeeded
        {
            get { return m_pduManager.IsRebootNeeded; }
        }

        /// <summary>
        /// Returns flag indicating InstallData file exists - InstallManager hasn't been set up yet
        /// </summary>
        public bool IsReLaunch
        {
            get
            {
                return m_installData.Exists();
            }
        }

        /// <summary>
        ///  Read / Write property indicating whether this is a Reconnect install scenario or not
        /// </summary>
        public bool IsReConnect
        {
            get { return m_isReConnect; }
            set
            {
                m_isReConnect = value;
                // The flag is mirrored into the PDU manager on every set.
                m_pduManager.IsReConnect = value;
            }
        }

        /// <summary>
        /// Read / Write property indicating CloseAfterHWConnection option is set to true.
        /// </summary>
        public bool IsHWFirst
        {
            get { return m_isHWFirst; }
            set
            {
                m_isHWFirst = value;
                m_pduManager.IsHWFirst = m_isHWFirst;
            }
        }

        /// <summary>
        /// Overrider for the IInstallManager indicating
        /// whether the last listen for UN-configured devices
        /// activity was aborted or ran to a full timeout.
        /// </summary>
        public bool LastDeviceDiscoveryStopped
        {
            get
            {
                return m_isLastDeviceDiscoveryStopped;
            }

            private set
            {
                m_isLastDeviceDiscoveryStopped = value;
            }
        }

        /// <summary>
        /// Read-Only property indicating whether the current install was started from the
        /// Control Panel "Uninstall" function or not
        /// </summary>
        public bool IsUninstall
        {
            get
            {
                if (m_installOptions.IsNotNull())
                {
                    bool hasOption = m_installOptions.CheckOption("Uninstall");

                    if (hasOption)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Read-Only property indicating whether Forced Uninstall has been started,
        /// either through the ForcedUninstall option or because the recovery shortcut
        /// is present.  This type of call should *only* be issued by recovery mode, and
        /// is used to drive standalone uninstall utilities.
        /// </summary>
        public bool IsForcedUninstall
        {
            get
            {
                m_logger.LogInfo("Entry.", LogCat.InstallManager);

                if (m_installOptions.IsNotNull())
                {
                    bool hasOption = m_installOptions.CheckOption("ForcedUninstall");

                    if (hasOption)
                    {
                        m_logger.LogWarning("Forced uninstall detected:  ForcedUninstall option set.", LogCat.InstallManager);
                        return true;
                    }
                }

                m_logger.LogWarning("Checking DoesShortCutExist().", LogCat.InstallManager);

                // The recovery shortcut name is built only in Initialize, so before that this
                // check always finds nothing.
                if (DoesRecoveryShortCutExist())
                {
                    m_logger.LogWarning("Forced uninstall detected:  ForcedUninstall option not set, but Recovery ShortCut is present.", LogCat.InstallManager);
                    return true;
                }

                m_logger.LogInfo("Returning: false.", LogCat.InstallManager);
                
                return false;
            }
        }

        /// <summary>
        /// Read / Write property indicating whether the current install is an upgrade.
        /// </summary>
        public bool IsUpgrade
        {
            get
            {
                return m_isUpgrade;
            }

            set
            {
                m_isUpgrade = value;
            }
        }

        /// <summary>
        /// Indicate whether the class has been initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return m_isInitialized;
            }
        }

        /// <summary>
        /// Indicate whether a connection was successfully established after calling Install.
        /// </summary>
        public bool IsConnectionComplete
        {
            get
            {
                return m_isConnectionComplete;
            }
        }

        /// <summary>
        /// Property indicating to the InstallManager whether the current installation is a minimum install.
        /// </summary>
        public bool IsMinimumInstall
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.IsMinimumInstall;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.IsMinimumInstall = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Property indicating to the InstallManager whether the current installation is a forced minimum install.
        /// </summary>
        public bool IsForcedMinimumInstall
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.IsForcedMinimumInstall;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.IsForcedMinimumInstall = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Getter and setter for the list of installation features
        /// supported by the current device.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesAvailable
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.InstallFeaturesAvailable;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.InstallFeaturesAvailable = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Getter and setter for the list of installation features the user has selected for installation.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesSelected
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.InstallFeaturesSelected;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.InstallFeaturesSelected = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Return an object of list of the different connection types supported by this install.
        /// </summary>
        public List<DeviceConnectionType> ConnectionsSupported
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.ConnectionsSupported;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read/Write property containing the currently selected connection method (USB, Network, etc).
        /// </summary>
        public DeviceConnectionType ConnectionSelection
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.CurrentConnection;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_connectionManager.CurrentConnection = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read/Write property containing the currently selected device and connection method a user
        /// has selected for installation.
        /// </summary>
        public DeviceDiscoverySelection DiscoverySelection
        {
            get
            {
                if (m_isInitialized)
                {
                    if (m_deviceDiscoverySelection != null)
                    {
                        return m_deviceDiscoverySelection;
                    }
                    else
                    {
                        throw new Exception("m_deviceDiscoverySelection not initialized.  Set m_deviceDiscoverySelection before accessing.");
                    }
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_deviceDiscoverySelection = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Exposes connection state
        /// </summary>
        public IConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// Read / Write property to return the list of discovered devices and their connection setups
        /// </summary>
        public List<Installer_NetworkPrinter> DiscoveredDevices { get; private set; }
        
        /// <summary>
        /// Read/Write variable that allows the client to manually set a "host name" for an IP address
        /// rather than having the InstallManager query the system for the name.
        /// </summary>
        public Installer_NetworkPrinter NetworkDeviceToInstall
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_networkDeviceToInstall;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_networkDeviceToInstall = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Property to return the list of discovered Wifi networks.  Does not include non-Wifi device discoveries.
        /// </summary>
        public List<WiFiNetworkArchitecture> CashedDiscoveredWifiList { get; set; }

        /// <summary>
        /// The feature pages the wizard shows, set by the client.
        /// </summary>
        public List<InstallFeaturePageItem> InstallFeaturePages { get; set; }

        /// <summary>
        /// The system condition items of the installer config.
        /// </summary>
        public List<SystemCheckClassificationType> SystemChecks
        {
            get { return m_installerConfig.SystemConditionItems; }
        }

        /// <summary>
        /// Provide access to list of available post install customer visible features.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesAvailable
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.PostInstallFeaturesAvailable;
                }
                else
                {
                    throw new Exception("InstallManager not initialized in get() for PostInstallFeaturesAvailable.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Getter and setter for the list of post install features the user has selected for installation.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesSelected
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.PostInstallFeaturesSelected;
                }
                else
                {
                    throw new Exception("InstallManager not initialized in get() for PostInstallFeaturesSelected.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.PostInstallFeaturesSelected = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized in set() for PostInstallFeaturesSelected.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read-Only accessor to ascertain whether or not a firewall is enabled on the local machine.
        /// </summary>
        public bool IsFireWallEnabled
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsFireWallEnabled;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read-Only accessor to ascertain whether or not IPv4 is available on the local machine.
        /// </summary>
        public bool IsIPv4Available
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsIPv4Available;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read-Only accessor to ascertain whether or not IPv6 is available on the local machine.
        /// </summary>
        public bool IsIPv6Available
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsIPv6Available;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read-Only accessor to determine whether or not a network device discovery has completed.
        /// </summary>
        public bool IsNetworkDeviceDiscoveryDone
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsDeviceDiscoveryDone;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read-Only accessor to obtain the current network printer port.
        /// </summary>
        public Installer_NetworkPrinterPort CurrentNetworkPrinterPort
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.CurrentNetworkPrinterPort;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read / Write property to set a Network Printer Port manually, when this value won't
        /// be automatically detected, for some reason.
        /// </summary>
        public Installer_NetworkPrinterPort ManuallySetPrinterPort
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_manuallySetPrinterPort;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_manuallySetPrinterPort = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returns the percent completed "number" to the client as an integer value for
        /// "System Checks" activity.
        /// </summary>
        public int SystemChecksPercentComplete
        {
            get
            {
                return m_systemChecksPercentComplete;
            }
        }

        /// <summary>
        /// Returns the percent completed "number" to the client as an integer value for
        /// "PnP" activity.
        /// </summary>
        public int PnPPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.PnPPercentComplete;
                }
                else
                {
                    // Before initialization this is -1, the untouched field value.
                    return m_pnpPercentComplete;
                }
            }
        }

        /// <summary>
        /// Returns the percent completed "number" to the client as an integer value for
        /// "Prepare to Install" activity.
        /// </summary>
        public int PrepareToInstallPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    // Once completion has fired and set the value to 100, the PDU manager is no
                    // longer polled, so the value stays at 100.
                    if (!m_isPrepareToInstallComplete)
                    {
                        int percentCompleteTest = m_pduManager.PrepareToInstallPercentComplete;

                        // Progress only ever moves forward. A lower value from the PDU manager is
                        // ignored, because the timer tick may already have raised
                        // m_prepareToInstallPercentComplete past it.
                        if (percentCompleteTest > m_prepareToInstallPercentComplete)
                        {
                            m_prepareToInstallPercentComplete = percentCompleteTest;
                        }

                        m_logger.LogInfo("Prepare to install percent complete = " + m_prepareToInstallPercentComplete, LogCat.InstallManager);
                        return m_prepareToInstallPercentComplete;
                    }
                }

                return m_prepareToInstallPercentComplete;
            }
        }

        /// <summary>
        /// Returns the percent completed "number" to the client as an integer value for
        /// "Network Device Discovery" activity.
        /// </summary>
        public int NetworkDeviceDiscoveryPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.DeviceDiscoveryPercentComplete;
                }
                else
                {
                    return m_networkDiscoveryPercentComplete;
                }
            }
        }

        /// <summary>
        /// Returns the percent completed number to the client as an integer value for
        /// "ThreadedInstall" activity.
        /// </summary>
        public int InstallPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    if (!m_isInstallComplete)
                    {
                        int percentCompleteTest = m_pduManager.InstallPercentComplete;

                        // The same forward-only rule as PrepareToInstallPercentComplete: the
                        // larger of the timer-driven value and the PDU value wins.
                        if (percentCompleteTest > m_installPercentComplete)
                        {
                            m_installPercentComplete = percentCompleteTest;
                        }

                        m_logger.LogInfo("Install percent complete = " + m_installPercentComplete, LogCat.InstallManager);
                        return m_installPercentComplete;
                    }
                }

                return m_installPercentComplete;
            }
        }

        /// <summary>
        /// Returns the percent completed "number" to the client as an integer value for
        /// "Finish Install" activity.
        /// </summary>
        public int FinishPercentComplete
        {
            get
            {
                return m_finishPercentComplete;
            }
        }

        /// <summary>
        /// Returns the percent completed "number" to the client as an integer value for
        /// "Cleanup" activity.
        /// </summary>
        public int CleanupPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.CleanupPercentComplete;
                }
                else
                {
                    return m_cleanupPercentComplete;
                }
            }
        }

        /// <summary>
        /// Returns the percent completed "number" to the client as an integer value for
        /// "Uninstall" activity.
        /// </summary>
        public int UninstallPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    if (!m_isUninstallComplete)
                    {
                        int percentCompleteTest = m_pduManager.UninstallPercentComplete;

                        // The same forward-only rule, applied to uninstall progress.
                        if (percentCompleteTest > m_uninstallPercentComplete)
                        {
                            m_uninstallPercentComplete = percentCompleteTest;
                        }

                        m_logger.LogInfo("Uninstall percent complete = " + m_uninstallPercentComplete, LogCat.InstallManager);
                        return m_uninstallPercentComplete;
                    }
                }

                return m_uninstallPercentComplete;
            }
        }

        /// <summary>
        /// Indicate the amount of data not currently copied in a given install operation.
        /// </summary>
        public double DataTransfered
        {
            get
            {
                if (m_isInitialized)
                {
                    // This always returns 0 once initialized.
                    return 0;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }
        
        /// <summary>
        /// Return system checks completion status.
        /// </summary>
        public bool IsSystemChecksComplete
        {
            get
            {
                return m_isSystemChecksComplete;
            }
        }

        /// <summary>
        /// Return prepare to install completion status.
        /// </summary>
        public bool IsPrepareToInstallComplete
        {
            get
            {
                return m_isPrepareToInstallComplete;
            }
        }

        /// <summary>
        /// Return pnp connect start status.
        /// </summary>
        public bool IsPnPStarted
        {
            get
            {
                return m_isPnPStarted;
            }
        }

        /// <summary>
        /// Return pnp connect completion status.
        /// </summary>
        public bool IsPnPComplete
        {
            get
            {
                return m_isPnPComplete;
            }
        }
        
        /// <summary>
        /// Return install completion status.
        /// </summary>
        public bool IsInstallComplete
        {
            get
            {
                return m_isInstallComplete;
            }
        }

        /// <summary>
        /// Return finish install completion status.
        /// </summary>
        public bool IsFinishInstallComplete
        {
            get
            {
                return m_isFinishInstallComplete;
            }
        }

        /// <summary>
        /// Return post install completion status.
        /// </summary>
        public bool IsPostInstallComplete
        {
            get
            {
                return m_isPostInstallComplete;
            }
        }

        /// <summary>
        /// Return cleanup completion status.
        /// </summary>
        public bool IsCleanupComplete
        {
            get
            {
                return m_isCleanupComplete;
            }
        }

        /// <summary>
        /// Return uninstall completion status.
        /// </summary>
        public bool IsUninstallComplete
        {
            get
            {
                return m_isUninstallComplete;
            }
        }

        /// <summary>
        /// Return cancel availability flag.
        /// </summary>
        public bool CanCancel
        {
            get
            {
                return m_canCancel;
            }
        }

        /// <summary>
        /// Returns whether or not the User Error object has errors or not.
        /// </summary>
        public bool IsUserErrorPresent
        {
            get
            {
                return m_userErrors.IsUserErrorPresent;
            }
        }

        /// <summary>
        /// Gets/sets the Network Model Filter.
        /// </summary>
        public string NetworkModelFilter
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_networkModelFilter;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
            
            set
            {
                if (m_isInitialized)
                {
                    m_networkModelFilter = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Sets/gets the selected wifi network.
        /// </summary>
        public WiFiNetworkArchitecture SelectedWifiNetwork
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_selectedWifiNetwork;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_selectedWifiNetwork = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returns true if the device is Wireless enabled
        /// </summary>
        public bool DoesDeviceHaveWireless
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.DoesDeviceHaveWireless;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }
        
        /// <summary>
        /// Returns true if the device has a valid, powered ethernet cable connected to the device.
        /// </summary>
        public bool IsEthernetCableConnected
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsEthernetCableConnected;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returns true if the scanned network is associated with the device network.
        /// </summary>
        public bool IsDeviceAssociatedWithWifiNetwork
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsDeviceAssociatedWithWifiNetwork;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Returns the vsa codes the device has corresponding access points to.
        /// </summary>
        public List<WirelessVSACode> VsaCodes
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_vsaCodes;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_vsaCodes = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Read Only accessor to the current WiFi network type
        /// </summary>
        public WiFiNetworkArchitecture CurrentWiFiNetwork { get; private set; }

        /// <summary>
        /// Gets and sets the locale.
        /// </summary>
        public string CurrentLocale
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_currentLocale;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }

            set
            {
                if (m_isInitialized)
                {
                    m_currentLocale = value;
                    m_stringLookup.NewLocale = value;
                    // The new locale must reach the string lookup before the config and PDU
                    // strings are reloaded, because those reloads read it.
                    m_installerConfig.UpdateLocStrings();
                    m_pduManager.UpdateLocStrings();
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Initialize class
        /// </summary>
        /// <returns> Initialization status </returns>
        public ReturnStatusType Initialize()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            SetFreeSpaceReference();

            m_currentLocale = Thread.CurrentThread.CurrentCulture.Name.ToLowerInvariant();

            ReturnStatusType returnStatus = ReturnStatusType.None;

            if (!m_isInitialized)
            {
                ReturnStatusType pduStatus = ReturnStatusType.Working;

                if (m_pduManager != null)
                {
                    pduStatus = m_pduManager.Initialize();

                    if (pduStatus.Equals(ReturnStatusType.Success))
                    {
                        // On a successful PDU start, reconnect is always cleared and both copies
                        // of the flag are kept in step.
                        m_isReConnect = false;
                        m_pduManager.IsReConnect = m_isReConnect;
                        
                        // Check for HW First flag
                        CheckHWFirstParam();
                    }
                }

                ReturnStatusType connectionStatus = ReturnStatusType.Working;

                if (m_connectionManager != null)
                {
                    connectionStatus = m_connectionManager.Initialize();
                    // ProductInfo is dereferenced here without a null check. This happens even
                    // when the connection manager's Initialize did not succeed.
                    m_connectionManager.Models = m_installerConfig.ProductInfo.Models;

                    if (connectionStatus.Equals(ReturnStatusType.Success))
                    {
                        // Is Network enabled/present?
                        if (IsNetworkConnectionSpecified())
                        {
                            SetNetworkModelFilter();
                            
                            // Setup for SDI logging or not...
                            SdiSdkLoggingLevel networkLoggingLevel;
                            string logSetting = m_installOptions.GetOption("NetworkLogger");

                            // Logging values are compared exactly and are case-sensitive. Any
                            // other value, including a missing option, selects LowLogging.
                            if (logSetting == "NoLogging")
                            {
                                networkLoggingLevel = SdiSdkLoggingLevel.NoLogging;
                            }
                            else if (logSetting == "DebugLogging")
                            {
                                networkLoggingLevel = SdiSdkLoggingLevel.DebugLogging;
                            }
                            else
                            {
                                networkLoggingLevel = SdiSdkLoggingLevel.LowLogging;
                            }

                            // The connection manager is started only when the config names a
                            // Network or NetworkIPv6 connection. Otherwise connectionStatus stays
                            // whatever Initialize returned.
                            connectionStatus = m_connectionManager.Startup(networkLoggingLevel);
                        }
                    }
                }

                // This "bad" state sets returnStatus To "ReturnStatusType.FinishFailError"
                if (pduStatus.Equals(ReturnStatusType.FinishFailError) || connectionStatus.Equals(ReturnStatusType.FinishFailError))
                {
                    m_logger.LogInfo("One of the 'Managers' failed to initialize", LogCat.InstallManager);
                    returnStatus = ReturnStatusType.FinishFailError;
                }
                // This "bad" state sets returnStatus To "ReturnStatusType.FinishFailError
                else if (pduStatus.Equals(ReturnStatusType.FinishFailWarning) && connectionStatus.Equals(ReturnStatusType.FinishFailWarning))
                {
                    m_logger.LogInfo("All of the 'Managers' returned 'Warning' on initialize", LogCat.InstallManager);
                    returnStatus = ReturnStatusType.FinishFailError;
                }
                // This is a "good state - as long as at least one Manager returned Success"
                else if (pduStatus.Equals(ReturnStatusType.Success) || connectionStatus.Equals(ReturnStatusType.Success))
                {
                    m_logger.LogInfo("At least one of the 'Managers' returned 'Success' on initialize", LogCat.InstallManager);

                    if (m_difxServiceClient.StartServiceMarshaller(m_createInstallerEvent.EventName))
                    {
                        returnStatus = ReturnStatusType.Success;
                    }
                    else
                    {
                        m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.InstallManager);
                        returnStatus = ReturnStatusType.FinishFailError;
                    }

                    // Counters are reset to 0 only on the success path. The remaining percentage
                    // fields keep -1, meaning "not started".
                    m_userErrors.ClearErrors();

                    m_systemChecksPercentComplete = 0;
                    m_networkDiscoveryPercentComplete = 0;
                    m_installPercentComplete = 0;
                    m_finishPercentComplete = 0;
                    m_uninstallPercentComplete = 0;

                    InitializeThreadObjects(m_installerConfig.InstallationInfo.ThreadTimeoutSeconds);

                    if (m_installerConfig.IsNotNull())
                    {
                        if (m_installerConfig.ProductInfo.IsNotNull())
                        {
                            if (m_installerConfig.ProductInfo.InstanceID.IsNotNull())
                            {
                                // The recovery shortcut name is built as "HP_" + InstanceID +
                                // ".lnk". FinishInstall, Cleanup and IsForcedUninstall look for
                                // exactly this name in the Startup folder.
                                m_recoveryShortCutName = "HP_" + m_installerConfig.ProductInfo.InstanceID + ".lnk";
                                m_logger.LogInfo("Recovery Shortcut name = " + m_recoveryShortCutName, LogCat.InstallManager);
                            }
                        }
                    }

                    // m_isInitialized must be set before the next two assignments, because the
                    // property setters throw while it is false.
                    m_isInitialized = true;
                    IsMinimumInstall = false;
                    IsForcedMinimumInstall = false;
                    m_canCancel = true;
                }

                // The connection state is set on every first-time call, even a failed one.
                ConnectionState.SetState(ConnectionStatusType.INITIALIZE);
            }
            else
            {
                m_logger.LogInfo("GalraRo already Initialized", LogCat.InstallManager);
                returnStatus = ReturnStatusType.Success;
            }

            m_logger.LogInfo("Flag IsHWFirst = " + IsHWFirst, LogCat.InstallManager);
            m_logger.LogInfo("Flag IsReLaunch = " + IsReLaunch, LogCat.InstallManager);

            m_logger.LogInfo("))) Returning: " + returnStatus, LogCat.InstallManager);
            
            return returnStatus;
        }

        /// <summary>
        /// Set a error a output it to a UI.
        /// </summary>
        /// <param name="userError">Type of error.</param>
        public void SetUserError(UserError userError)
        {
            m_userErrors.SetError(userError);
        }

        /// <summary>
        /// Suppress PnP events if any involved devices remain not fully installed or configured.
        /// </summary>
        /// <returns> Suppression status </returns>
        public ReturnStatusType SuppressPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    ReturnStatusType result = m_connectionManager.SuppressPnP();
                    m_logger.LogInfo("Returning: " + result, LogCat.InstallManager);
                    return result;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                // 'hard' setting to Error.  Informing the client that the Manager is NOT INITIALIZED is an error,
                // because they don't know of the fault.  this will (should) result in Error getting to the UI
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Unsuppress PnP events prior to launching a new install after a PnP reboot.
        /// </summary>
        /// <returns> Unsuppression status </returns>
        public ReturnStatusType UnSuppressPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    ReturnStatusType result = m_connectionManager.UnsuppressPnP();
                    m_logger.LogInfo("Returning: " + result, LogCat.InstallManager);
                    return result;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Detect if a USB connected device is connected and powered on or not.
        /// </summary>
        /// <returns>Whether a supported device is connected via USB</returns>
        public bool IsSupportedDeviceConnectedOnUSB()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    return m_connectionManager.IsSupportedDeviceConnectedOnUSB();
                }
                else
                {
                    return false;
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Run System Checks.
        /// </summary>
        /// <param name="launchOnNewThread">indicate whether or not to launch this method on a new (its own) thread.</param>
        /// <returns> System checks status </returns>
        public ReturnStatusType RunSystemChecks(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                m_canCancel = true;
                m_systemChecksPercentComplete = 0;

                ReturnStatusType returnStatus;

                if (launchOnNewThread)
                {
                    StartThreadWatchDogTimer(StatusEventType.SystemChecksEvent, m_defaultThreadTimeoutSeconds);
                    m_systemChecksThread = ReadyToStart(m_systemChecksThread, this.ThreadedRunSystemChecks);
                    m_systemChecksThread.Start();
                    returnStatus = ReturnStatusType.Working;
                }
                else
                {
                    if (PopulateSystemChecks())
                    {
                        returnStatus = EvaluateSystemChecks();
                    }
                    else
                    {
                        returnStatus = ReturnStatusType.Success;
                    }

                    FireSystemChecksCompleteEvent("RunSystemChecks", new CompletionEventData(StatusEventType.SystemChecksEvent, returnStatus));
                }

                m_logger.LogInfo("Returning: " + returnStatus, LogCat.InstallManager);

                return returnStatus;
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// PrepareToInstall.
        /// </summary>
        /// <param name="launchOnNewThread">indicate whether or not to launch this method on a new (its own) thread.</param>
        /// <returns> PrepareToInstall status </returns>
        public ReturnStatusType PrepareToInstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            m_canCancel = true;

            if (m_isInitialized)
            {
                double availableSpaceOnDriveMB = m_diskSpace.GetFreeSpaceMB(m_installDrive);
                m_logger.LogInfo("Free Disk Space available (MB):  " + availableSpaceOnDriveMB, LogCat.InstallManager);

                ReturnStatusType returnStatus;

                if (launchOnNewThread)
                {
                    StartThreadWatchDogTimer(StatusEventType.PrepareToInstallEvent, m_installerConfig.InstallationInfo.PrepareToInstallThreadTimeoutSeconds);
                    m_prepareToInstallThread = ReadyToStart(m_prepareToInstallThread, this.ThreadedPrepareToInstall);
                    m_prepareToInstallThread.Start();
                    returnStatus = ReturnStatusType.Working;
                }
                else
                {
                    returnStatus = m_pduManager.PrepareToInstall();
                    FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstallEvent, returnStatus));

                    m_canCancel = true;

                    m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                    m_difxServiceClient.ShutDownServiceMarshaller();
                }

                m_logger.LogInfo("Returning: " + returnStatus, LogCat.InstallManager);
                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Start listening for USB and Network Plug and Play Events, as long as the appropriate devices are enabled and configured.
        /// </summary>
        /// <returns> PnP listen status </returns>
        public ReturnStatusType ListenForPnPEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    SubscribeToPnPEvents();

                    ReturnStatusType result = m_connectionManager.ListenForPnPEvents();
                    m_logger.LogInfo("))) Returning: " + result, LogCat.InstallManager);
                    return result;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Stop listening for USB and Network Plug and Play Events.
        /// </summary>
        /// <returns> PnP stop listening status </returns>
        public ReturnStatusType StopListeningForPnPEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    UnSubscribeToPnPEvents();

                    ReturnStatusType result = m_connectionManager.StopListeningForPnPEvents();
                    m_logger.LogInfo("))) Returning: " + result, LogCat.InstallManager);
                    return result;
                }
                else
                {
                    throw new ApplicationException("Connection Manager is null.  Object not created.");
                }
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Start Network Device Discovery.
        /// </summary>
        /// <param name="searchString">device model (type/name) to search for on the network.</param>
        /// <param name="inputString">A value used in different ways according to the value of DeviceDiscoveryType.
        /// This provides the "additional network discovery information" required by the MDNS task specifically.
        /// This is a filter/service string that will differ based on product line.</param>
        /// <param name="discoveryType">Discovery type to search on.</param>
        /// <returns> Status </returns>
        public ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                LastDeviceDiscoveryStopped = false;

                m_logger.LogInfo("  searchString = " + searchString, LogCat.InstallManager);
                m_logger.LogInfo("  inputString = " + inputString, LogCat.InstallManager);
                m_logger.LogInfo("  discoveryType = " + discoveryType, LogCat.InstallManager);

                SubscribeToNetworkDeviceDiscoveryCompleteEvents();
                return m_connectionManager.StartDeviceDiscovery(searchString, inputString, discoveryType);
            }
            else
            {
                // Though the message is to the Logger, it must pass out to the UI, so that the user (client) knows what's up.
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Stop Network Device Discovery.
        /// </summary>
        /// <returns> Status </returns>
        public ReturnStatusType StopNetworkDeviceDiscovery()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                LastDeviceDiscoveryStopped = true;
                return m_connectionManager.StopDeviceDiscovery();
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Retrieve a list of needed network device data to display to the user, after this manager has
        /// searched and found/resolved devices it thinks will be candidates for installation.
        /// </summary>
        /// <returns> Status </returns>
        public List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                DiscoveredDevices = m_connectionManager.GetDiscoveredDevices();

                // Subsequent calls to  GetDiscoveredNetworkDevices may modify the list that started out as help
                if (m_initialDiscoveredDevices == null)
                {
                    // The snapshot is taken only on the first call, and later calls never refresh
                    // it. GetNewerNetworkDevices diffs against it.
                    m_initialDiscoveredDevices = new List<Installer_NetworkPrinter>(DiscoveredDevices);
                    m_logger.LogInfo("Setting m_discoveredDevices: " + m_initialDiscoveredDevices.Count, LogCat.Scan);
                }

                m_logger.LogInfo("))) DiscoveredDevices.Count = " + DiscoveredDevices.Count, LogCat.Scan);

                return DiscoveredDevices;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Get all the IPv6 addresses of a device/printer.
        /// </summary>
        /// <param name="networkDevice">network device for which to get their IPV4/IPV6 addresses</param>
        /// <returns>Status of the operation</returns>
        public ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice)
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                return m_connectionManager.GetIPv6Addresses(networkDevice);
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Return newly-discovered devices on the network, since the last call to GetDiscoveredNetworkDevices().
        /// </summary>
        /// <returns>A list of discovered devices that hadn't been seen in the previous call to GetDiscoveredNetworkDevices()</returns>
        public List<Installer_NetworkPrinter> GetNewerNetworkDevices()
        {
            // Until GetDiscoveredNetworkDevices has been called, an empty list is returned rather
            // than every device.
            if (m_initialDiscoveredDevices == null)
            {
                m_logger.LogWarning("m_discoveredDevices not initialzied by GetDiscoveredNetworkDevices(). Call this first", LogCat.InstallManager);

                return new List<Installer_NetworkPrinter>();
            }
            else
            {
                m_logger.LogInfo("checking for newer m_discoveredDevices: " + m_initialDiscoveredDevices.Count, LogCat.Scan);

                List<Installer_NetworkPrinter> results = new List<Installer_NetworkPrinter>();
                List<Installer_NetworkPrinter> latestList = m_connectionManager.GetDiscoveredDevices();

                foreach (var printer in latestList)
                {
                    // Devices are matched by HardwareAddress only. A device seen in the first
                    // snapshot is never reported as new, even if other details change.
                    bool found = m_initialDiscoveredDevices.Any(dd => printer.HardwareAddress == dd.HardwareAddress);

                    if (!found)
                    {
                        m_logger.LogInfo("found new device: " + printer.HardwareAddress, LogCat.Scan);
                        results.Add(printer);
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// stop wps search.
        /// </summary>
        public void StopWPSSearch()
        {
            m_logger.LogInfo("Stopping WPSSearch ", LogCat.InstallManager);
            ConnectionState.ReplaceState(ConnectionStatusType.TRY_WIRELESS, ConnectionStatusType.WPS_CANCEL);

            if (m_timer != null)
            {
                m_timer.Stop();
            }
        }

        /// <summary>
        /// Start Wifi setup.
        /// </summary>
        /// <param name="timeoutPeriod">amount of time, in milliseconds, the WPS scan (search) should run fpr.</param>
        /// <param name="timerInterval">Interval between timer ticks, in milliseconds.  The interval period measures
        /// how often code that updates the GUI, etc, will be called and/or reevaluated.</param>
        /// <param name="timeoutBuffer">buffer time in advance of the timeout, in millisecands, at which time
        /// we should display the "wireless scan not found" message for the user.</param>
        public void StartWPSSearch(int timeoutPeriod, int timerInterval, int timeoutBuffer)
        {
            m_logger.LogInfo("Starting WPSSearch ", LogCat.InstallManager);

            m_wpsTimeoutPeriod = timeoutPeriod;
            m_wpsTimerInterval = timerInterval;
            m_wpsTimeoutBuffer = timeoutBuffer;

            // A restart closes the previous timer first, so two timers never tick against the same
            // counter.
            if (m_timer != null)
            {
                m_timer.Close();
            }

            // The count starts at 1, so the first tick reports one full interval elapsed.
            m_wpsTimerCount = 1;

            m_timer = new System.Timers.Timer(m_wpsTimerInterval);
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
            m_timer.Start();

            ConnectionState.ReplaceState(ConnectionStatusType.WPS_CANCEL, ConnectionStatusType.TRY_WIRELESS);
            StartNetworkDeviceDiscovery(NetworkModelFilter, string.Empty, DeviceDiscoveryType.WPSSetup);
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_logger.LogInfo("m_timeoutBuffer" + (m_wpsTimeoutPeriod - m_wpsTimeoutBuffer), LogCat.InstallManager);

            // Elapsed time is ticks times interval. Example: interval 1000, period 60000, buffer
            // 10000: from the 50th tick the state switches to WPS_CANCEL, and the 60th tick stops
            // the timer.
            int currentTimeout = m_wpsTimerCount * m_wpsTimerInterval;

            if (currentTimeout >= (m_wpsTimeoutPeriod - m_wpsTimeoutBuffer))
            {
                m_logger.LogInfo("in Buffer " + (m_wpsTimeoutPeriod - m_wpsTimeoutBuffer), LogCat.InstallManager);

                // scan for wireless networks only - no printers
                ConnectionState.ReplaceState(ConnectionStatusType.TRY_WIRELESS, ConnectionStatusType.WPS_CANCEL);
            }

            m_logger.LogInfo("currentTimeout " + currentTimeout, LogCat.InstallManager);

            FireStatusEvent(null, new StatusEventData(StatusEventType.WPSProgress, string.Empty, ReturnStatusType.Working, false, string.Empty, string.Empty, 1, currentTimeout, m_wpsTimeoutPeriod));

            m_wpsTimerCount++;

            if (currentTimeout >= m_wpsTimeoutPeriod)
            {
                m_logger.LogInfo("Timeout Exceeded TimeoutPeriod, Stoping Timer " + currentTimeout, LogCat.InstallManager);
                StopWPSSearch();
            }
        }

        /// <summary>
        /// Validate the given IPv4 address acoording to operating system and whether device exist or not
        /// </summary>
        /// <param name="ipAddress">IPv4 address to validate</param>
        /// <returns>true if operating system and device validate successfully otherwise false</returns>
        public bool IsValidIPAddress(string ipAddress)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPAddress(ipAddress);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Validate the IPv6 address according to operating system 
        /// </summary>
        /// <param name="ipv6Address">IPv6 address to validate</param>
        /// <returns>true if operating system validate successfully otherwise false</returns>
        public bool IsValidIPv6Address(string ipv6Address)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPv6Address(ipv6Address);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Validate the host name
        /// </summary>
        /// <param name="hostname">Host name to validate</param>
        /// <returns>true if operating system, device exist and hostname validate successfully otherwise false</returns>
        public bool IsValidIPHostname(string hostname)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPHostname(hostname);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Validate the MAC Address
        /// </summary>
        /// <param name="macAddress">MAC address to validate</param>
        /// <returns>true if MAC address, device exist with same MAC address is FW supported,
        /// otherwise false</returns>
        public bool IsValidMACAddress(string macAddress)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidMACAddress(macAddress);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Build a printing path after the users has made a chice of device
        /// and network connection type to install.
        /// </summary>
        /// <param name="networkDevice">network device.</param>
        /// <returns>Status of the operation</returns>
        public ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter networkDevice)
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                ReturnStatusType returnStatus = m_connectionManager.BuildIPPrintPath(networkDevice);

                if (returnStatus.Equals(ReturnStatusType.Success))
                {
                    m_pduManager.PrinterPort = m_connectionManager.CurrentNetworkPrinterPort;
                    m_pduManager.NetworkPrinter = networkDevice;
                }
                else
                {
                    returnStatus = ReturnStatusType.FinishFailError;
                }
                m_logger.LogInfo("Returning: " + returnStatus, LogCat.InstallManager);

                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Install.
        /// </summary>
        /// <param name="launchOnNewThread">indicate whether or not to launch this method on a new (its own) thread.</param>
        /// <param name="networkPrinter">Device and conenction to install to.</param>
        /// <returns> Install status </returns>
        public ReturnStatusType Install(bool launchOnNewThread, Installer_NetworkPrinter networkPrinter)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            m_canCancel = true;

            if (m_isInitialized)
            {
                // Set up defaults
                ReturnStatusType returnStatus = ReturnStatusType.Success;
                m_installPercentComplete = 0;

                // Send installing early to trigger progess bar on UI because update doesn't always call
                // user Install percentage callback
                StatusEventData statusData = new StatusEventData(StatusEventType.InstallEvent, string.Empty, ReturnStatusType.Working, false, string.Empty, string.Empty, 0, 0, 0);
                FireStatusEvent("Install", statusData);
                
                m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                m_difxServiceClient.ShutDownServiceMarshaller();
                
                // Any connection that isn't "OK" needs to have the GalraRo set the connection type to the
                // PDU Manager.
                if (!ConnectionSelection.Equals(DeviceConnectionType.NotSet))
                {
                    m_pduManager.ConnectionSelection = ConnectionSelection;
                }

                // Reconnect for the PDU is taken from whether an install-data file exists, not
                // from IsReConnect.
                m_pduManager.IsReConnect = IsReLaunch;
                
                m_networkDeviceToInstall = networkPrinter;

                if (m_networkDeviceToInstall.IsNotNull())
                {
                    m_logger.LogInfo("Installing to Network Device: " + networkPrinter.ModelName + " IPv4Address: " + networkPrinter.IPv4Address + " HostName: " + networkPrinter.HostName + " HardwareAddress: " + networkPrinter.HardwareAddress + " DomainName: " + networkPrinter.DomainName, LogCat.AppInstall);
                }

                // A manually set port replaces the PDU port, but only until the print-path step
                // runs; that step overwrites it.
                if (m_manuallySetPrinterPort != null)
                {
                    m_pduManager.PrinterPort = m_manuallySetPrinterPort;
                }

                if (launchOnNewThread)
                {
                    StartThreadWatchDogTimer(StatusEventType.InstallEvent, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                    m_installThread = ReadyToStart(m_installThread, this.ThreadedInstall);
                    m_installThread.Start();
                    returnStatus = ReturnStatusType.Working;
                }
                else
                {
                    // This tells ConnectManager to "give up" control of ports at this point.  We don't care
                    // the port may have been modified or anything by the PDUManager - it's existing when
                    // discovered gets passed to us.
                    m_connectionManager.ReleaseExclusiveLock();

                    if (m_networkDeviceToInstall.IsNotNull())
                    {
                        returnStatus = BuildNetworkPrintPath(m_networkDeviceToInstall);

                        Installer_NetworkPrinter returnedPrinter = m_connectionManager.RetrieveDomainNameFromDiscoveredDevice(m_networkDeviceToInstall);

                        m_networkDeviceToInstall.DomainName = returnedPrinter.DomainName;
                    }

                    // If all went well with the print path creation, or this is USB...
                    if (returnStatus.Equals(ReturnStatusType.Success))
                    {
                        Installer_NetworkPrinterPort printerPort = new Installer_NetworkPrinterPort();

                        if (m_connectionManager.CurrentNetworkPrinterPort != null)
                        {
                            m_logger.LogInfo("Setting Up CurrentNetworkPrinterPort", LogCat.InstallManager);
                            printerPort = m_connectionManager.CurrentNetworkPrinterPort;
                        }
                        else
                        {
                            m_logger.LogInfo("Setting Up CurrentPrinterUSBPortName", LogCat.InstallManager);
                            printerPort.PortName = m_connectionManager.CurrentPrinterUSBPortName;
                        }

                        m_pduManager.PrinterPort = printerPort;

                        returnStatus = m_pduManager.Install();
                        
                        // Write installData file here
                        m_installData.Store("NETWORKprintDriverModelName", "NETWORKprintPortName", "NETWORKprinterFriendlyName");
                    }

                    FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.InstallEvent, returnStatus));

                    m_canCancel = true;
                }

                return returnStatus;
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Finish.
        /// </summary>
        /// <param name="launchOnNewThread">indicate whether or not to launch this method on a new (its own) thread.</param>
        /// <returns> Finish status </returns>
        public ReturnStatusType FinishInstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                // store install data first
                if (m_connectionManager != null)
                {
                    // Install data is recorded before the shortcut removal and the shutdown, so it
                    // exists even if the shutdown fails.
                    m_installData.CreateData(m_connectionManager.CurrentConnection, m_networkDeviceToInstall, m_connectionManager.CurrentPrinterUSBPortName, m_pduManager.PrinterFriendlyName);
                }

                Shortcut shortCut = new Shortcut(m_logger);

                if (m_recoveryShortCutName.IsNotNull())
                {
                    shortCut.DeleteShortcut(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup), m_recoveryShortCutName, 0);
                }

                ReturnStatusType returnStatus;

                if (launchOnNewThread)
                {
                    StartThreadWatchDogTimer(StatusEventType.FinishInstallEvent, m_defaultThreadTimeoutSeconds);
                    m_finishInstallThread = ReadyToStart(m_finishInstallThread, this.ThreadedFinishInstall);
                    m_finishInstallThread.Start();
                    returnStatus = ReturnStatusType.Working;
                }
                else
                {
                    if (m_connectionManager != null)
                    {
                        returnStatus = m_connectionManager.Shutdown();
                    }
                    else
                    {
                        returnStatus = ReturnStatusType.Success;
                    }

                    // The completion event always reports Success, even when Shutdown failed; only
                    // the return value carries the Shutdown result.
                    FireFinishInstallCompleteEvent("FinishInstall", new CompletionEventData(StatusEventType.FinishInstallEvent, ReturnStatusType.Success));

                    double availableSpaceOnDriveMB = m_diskSpace.GetFreeSpaceMB(m_installDrive);
                    m_logger.LogInfo("Free Disk Space available (MB):  " + availableSpaceOnDriveMB, LogCat.InstallManager);

                    m_canCancel = true;
                }

                return returnStatus;
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// PostInstall.
        /// </summary>
        /// <param name="launchOnNewThread">indicate whether or not to launch this method on a new (its own) thread.</param>
        /// <returns> PostInstall status </returns>
        public ReturnStatusType PostInstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            m_canCancel = false;

            if (m_isInitialized)
            {
                if (m_connectionManager.IsNotNull())
                {
                    m_pduManager.USBPortName = m_connectionManager.CurrentPrinterUSBPortName;
                    m_pduManager.CurrentConnection = m_connectionManager.CurrentConnection;
                }

                ReturnStatusType returnStatus;

                if (launchOnNewThread)
                {
                    m_postInstallThread = ReadyToStart(m_postInstallThread, this.ThreadedPostInstall);
                    m_postInstallThread.Start();
                    returnStatus = ReturnStatusType.Working;
                }
                else
                {
                    m_pduManager.PostInstallFeaturesSelected = PostInstallFeaturesSelected;
                    returnStatus = m_pduManager.PostInstall();
                    FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstallEvent, ReturnStatusType.Success));
                    m_canCancel = true;
                }

                m_logger.LogInfo("Returning: " + returnStatus, LogCat.InstallManager);
                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized in PostInstall().  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Cleanup.
        /// </summary>
        /// <param name="launchOnNewThread">indicate whether or not to launch this method on a new (its own) thread.</param>
        /// <returns> Cleanup status </returns>
        public ReturnStatusType Cleanup(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            m_canCancel = false;

            if (m_isInitialized)
            {
                // Remove recovery shortcut if exists
                Shortcut shortCut = new Shortcut(m_logger);

                if (m_recoveryShortCutName.IsNotNull())
                {
                    shortCut.DeleteShortcut(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup), m_recoveryShortCutName, 0);
                }

                m_cleanupPercentComplete = 0;

                m_logger.LogInfo("Starting up Service Marshaller.", LogCat.InstallManager);

                ReturnStatusType returnStatus;

                if (m_difxServiceClient.StartServiceMarshaller(m_createInstallerEvent.EventName))
                {
                    if (launchOnNewThread)
                    {
                        StartThreadWatchDogTimer(StatusEventType.CleanupEvent, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                        m_cleanupThread = ReadyToStart(m_cleanupThread, this.ThreadedCleanup);
                        m_cleanupThread.Start();
                        returnStatus = ReturnStatusType.Working;
                    }
                    else
                    {
                        // This tells ConnectManager to "give up" control of ports at this point.  We don't care
                        // the port may have been modified or anything by the PDUManager - it's existing when
                        // discovered gets passed to us.
                        m_connectionManager.ReleaseExclusiveLock();

                        returnStatus = m_pduManager.Cleanup();
                        FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.CleanupEvent, returnStatus));
                        m_canCancel = true;

                        m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                        m_difxServiceClient.ShutDownServiceMarshaller();
                    }
                }
                else
                {
                    m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.InstallManager);
                    
                    returnStatus = ReturnStatusType.FinishFailError;
                    FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.CleanupEvent, returnStatus));
                }

                m_logger.LogInfo("Returning: " + returnStatus, LogCat.InstallManager);
                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Uninstall USB SOW Printer Queue only.
        /// </summary>
        /// <returns> Cleanup status </returns>
        public ReturnStatusType UninstallUSBSOWPrintQueue()
        {
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallEvent, string.Empty, ReturnStatusType.Working, false, string.Empty, string.Empty, 1, 30, 100));

            string usbPortName = m_connectionManager.CurrentPrinterUSBPortName;

            ReturnStatusType retVal = m_pduManager.UninstallUSBSOWPrinter(usbPortName);
            m_logger.LogInfo("))) UninstallUSBSOWPrinter: " + retVal, LogCat.InstallManager);

            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallEvent, string.Empty, ReturnStatusType.Working, false, string.Empty, string.Empty, 1, 60, 100));

            ReturnStatusType ioStackRetVal = m_connectionManager.RemoveUSBSOWIOStack();

            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallEvent, string.Empty, ReturnStatusType.Working, false, string.Empty, string.Empty, 1, 90, 100));
            m_logger.LogInfo("))) RemoveUSBSOWIOStack: " + ioStackRetVal, LogCat.InstallManager);

            // The queue's status comes first; once it is removed, the IO stack's status is returned.
            return retVal.Equals(ReturnStatusType.Success) ? ioStackRetVal : retVal;
        }

        /// <summary>
        /// Uninstall.
        /// </summary>
        /// <param name="launchOnNewThread">indicate whether or not to launch this method on a new (its own) thread.</param>
        /// <returns> Uninstall status </returns>
        public ReturnStatusType Uninstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            m_canCancel = false;

            if (m_isInitialized)
            {
                // Reset uninstall progress
                m_uninstallPercentComplete = 0;

                // Remove install data
                m_installData.Delete();
                
                ReturnStatusType returnStatus;
                ReturnStatusType cmReturnStatus;
                ReturnStatusType pduReturnStatus;

                if (m_difxServiceClient.StartServiceMarshaller(m_createInstallerEvent.EventName))
                {
                    if (launchOnNewThread)
                    {
                        StartThreadWatchDogTimer(StatusEventType.UninstallEvent, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                        m_uninstallThread = ReadyToStart(m_uninstallThread, this.ThreadedUninstall);
                        m_uninstallThread.Start();
                        returnStatus = ReturnStatusType.Working;
                    }
                    else
                    {
                        pduReturnStatus = m_pduManager.Uninstall();
                        cmReturnStatus = m_connectionManager.Uninstall();
                        returnStatus = pduReturnStatus;

                        // Try a 'third way' here to determine a return status for the uninstall...
                        // pdu status controls first
                        if (cmReturnStatus == ReturnStatusType.FinishFailError)
                        {
                            m_logger.LogWarning("ConnectEngine Uninstall returned Error, setting rst to FinishFailError", LogCat.InstallManager);
                            returnStatus = ReturnStatusType.FinishFailError;
                        }
                        else if ((pduReturnStatus == ReturnStatusType.Success) && (cmReturnStatus == ReturnStatusType.FinishFailWarning))
                        {
                            m_logger.LogWarning("ConnectEngine Uninstall returned Warning, setting rst to FinishFailWarning", LogCat.InstallManager);
                            returnStatus = ReturnStatusType.FinishFailWarning;
                        }

                        FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.UninstallEvent, returnStatus));
                        m_canCancel = true;

                        m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                        m_difxServiceClient.ShutDownServiceMarshaller();
                    }
                }
                else
                {
                    m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.InstallManager);
                    
                    returnStatus = ReturnStatusType.FinishFailError;
                    FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.UninstallEvent, returnStatus));
                }

                m_logger.LogInfo("Returning: " + returnStatus, LogCat.InstallManager);

                return returnStatus;
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Remove all USB endpoints with a known vid for our devices.
        /// </summary>
        /// <returns> USB node removal status.  </returns>
        public ReturnStatusType RemoveAllUSBEndPoints()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            ReturnStatusType result = m_connectionManager.RemoveAllUSBEndPoints();
            m_logger.LogInfo("))) Returning: " + result, LogCat.InstallManager);
            return result;
        }

        /// <summary>
        /// Get the error header title of the current error.
        /// </summary>
        /// <returns> Error header title </returns>
        public string GetUserErrorTitle()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            return m_userErrors.GetErrorTitle();
        }

        /// <summary>
        /// Get any user errors incurred.
        /// </summary>
        /// <returns> List of details about any user errors </returns>
        public List<string> GetUserErrors()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            return m_userErrors.GetErrorStrings();
        }

        /// <summary>
        /// Clear any user errors incurred.
        /// </summary>
        public void ClearUserErrors()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_userErrors.ClearErrors();
        }

        /// <summary>
        /// Reboot now.
        /// </summary>
        /// <param name="delaySeconds">delay in seconds</param>
        /// <returns> Reboot status </returns>
        public ReturnStatusType RebootNow(uint delaySeconds)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                try
                {
                    // The reboot delay goes to shutdown.exe with fixed reason flags. Process.Start
                    // returns without waiting, so Success means only that the command was
                    // launched.
                    StringBuilder timeoutSeconds = new StringBuilder("/r /d p:4:2 /t ");
                    timeoutSeconds.Append(delaySeconds.ToString());

                    Process.Start("ShutDown", timeoutSeconds.ToString());

                    return ReturnStatusType.Success;
                }
                catch (Exception exception)
                {
                    m_logger.LogError("Exception Caught: " + exception.Message, LogCat.InstallManager);
                    return ReturnStatusType.FinishFailError;
                }
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Cause the install process to cancel.  This method will kill threads that are running, however, install
        /// operations themselves will not cease.  The client must watch the callbacks and invoke this method
        /// when appropriate.
        /// </summary>
        /// <returns> Cancel status </returns>
        public ReturnStatusType Cancel()
        {
            m_logger.LogError("))) Cancel Initiated...", LogCat.InstallManager);

            // This flag is set even when the method later throws because the manager is not
            // initialized. In that case the next completion event still reports Canceled.
            m_isCancelInProgress = true;
            ReturnStatusType returnStatus = ReturnStatusType.Success;

            if (m_isInitialized)
            {
                try
                {
                    // issue call to marshaller whether we're cancelling or not...
                    m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                    m_difxServiceClient.ShutDownServiceMarshaller();
                    m_logger.LogInfo("Done shutting down the service marshaller.", LogCat.InstallManager);

                    // In uninstall or relaunch mode the connection manager is left running; only
                    // the threads and timers below are stopped.
                    if (IsUninstall || IsReLaunch)
                    {
                        m_logger.LogInfo("Do not call Connection Manager Cancel in the IsUninstall or IsReConnect case.", LogCat.InstallManager);
                    }
                    else
                    {
                        if (m_connectionManager != null)
                        {
                            m_logger.LogInfo("Issuing Cancel to Connection Manager.", LogCat.InstallManager);
                            m_connectionManager.Cancel();
                        }

                        m_logger.LogInfo("Done with Connection Manager Cancel.", LogCat.InstallManager);
                    }

                    m_logger.LogInfo("Starting check for active threads to stop.", LogCat.InstallManager);

                    // The timers are stopped before any thread is aborted, so neither the watchdog
                    // nor a status tick fires AbortThread or a status event while the abort is in
                    // progress.
                    StopStatusEventUpdateTimer();
                    StopThreadWatchDogTimer();
                    
                    if (m_systemChecksThread.IsAlive)
                    {
                        AbortThread(StatusEventType.SystemChecksEvent);
                    }

                    if (m_prepareToInstallThread.IsAlive)
                    {
                        AbortThread(StatusEventType.PrepareToInstallEvent);
                    }

                    if (m_installThread.IsAlive)
                    {
                        AbortThread(StatusEventType.InstallEvent);
                    }

                    if (m_finishInstallThread.IsAlive)
                    {
                        AbortThread(StatusEventType.FinishInstallEvent);
                    }

                    if (m_postInstallThread.IsAlive)
                    {
                        AbortThread(StatusEventType.PostInstallEvent);
                    }

                    // The cleanup and uninstall threads are never aborted. If either is running,
                    // Cancel returns FinishFailError; by then the earlier-phase threads above may
                    // already have been aborted.
                    if (m_cleanupThread.IsAlive)
                    {
                        m_logger.LogInfo("Can not Cancel while cleanup thread is active.", LogCat.InstallManager);
                        return ReturnStatusType.FinishFailError;
                    }

                    if (m_uninstallThread.IsAlive)
                    {
                        m_logger.LogInfo("Can not Cancel while uninstall thread is active.", LogCat.InstallManager);
                        return ReturnStatusType.FinishFailError;
                    }

                    m_logger.LogInfo("Done checking for active threads.", LogCat.InstallManager);
                }
                catch (ThreadStartException exception)
                {
                    m_logger.LogInfo(exception.Message, LogCat.InstallManager);
                }

                m_logger.LogInfo("))) Returning: " + returnStatus, LogCat.InstallManager);
                return returnStatus;
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Relock relock a port once we have been blocked and it was successfully unlocked.
        /// For example, if a user tries to block the port for 45 printer driver uninstall,
        /// then it will be unlocked.  Once the PDU work is done, however, and we don't need
        /// to access the port again, we may want to relock the port so that, in the case of
        /// 45, the printer driver install thinks its blocked - will stop us from doing damage.
        /// </summary>
        /// <returns>Status</returns>
        public ReturnStatusType ReLockPort()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.ReLockPort();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Turn on network device wireless radio.
        /// </summary>
        /// <returns>Win32 return status.</returns>
        public ReturnStatusType TurnOnRadio()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.TurnOnRadio();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Get a list of wireless networks that are in range after network discovery has completed.
        /// </summary>
        /// <returns>List of WiFiNetworkArchitecture type containing wifi configuration info.</returns>
        public List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                return m_connectionManager.GetDiscoveredWifiNetworks();
            }
            else
            {
                m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);

                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Get a list of wireless networks that are in the selected network architecture.
        /// </summary>
        /// <param name="ssid">List of WiFiNetworkArchitecture type containing wifi configuration info.</param>
        /// <returns>Returns a list of discovered wireless network of given ssid type.</returns>
        public List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetWifiNetworksWithSSID(ssid);
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// returns a detailed list of attributes of the device/printer
        /// </summary>
        /// <returns>Network device whose attributes are retrieved</returns>
        public Installer_NetworkPrinter GetDeviceNetworkAttributes()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetDeviceNetworkAttributes();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        ///  Called after user has made the final selection
        /// </summary>
        /// <param name="accessPointCredentials">wireless credentials necessary to associate with a network.</param>
        /// <returns>Return status</returns>
        public ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.AssociateWithANetwork(accessPointCredentials);
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Returns the list VSA codes the device has corresponding access points to.
        /// </summary>
        /// <returns>list of VSA Codes</returns>
        public List<WirelessVSACode> GetVSACodes()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetVSACodes();
            }
            else
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Sets the type WiFiNetwork being accessed inhtis product/conenction manager logic
        /// </summary>
        public void SetCurrentWiFiNetwork()
        {
            if (!m_isInitialized)
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }

            CurrentWiFiNetwork = m_connectionManager.GetCurrentWiFiNetwork();
        }

        /// <summary>
        /// Return the LaunchActionItem for Help from the installer config based off of item name string passed in.
        /// </summary>
        /// <param name="name">The name of the action item</param>
        /// <returns>The LaunchActionItem</returns>
        public LaunchActionItem GetHelpItem(string name)
        {
            if (m_installerConfig.InstallationInfo.IsNotNull())
            {
                if (m_installerConfig.InstallationInfo.HelpLaunchItems.IsNotNull())
                {
                    if (m_installerConfig.InstallationInfo.HelpLaunchItems.Count > 0)
                    {
                        foreach (var action in m_installerConfig.InstallationInfo.HelpLaunchItems)
                        {
                            // Names are matched case-insensitively. The first match wins, and no
                            // match returns null.
                            if (String.Compare(name, action.Name, StringComparison.InvariantCultureIgnoreCase).Equals(0))
                            {
                                return action;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Galraro StatusEvent.
        /// </summary>
        public event EventHandler StatusEvent;

        /// <summary>
        /// Event triggered when system checks (SystemChecks function) completes.
        /// </summary>
        public event EventHandler SystemChecksComplete;

        /// <summary>
        /// Event triggered when prepare to install (SystemChecks function) completes.
        /// </summary>
        public event EventHandler PrepareToInstallComplete;

        /// <summary>
        /// Event triggered when PnP events start.
        /// </summary>
        public event EventHandler PnPConnectStart;

        /// <summary>
        /// Event triggered when PnPConnectComplete event is received.
        /// </summary>
        public event EventHandler PnPConnectComplete;

        /// <summary>
        /// Event triggered when PnPDisconnect event is received.
        /// </summary>
        public event EventHandler PnPDisconnect;

        /// <summary>
        /// Event triggered when network device discovery (StartNetworkDiscovery function) completes.
        /// </summary>
        public event EventHandler NetworkDeviceDiscoveryComplete;

        /// <summary>
        /// Event triggered when install (Install function) completes.
        /// </summary>
        public event EventHandler InstallComplete;

        /// <summary>
        /// Event triggered when finish install (Install function) completes.
        /// </summary>
        public event EventHandler FinishInstallComplete;

        /// <summary>
        /// Event triggered when install (PostInstall function) completes.
        /// </summary>
        public event EventHandler PostInstallComplete;

        /// <summary>
        /// Event triggered when cleanup (Cleanup function) completes.
        /// </summary>
        public event EventHandler CleanupComplete;

        /// <summary>
        /// Event triggered when uninstall (Uninstall) function completes.
        /// </summary>
        public event EventHandler UninstallComplete;

        /// <summary>
        /// Subscribe to PDU Manager Events.
        /// </summary>
        private void SubscribeToPDUMgrEvents()
        {
            m_pduManager.StatusEvent += this.OnStatusEvent;
        }

        /// <summary>
        /// Unsubscribe to PDU Manager Events.
        /// </summary>
        private void UnSubscribeToPDUMgrEvents()
        {
            m_pduManager.StatusEvent -= this.OnStatusEvent;
        }

        /// <summary>
        /// Subscribe to PnP Events
        /// </summary>
        private void SubscribeToPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.PnPConnectStart += this.OnPnPConnectStartEvent;
            m_connectionManager.StatusEvent += this.OnStatusEvent;
            m_connectionManager.PnPConnectComplete += this.OnPnPConnectCompleteEvent;
            m_connectionManager.PnPDisconnect += this.OnPnPDisconnectEvent;
        }

        /// <summary>
        /// Unsubscribe to PnP Events
        /// </summary>
        private void UnSubscribeToPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.PnPConnectStart -= this.OnPnPConnectStartEvent;
            m_connectionManager.StatusEvent -= this.OnStatusEvent;
            m_connectionManager.PnPConnectComplete -= this.OnPnPConnectCompleteEvent;
            m_connectionManager.PnPDisconnect -= this.OnPnPDisconnectEvent;
        }

        /// <summary>
        /// Subscribe to network discovery Events
        /// </summary>
        private void SubscribeToNetworkDeviceDiscoveryCompleteEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.StatusEvent += this.OnStatusEvent;
            m_connectionManager.NetworkDeviceDiscoveryComplete += this.OnNetworkDeviceDiscoveryCompleteEvent;
        }

        /// <summary>
        /// Unsubscribe to network discovery complete events.
        /// </summary>
        private void UnSubscribeToNetworkDeviceDiscoveryCompleteEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.StatusEvent -= this.OnStatusEvent;
            m_connectionManager.NetworkDeviceDiscoveryComplete -= this.OnNetworkDeviceDiscoveryCompleteEvent;
        }

        private void OnStatusEvent(object sender, EventArgs eArgs)
        {
            StatusEventData statusData = (StatusEventData)eArgs;
            FireStatusEvent(sender.ToString(), statusData);
        }

        private void OnPnPConnectStartEvent(object sender, EventArgs eArgs)
        {
            CompletionEventData completionData = (CompletionEventData)eArgs;
            FirePnPConnectStartEvent(sender.ToString(), completionData);
        }

        private void OnPnPConnectCompleteEvent(object sender, EventArgs eArgs)
        {
            // Write installData file
            m_installData.Store("USBprintDriverModelName", "USBprintPortName", "USBprinterFriendlyName");

            CompletionEventData completionData = (CompletionEventData)eArgs;
            FirePnPConnectCompleteEvent(sender.ToString(), completionData);
        }

        private void OnPnPDisconnectEvent(object sender, EventArgs eArgs)
        {
            CompletionEventData completionData = (CompletionEventData)eArgs;
            FirePnPDisconnectEvent(sender.ToString(), completionData);
        }

        private void OnNetworkDeviceDiscoveryCompleteEvent(object sender, EventArgs eArgs)
        {
            CompletionEventData completionData = (CompletionEventData)eArgs;
            FireNetworkDeviceDiscoveryCompleteEvent(sender.ToString(), completionData);

            // Discovery handlers are removed after the first completion.
            // StartNetworkDeviceDiscovery re-adds them on each start; a second start before
            // completion adds a second copy.
            UnSubscribeToNetworkDeviceDiscoveryCompleteEvents();
        }

        private void FireStatusEvent(string sender, StatusEventData statusData)
        {
            if (StatusEvent.IsNotNull())
            {
                if (statusData.IsNotNull())
                {
                    m_logger.LogInfo("Firing Status event.  Sender = " + sender + ", Text = " + statusData.Text + ", Status = " + statusData.CurrentStatus, LogCat.InstallManager);

                    // The sender is always passed on as null; the sender string is used only for
                    // logging.
                    StatusEvent(null, statusData);
                }
            } 
        }

        private void FireSystemChecksCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isSystemChecksComplete = true;

            if (SystemChecksComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    // The status passed to subscribers may be replaced with Canceled if Cancel was
                    // called before this event fired.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing System Checks Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    SystemChecksComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to SystemsChecksComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePrepareToInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isPrepareToInstallComplete = true;
            m_prepareToInstallPercentComplete = 100;

            if (PrepareToInstallComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Prepare To Install Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PrepareToInstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PrepareToInstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }

            m_logger.LogInfo("Done.", LogCat.InstallManager);
        }

        private void FirePnPConnectStartEvent(string sender, CompletionEventData completionData)
        {
            m_isPnPStarted = true;

            if (PnPConnectStart.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    m_logger.LogInfo("))) Firing PnPConnectStart event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PnPConnectStart(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPConnectComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePnPConnectCompleteEvent(string sender, CompletionEventData completionData)
        {
            m_isPnPComplete = true;
            m_pnpPercentComplete = 100;

            if (PnPConnectComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing PnPConnectComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PnPConnectComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPConnectComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePnPDisconnectEvent(string sender, CompletionEventData completionData)
        {
            // A disconnect sets the started flag, not a separate disconnect flag.
            m_isPnPStarted = true;

            if (PnPDisconnect.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);
                    m_logger.LogInfo("))) Firing PnPDisconnect event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PnPDisconnect(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPDisconnect event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FireNetworkDeviceDiscoveryCompleteEvent(string sender, CompletionEventData completionData)
        {
            if (NetworkDeviceDiscoveryComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);
                    
                    m_logger.LogInfo("))) Firing Network Discovery Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    NetworkDeviceDiscoveryComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to NetworkDiscoveryComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FireInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isInstallComplete = true;
            m_installPercentComplete = 100;

            if (InstallComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Install Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    InstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to InstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FireFinishInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isFinishInstallComplete = true;

            if (FinishInstallComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Finish Install Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    FinishInstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("))) Nobody's subscribed to FinishInstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePostInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isPostInstallComplete = true;

            if (PostInstallComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Post Install Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PostInstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PostInstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FireCleanupCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isCleanupComplete = true;

            if (CleanupComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    // Cleanup and uninstall completions do not go through CheckForCancel, so they
                    // never report Canceled.
                    m_logger.LogInfo("))) Firing Cleanup Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    CleanupComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to CleanupComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }

            m_logger.LogInfo("))) Done.", LogCat.InstallManager);
        }

        private void FireUninstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isUninstallComplete = true;
            m_uninstallPercentComplete = 100;

            if (UninstallComplete.IsNotNull())
            {
                if (completionData.IsNotNull())
                {
                    m_logger.LogInfo("))) Firing Uninstall Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    UninstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to UninstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }

            m_logger.LogInfo("Done.", LogCat.InstallManager);
        }

        /// <summary>
        /// Check the FireStatus data for the "target event" and if the Cancel function has been called.
        /// </summary>
        /// <param name="completionData">The CompletionEventData object returned from each internal callback.</param>
        /// <returns>The proper ReturnStatusType for cancel operations.</returns>
        private ReturnStatusType CheckForCancel(CompletionEventData completionData)
        {
            ReturnStatusType returnStatus = completionData.Status;

            // The cancel flag is consumed by the first completion event that checks it, and reset
            // here. Only that one event reports Canceled; later events report their own status.
            if (m_isCancelInProgress)
            {
                m_logger.LogInfo("Cancel has been called.  Setting completion event status to Canceled.", LogCat.InstallManager);
                returnStatus = ReturnStatusType.Canceled;
                m_isCancelInProgress = false;
            }

            return returnStatus;
        }

        /// <summary>
        /// Determines disk drive letter for the drive where the target product is installed.
        /// Sets this value for use with various other methods.
        /// </summary>
        private void SetFreeSpaceReference()
        {
            string programFilesInstallPath = Environment.GetEnvironmentVariable("ProgramFiles");

            if (programFilesInstallPath != null)
            {
                // This keeps everything up to and including the first colon. Example: "C:\Program
                // Files" gives "C:". With no colon, IndexOf returns -1, so the length is 0 and the
                // drive becomes an empty string.
                m_installDrive = programFilesInstallPath.Substring(0, (programFilesInstallPath.IndexOf(":") + 1));
                m_logger.LogInfo("Using drive " + m_installDrive + " for disk calculations.", LogCat.InstallManager);

                m_diskSpace.SetFreeSpaceReference(m_installDrive);
            }
        }

        /// <summary>
        /// Set the network device model filter.
        /// </summary>
        private void SetNetworkModelFilter()
        {
            StringBuilder builder = new StringBuilder();

            foreach (var device in m_installerConfig.ProductInfo.Models)
            {
                if (builder.Length == 0)
                {
                    builder.Append(device.DeviceModelName);
                }
                else
                {
                    // The models are joined with "|". Example: models A and B give "A|B". An empty
                    // model list gives an empty filter.
                    builder.Append("|" + device.DeviceModelName);
                }
            }

            m_networkModelFilter = builder.ToString();
        }

        /// <summary>
        /// Initializes all necessary thread and timer objects.
        /// </summary>
        /// <param name="defaultThreadTimeoutSeconds">Default thread watch dog timeout period, in seconds.</param>
        private void InitializeThreadObjects(int defaultThreadTimeoutSeconds)
        {
            // A zero or negative configured timeout falls back to 1200 seconds (20 minutes).
            // StartThreadWatchDogTimer and StartStatusEventUpdateTimer both derive their periods
            // from this value.
            if (defaultThreadTimeoutSeconds > 0)
            {
                m_defaultThreadTimeoutSeconds = defaultThreadTimeoutSeconds;
            }
            else
            {
                // Set a default value in case the read from the InstallerConfig didn't work.
                // This should never really happen, though.
                m_defaultThreadTimeoutSeconds = 1200;
            }

            // Each Thread object is created here, and a Thread can be started only once, so each
            // launchOnNewThread call passes its phase's thread through ReadyToStart, which replaces
            // a thread that has already been started.
            m_systemChecksThread = new Thread(this.ThreadedRunSystemChecks);
            m_systemChecksThread.Name = "ThreadedRunSystemChecks";

            m_prepareToInstallThread = new Thread(this.ThreadedPrepareToInstall);
            m_prepareToInstallThread.Name = "ThreadedPrepareToInstall";

            m_installThread = new Thread(this.ThreadedInstall);
            m_installThread.Name = "ThreadedInstall";

            m_finishInstallThread = new Thread(this.ThreadedFinishInstall);
            m_finishInstallThread.Name = "ThreadedFinishInstall";

            m_postInstallThread = new Thread(this.ThreadedPostInstall);
            m_postInstallThread.Name = "ThreadedPostInstall";

            m_cleanupThread = new Thread(this.ThreadedCleanup);
            m_cleanupThread.Name = "ThreadedCleanup";

            m_uninstallThread = new Thread(this.ThreadedUninstall);
            m_uninstallThread.Name = "ThreadedUninstall";
        }

        /// <summary>
        /// Gives a phase's thread that can be started: the same one until it has been started, then a
        /// new one with the same name for each later run, as a client may run a phase again as soon as
        /// its completion event fires, while the earlier thread is still finishing.
        /// </summary>
        private static Thread ReadyToStart(Thread thread, ThreadStart threadStart)
        {
            if ((thread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                return thread;
            }

            Thread newThread = new Thread(threadStart);
            newThread.Name = thread.Name;
            return newThread;
        }

        /// <summary>
        /// Starts the thread watch dog timer to run on a new thread.
        /// </summary>
        /// <param name="threadType">Thread type to watch.</param>
        /// <param name="timeoutSeconds">Timeout time for which no events must occur before a thread is aborted.</param>
        private void StartThreadWatchDogTimer(StatusEventType threadType, int timeoutSeconds)
        {
            m_logger.LogInfo("Thread watch dog timer started for: " + threadType, LogCat.InstallManager);

            int milliseconds;

            if (timeoutSeconds > 0)
            {
                m_logger.LogInfo("Watch dog timeout set for " + timeoutSeconds + " seconds.", LogCat.InstallManager);
                milliseconds = timeoutSeconds * 1000;
            }
            else
            {
                milliseconds = m_defaultThreadTimeoutSeconds * 1000;
            }

            m_threadType = threadType;

            // The watchdog is one-shot (period -1), so it fires once. Each
            // StartThreadWatchDogTimer call replaces m_threadWatchDogTimer without disposing the
            // previous timer, and m_threadType is overwritten, so a timer still pending from an
            // earlier phase fires against whichever thread type was set last.
            m_threadWatchDogTimer = new Timer(new TimerCallback(this.ThreadTimeoutAbortThread), null, milliseconds, -1);

            m_logger.LogInfo("Watch dog time out set for " + milliseconds + " milliseconds.", LogCat.InstallManager);
        }

        /// <summary>
        /// Stops the thread watch dog.
        /// </summary>
        private void StopThreadWatchDogTimer()
        {
            if (m_threadWatchDogTimer.IsNotNull())
            {
                m_logger.LogInfo("Thread watch dog timer stopped for " + m_threadType, LogCat.InstallManager);
                m_threadWatchDogTimer.Dispose();
            }
        }

        /// <summary>
        /// Fires when thread watch dog determines a thread has passed a "timeout time" of activity.
        /// Calls AbortThread method.
        /// </summary>
        /// <param name="data">The "state" of the timer when it fired.  Usually, this value is null</param>
        private void ThreadTimeoutAbortThread(Object data)
        {
            m_logger.LogError("Thread time-out:  " + m_threadType, LogCat.InstallManager);

            // various InstallManagers derive various "finishing messages" and rely on completionData return status rather than via
            // Userrror object. 'the' exception to this rule, however, is the threadtimeout method, which can only insert it's
            // message via user error.
            m_userErrors.SetError(UserError.StatusCallbackFailureError, "strRebootAndRestart");

            AbortThread(m_threadType);
        }

        /// <summary>
        /// Fires on some kind of time out
        /// Aborts the given thread and fires its completion event with a failure status.
        /// </summary>
        /// <param name="threadType">The thread to abort.</param>
        private void AbortThread(StatusEventType threadType)
        {
            m_logger.LogWarning("Issuing Abort command to thread: " + threadType, LogCat.InstallManager);

            switch (threadType)
            {
                case StatusEventType.SystemChecksEvent:
                    // Abort raises ThreadAbortException on the worker thread. It is raised again at
                    // the end of the worker's catch, so the completion event is fired here instead,
                    // on the caller's thread or the timer's thread.
                    m_systemChecksThread.Abort();
                    FireSystemChecksCompleteEvent("SystemCheck", new CompletionEventData(StatusEventType.SystemChecksEvent, ReturnStatusType.FinishFailError));
                    break;
                case StatusEventType.PrepareToInstallEvent:
                    m_prepareToInstallThread.Abort();
                    FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstallEvent, ReturnStatusType.FinishFailError));
                    break;
                case StatusEventType.InstallEvent:
                    m_installThread.Abort();
                    FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.InstallEvent, ReturnStatusType.FinishFailError));
                    break;
                case StatusEventType.FinishInstallEvent:
                    m_finishInstallThread.Abort();
                    FireFinishInstallCompleteEvent("FinishInstall", new CompletionEventData(StatusEventType.FinishInstallEvent, ReturnStatusType.FinishFailError));
                    break;
                case StatusEventType.PostInstallEvent:
                    m_postInstallThread.Abort();
                    FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstallEvent, ReturnStatusType.FinishFailError));
                    break;
                case StatusEventType.CleanupEvent:
                    m_cleanupThread.Abort();
                    FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.CleanupEvent, ReturnStatusType.FinishFailError));
                    break;
                case StatusEventType.UninstallEvent:
                    m_uninstallThread.Abort();
                    FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.UninstallEvent, ReturnStatusType.FinishFailError));
                    break;
            }

            m_logger.LogInfo("Finished issuing Abort command to thread.  Thread State Exception messages may be logged...", LogCat.InstallManager);
        }

        /// <summary>
        /// Starts the percent complete semi-accurate progress/activity update timer for the
        /// current thread type that is really simply an activity update - does not correspond with
        /// any important milestones in the Install Activity.
        /// </summary>
        private void StartStatusEventUpdateTimer()
        {
            m_logger.LogInfo("Status Event Update Timer started for: " + m_threadType, LogCat.InstallManager);

            // The tick period is one hundredth of the default timeout plus three seconds, and the
            // first tick comes after a tenth of that period. Example: 1200 s gives 1,200,000 / 100
            // + 3000 = 15000 ms per tick, with the first tick at 1500 ms. One percent per tick
            // then reaches the cap of 99 after about 99 ticks, roughly 25 minutes.
            int milliseconds = (m_defaultThreadTimeoutSeconds * 1000) / 100 + 3000;
            int dueMilliseconds = milliseconds / 10;

            m_statusUpdateTimer = new Timer(new TimerCallback(this.OnStatusUpdateTick), null, dueMilliseconds, milliseconds);

            int seconds = (milliseconds / 1000);

            m_logger.LogInfo("Status Event Timer update time set for " + seconds + " seconds.", LogCat.InstallManager);
        }
        
        /// <summary>
        /// Stops the percent complete semi-accurate progress/activity update timer for the
        /// InstallManager.
        /// </summary>
        private void StopStatusEventUpdateTimer()
        {
            if (m_statusUpdateTimer.IsNotNull())
            {
                m_statusUpdateTimer.Dispose();
                m_logger.LogInfo("Status Event Timer has been disposed. " , LogCat.InstallManager);
            }
        }

        /// <summary>
        /// Fires periodically to enable clients to receive updates on the percent complete and overall
        /// status of thread operations.
        /// </summary>
        /// <param name="data">State of the timer object.  Usually this value is null.</param>
        private void OnStatusUpdateTick(Object data)
        {
            if (m_prepareToInstallThread.IsNotNull())
            {
                if (m_prepareToInstallThread.IsAlive)
                {
                    // The timer-driven increment stops at m_maximumPercentCompleteDisplayed (99),
                    // so only a real completion event can push the value to 100.
                    if (m_prepareToInstallPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        Interlocked.Increment(ref m_prepareToInstallPercentComplete);
                    }
                }
            }

            if (m_installThread.IsNotNull())
            {
                if (m_installThread.IsAlive)
                {
                    if (m_installPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        Interlocked.Increment(ref m_installPercentComplete);
                    }
                }
            }

            if (m_uninstallThread.IsNotNull())
            {
                if (m_uninstallThread.IsAlive)
                {
                    if (m_uninstallPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        Interlocked.Increment(ref m_uninstallPercentComplete);
                    }
                }
            }

            // This status event always carries zero progress values; clients read the percentages
            // through the PercentComplete properties instead.
            StatusEventData statusData = new StatusEventData(m_threadType, string.Empty, ReturnStatusType.Working, false, string.Empty, string.Empty, 0, 0, 0);
            FireStatusEvent(m_threadType.ToString(), statusData);
        }

        /// <summary>
        /// Perform the threading for the RunSystemChecks call.
        /// </summary>
        private void ThreadedRunSystemChecks()
        {
            ReturnStatusType returnStatus = ReturnStatusType.Success;

            try
            {
                m_systemChecksPercentComplete = 25;

                StatusEventData statusData = new StatusEventData(StatusEventType.SystemChecksEvent, string.Empty, ReturnStatusType.Success, false, string.Empty, string.Empty, 0, 0, 0);
                FireStatusEvent("SystemChecks", statusData);

                if (PopulateSystemChecks())
                {
                    m_systemChecksPercentComplete = 50;

                    FireStatusEvent("SystemChecks", statusData);
                    returnStatus = EvaluateSystemChecks();
                }
            }
            catch (Exception exception)
            {
                m_logger.LogError("Exception Caught: " + exception.Message, LogCat.InstallManager);
                returnStatus = ReturnStatusType.FinishFailError;
            }

            m_systemChecksPercentComplete = 100;

            FireSystemChecksCompleteEvent("SystemCheck", new CompletionEventData(StatusEventType.SystemChecksEvent, returnStatus));

            StopThreadWatchDogTimer();

            m_canCancel = true;

            m_logger.LogInfo("RunSystemChecks() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Perform the threading for the PrepareToInstall call.
        /// </summary>
        private void ThreadedPrepareToInstall()
        {
            m_logger.LogInfo("Running PrepareToInstall() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();

            ReturnStatusType returnStatus;

            try
            {
                StartStatusEventUpdateTimer();

                returnStatus = m_pduManager.PrepareToInstall();

                // The status timer is stopped on both the success path and the exception path.
                // Otherwise it would keep firing status events after the thread has ended.
                StopStatusEventUpdateTimer();
            }
            catch (Exception exception)
            {
                m_logger.LogError("Exception Caught: " + exception.Message, LogCat.InstallManager);
                // On an exception the watchdog is stopped too, and the step ends with a failure
                // through its completion event below, as an exception on this thread would end the process.
                StopStatusEventUpdateTimer();
                StopThreadWatchDogTimer();
                returnStatus = ReturnStatusType.FinishFailError;
            }

            UnSubscribeToPDUMgrEvents();

            FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstallEvent, returnStatus));

            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
            // The service marshaller is shut down only after the completion event has been raised
            // on this thread.
            m_difxServiceClient.ShutDownServiceMarshaller();

            m_logger.LogInfo("PrepareToInstall() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Perform the threading for the Install call.
        /// </summary>
        private void ThreadedInstall()
        {
            m_logger.LogInfo("Running Install() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();

            ReturnStatusType returnStatus = ReturnStatusType.Success;

            try
            {
                // This tells ConnectManager to "give up" control of ports at this point.  We don't care
                // the port may have been modified or anything by the PDUManager - it's existing when
                // discovered gets passed to us.
                m_connectionManager.ReleaseExclusiveLock();

                StartStatusEventUpdateTimer();

                // USB installs skip the print-path step. returnStatus keeps its initial Success,
                // so the PDU install below still runs.
                if (m_networkDeviceToInstall != null)
                {
                    StatusEventData statusData = new StatusEventData(StatusEventType.InstallEvent, string.Empty, ReturnStatusType.Working, false, string.Empty, string.Empty, 0, 0, 0);

                    // Each completed network step nudges progress by 1, so the bar moves to 1,
                    // then 2, then 3 before the PDU install reports its own value.
                    m_installPercentComplete = 1;

                    FireStatusEvent("Install", statusData);

                    returnStatus = BuildNetworkPrintPath(m_networkDeviceToInstall);

                    Interlocked.Increment(ref m_installPercentComplete);

                    FireStatusEvent("Install", statusData);

                    Installer_NetworkPrinter returnedPrinter = m_connectionManager.RetrieveDomainNameFromDiscoveredDevice(m_networkDeviceToInstall);

                    m_networkDeviceToInstall.DomainName = returnedPrinter.DomainName;

                    Interlocked.Increment(ref m_installPercentComplete);

                    FireStatusEvent("Install", statusData);
                }

                if (returnStatus.Equals(ReturnStatusType.Success))
                {
                    Installer_NetworkPrinterPort printerPort = new Installer_NetworkPrinterPort();

                    // A network port wins when one exists; otherwise a fresh port object is given
                    // only the USB port name.
                    if (m_connectionManager.CurrentNetworkPrinterPort != null)
                    {
                        m_logger.LogInfo("Setting Up CurrentNetworkPrinterPort", LogCat.InstallManager);

                        printerPort = m_connectionManager.CurrentNetworkPrinterPort;
                    }
                    else
                    {
                        m_logger.LogInfo("Setting Up CurrentPrinterUSBPortName", LogCat.InstallManager);

                        printerPort.PortName = m_connectionManager.CurrentPrinterUSBPortName;
                    }

                    m_pduManager.PrinterPort = printerPort;

                    returnStatus = m_pduManager.Install();
                }

                StopStatusEventUpdateTimer();
            }
            catch (Exception exception)
            {
                m_logger.LogError("Exception Caught: " + exception.Message, LogCat.InstallManager);
                StopStatusEventUpdateTimer();
                StopThreadWatchDogTimer();
                returnStatus = ReturnStatusType.FinishFailError;
            }

            UnSubscribeToPDUMgrEvents();

            FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.InstallEvent, returnStatus));
            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Install() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Perform the threading for the FinishInstall call.
        /// </summary>
        private void ThreadedFinishInstall()
        {
            m_logger.LogInfo("Running FinishInstall() on new thread.", LogCat.InstallManager);

            ReturnStatusType returnStatus = ReturnStatusType.Success;

            try
            {
                // No cleanup methods needed for PDU Manager.  This is handled in
                // the PrepareToInstall method.
                if (m_connectionManager != null)
                {
                    m_connectionManager.Shutdown();
                }
            }
            catch (Exception exception)
            {
                m_logger.LogError("Exception Caught: " + exception.Message, LogCat.InstallManager);
                returnStatus = ReturnStatusType.FinishFailError;
            }

            FireFinishInstallCompleteEvent("FinishInstall", new CompletionEventData(StatusEventType.FinishInstallEvent, returnStatus));

            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("FinishInstall() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Perform the threading for the PostInstall call.
        /// </summary>
        private void ThreadedPostInstall()
        {
            m_logger.LogInfo("Running PostInstall() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();

            try
            {
                m_pduManager.PostInstallFeaturesSelected = PostInstallFeaturesSelected;
                // The PDU result is discarded and its exceptions are logged and swallowed, so
                // post-install always reports Success. No watchdog runs for this phase either.
                m_pduManager.PostInstall();
            }
            catch (Exception exception)
            {
                m_logger.LogError("Exception caught in ThreadedPostInstall()", LogCat.InstallManager);
                m_logger.LogError(exception, LogCat.InstallManager);
            }

            UnSubscribeToPDUMgrEvents();

            FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstallEvent, ReturnStatusType.Success));
            m_canCancel = true;

            m_logger.LogInfo("PostInstall() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Perform the threading for the Cleanup call.
        /// </summary>
        private void ThreadedCleanup()
        {
            m_logger.LogInfo("Running Cleanup() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();

            ReturnStatusType returnStatus = ReturnStatusType.Success;

            try
            {
                // This tells ConnectManager to "give up" control of ports at this point.  We don't care
                // the port may have been modified or anything by the PDUManager - it's existing when
                // discovered gets passed to us.
                m_connectionManager.ReleaseExclusiveLock();

                m_logger.LogInfo("Calling PDU Manager Cleanup()...", LogCat.InstallManager);

                returnStatus = m_pduManager.Cleanup();
            }
            catch (Exception exception)
            {
                m_logger.LogError("Exception Caught: " + exception.Message, LogCat.InstallManager);
                returnStatus = ReturnStatusType.FinishFailError;
            }

            UnSubscribeToPDUMgrEvents();

            FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.CleanupEvent, returnStatus));
            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
            m_difxServiceClient.ShutDownServiceMarshaller();

            m_logger.LogInfo("Cleanup() thread is complete.  Status = " + returnStatus, LogCat.InstallManager);
        }

        /// <summary>
        /// Perform the threading for the Uninstall call.
        /// </summary>
        private void ThreadedUninstall()
        {
            m_logger.LogInfo("Running Uninstall() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();

            ReturnStatusType returnStatus = ReturnStatusType.Success;

            try
            {
                // The uninstall results of both managers are combined as on the synchronous path:
                // the PDU status controls first, then a connection error or warning.
                ReturnStatusType pduReturnStatus = m_pduManager.Uninstall();
                ReturnStatusType cmReturnStatus = m_connectionManager.Uninstall();
                returnStatus = pduReturnStatus;

                if (cmReturnStatus == ReturnStatusType.FinishFailError)
                {
                    returnStatus = ReturnStatusType.FinishFailError;
                }
                else if ((pduReturnStatus == ReturnStatusType.Success) && (cmReturnStatus == ReturnStatusType.FinishFailWarning))
                {
                    returnStatus = ReturnStatusType.FinishFailWarning;
                }
            }
            catch (Exception exception)
            {
                m_logger.LogError("Exception Caught: " + exception.Message, LogCat.InstallManager);
                returnStatus = ReturnStatusType.FinishFailError;
            }

            UnSubscribeToPDUMgrEvents();

            FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.UninstallEvent, returnStatus));
            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
            m_difxServiceClient.ShutDownServiceMarshaller();

            m_logger.LogInfo("Uninstall() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Convenience method to populate the system checks.
        /// </summary>
        /// <returns>A return boolean indicating whether or not the checks are populated</returns>
        private bool PopulateSystemChecks()
        {
            bool systemChecked = false;

            // Checks run only when the config has condition items and conditions. Otherwise the
            // callers treat the system as passing.
            if (m_installerConfig.SystemConditionItems != null)
            {
                if (m_installerConfig.SystemConditionItems.Count > 0)
                {
                    if (m_installerConfig.SystemCheckConditions != null)
                    {
                        systemChecked = true;
                        m_systemChecksManager.BlockCondtions = m_installerConfig.SystemCheckConditions.BlockCondtions;
                        m_systemChecksManager.SupportedConditions = m_installerConfig.SystemCheckConditions.SupportedConditions;
                        m_systemChecksManager.MinimumOnlyCondtions = m_installerConfig.SystemCheckConditions.MinimumOnlyConditions;
                    }
                    else
                    {
                        m_logger.LogInfo("InstallerConfig doesn't call out any SystemCheckConditions.", LogCat.InstallManager);
                    }
                }
                else
                {
                    m_logger.LogInfo("InstallerConfig doesn't call out any SystemConditionItems.", LogCat.InstallManager);
                }
            }
            else
            {
                m_logger.LogInfo("InstallerConfig doesn't call out any SystemConditionItems.", LogCat.InstallManager);
            }

            return systemChecked;
        }

        /// <summary>
        /// Convenience method to determine the result of the system checks manager.
        /// </summary>
        /// <returns>The return status</returns>
        private ReturnStatusType EvaluateSystemChecks()
        {
            ReturnStatusType returnStatus;

            // Blocking is tested before support, so a blocked system fails even when it is also
            // supported.
            if (m_systemChecksManager.IsCurrentSystemBlocked())
            {
                returnStatus = ReturnStatusType.FinishFailError;
                m_logger.LogInfo("A blocking condition on the current system was detected.", LogCat.InstallManager);
            }
            else if (m_systemChecksManager.IsCurrentSystemSupported())
            {
                returnStatus = ReturnStatusType.Success;
                m_logger.LogInfo("The current system is supported.", LogCat.InstallManager);

                if (m_systemChecksManager.IsCurrentSystemMinimumOnly())
                {
                    this.HandleForcedMinimumInstall();
                    m_logger.LogInfo("The current system requires a minimum install.", LogCat.InstallManager);
                }
            }
            else
            {
                m_logger.LogInfo("The current system is not supported.", LogCat.InstallManager);
                returnStatus = ReturnStatusType.FinishFailError;
            }

            return returnStatus;
        }
        
        /// <summary>
        /// Install order in a 'forced' minimum install is weird in that no user interaction can be had.
        /// We, of necessity, remove all non-critical things to ensure that we only install critical things,
        /// and that therefore the printer actually works without crashing the user's machine.
        /// </summary>
        private void HandleForcedMinimumInstall()
        {
            IsForcedMinimumInstall = true;
            List<CustomerVisibleFeature> tempList = new List<CustomerVisibleFeature>();
            CustomerVisibleFeature feature;

            // Reading and writing these properties passes through to the PDU manager. The selected
            // features get a list of their own, as the PDU manager keeps the available list it is given.
            if (this.InstallFeaturesAvailable != null)
            {
                if (this.InstallFeaturesAvailable.Count != 0)
                {
                    foreach (var tempFeature in InstallFeaturesAvailable)
                    {
                        feature = tempFeature;

                        if (feature.IsCritical)
                        {
                            tempList.Add(feature);
                        }
                    }

                    this.InstallFeaturesAvailable = tempList;
                }
            }

            tempList = new List<CustomerVisibleFeature>();

            if (this.InstallFeaturesSelected != null)
            {
                if (this.InstallFeaturesSelected.Count != 0)
                {
                    foreach (var tempFeature in InstallFeaturesSelected)
                    {
                        feature = tempFeature;

                        if (feature.IsCritical)
                        {
                            tempList.Add(feature);
                        }
                    }

                    this.InstallFeaturesSelected = tempList;
                }
            }
        }

        /// <summary>
        /// Check to see if "HWFirst" flag was passed in
        /// </summary>
        private void CheckHWFirstParam()
        {
            if (m_installOptions.IsNotNull())
            {
                // Look for "HWFirst" flag
                string tempResult = m_installOptions.GetOption("HWFirst");

                if (tempResult.IsNotNull())
                {
                    // Only a case-insensitive "TRUE" turns on hardware-first mode. This forces a
                    // USB connection and optionally pins the USB port.
                    if (tempResult.ToUpperInvariant().Equals("TRUE"))
                    {
                        m_isHWFirst = true;

                        // Set to USB if in HW First mode
                        m_connectionManager.CurrentConnection = DeviceConnectionType.USB;

                        // See if a USB port was given too
                        string hwFirstPortValue = m_installOptions.GetOption("HWFirstPort");

                        if (!string.IsNullOrEmpty(hwFirstPortValue))
                        {
                            m_connectionManager.CurrentPrinterUSBPortName = hwFirstPortValue;
                            m_logger.LogInfo("hwFirstPortValue received and set: " + hwFirstPortValue, LogCat.InstallManager);
                        }
                    }
                }
            }

            // Set PDU Manager
            m_pduManager.IsHWFirst = m_isHWFirst;
        }

        /// <summary>
        /// Determine whether Network gets installed or not and therefore whether it
        /// needs to be initialized
        /// </summary>
        /// <returns> true if network sections are found </returns>
        private bool IsNetworkConnectionSpecified()
        {
            bool networkSectionFoundInConfigFile = false;

            if (m_installerConfig.ConnectionItems.IsNotNull())
            {
                if (m_installerConfig.ConnectionItems.Count > 0)
                {
                    foreach (var connection in m_installerConfig.ConnectionItems)
                    {
                        if (connection.ConnectionType.Equals(DeviceConnectionType.Network) || connection.ConnectionType.Equals(DeviceConnectionType.NetworkIPv6))
                        {
                            networkSectionFoundInConfigFile = true;
                        }
                    }
                }
            }

            m_logger.LogInfo("Returning: " + networkSectionFoundInConfigFile, LogCat.InstallManager);
            return networkSectionFoundInConfigFile;
        }

        /// <summary>
        /// Detect if the "Recovery" shortcut exists.
        /// </summary>
        /// <returns>TRUE if shortcut exists, FALSE otherwise</returns>
        private bool DoesRecoveryShortCutExist()
        {
            string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);

            m_logger.LogInfo("Checking folderPath = " + folderPath + " for Recovery shortcut name: = " + m_recoveryShortCutName, LogCat.InstallManager);

            if (Directory.Exists(folderPath))
            {
                DirectoryInfo startFolder = new DirectoryInfo(folderPath);

                if (m_recoveryShortCutName.IsNotNull())
                {
                    foreach (FileInfo file in startFolder.GetFiles())
                    {
                        // The comparison ignores case. If no recovery name has been built yet, the
                        // method returns false.
                        if (file.Name.ToUpperInvariant().Equals(m_recoveryShortCutName.ToUpperInvariant()))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}

#pragma warning restore 1591
