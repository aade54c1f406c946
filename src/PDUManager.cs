/*
 * Runs a set of PDU engines through an installer's phases. The constructor resolves the engines,
 * and Initialize activates them, drops any engine that warns, and builds the at-install and
 * post-install feature lists. PrepareToInstall, Install, PostInstall, Cleanup and Uninstall then
 * walk the remaining engines in list order. Around each engine call the manager subscribes to that
 * engine's StatusEvent, counts finished steps for the phase, and re-raises the event so the
 * percent-complete properties can report progress. The selection setters and the phases rely on
 * the engine and PDU lists that Initialize builds, so Initialize has to run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Each call is passed to every engine in m_installablePDUEngineList in list order. That list
    /// shrinks once, during activation, and every later phase sees only the engines that remained.
    /// </summary>
    public class PDUManager : IPDUManager
    {
        /// <summary>
        /// Set only when activation returns Success, so a Warning result from Initialize leaves it
        /// false.
        /// </summary>
        private bool m_isInitialized = false;

        /// <summary>
        /// Stays null if the constructor is given null, as do m_installerConfig and m_userErrors.
        /// </summary>
        private ILogger m_logger;
        private IInstallerConfig m_installerConfig;
        private IUserErrors m_userErrors;
        private readonly IStringLookup m_stringLookup;   // in order to ensure validity, is readonly instead of get-only
        /// <summary>
        /// The loops below cast every element to InstallPDUEngine, and CleanUpUnusedPDUEngines
        /// casts removed ones to PDUEngine.
        /// </summary>
        private List<IPDUEngine> m_installablePDUEngineList;        // for containing ALL PDU Engines,  some may choose not to do anything for a given printer.

        /// <summary>
        /// Null until BuildFeatureList creates it. SetPDUsToInstall, HandleMinimumInstall and
        /// HandleRecommendedInstall iterate it directly, so they need Initialize to have built it.
        /// </summary>
        private ArrayList m_installablePDUList = null;       // builds master PDU list for use by the Install Wizard for UI updates
        /// <summary>
        /// Backing delegate for StatusEvent, invoked by PDUMgrFireStatusEvent with each forwarded
        /// engine status.
        /// </summary>
        private EventHandler m_statusEvent;

        private List<CustomerVisibleFeature> m_installFeaturesAvailable;  // feature list shown to user as available for install (via checkbox)
        private List<CustomerVisibleFeature> m_installFeaturesSelected;   // user-selected features that have not been installed yet
        private List<CustomerVisibleFeature> m_postInstallFeaturesAvailable;  // feature list shown to user as available for install (via checkbox)
        private List<CustomerVisibleFeature> m_postInstallFeaturesSelected;   // user-selected features that have not been installed yet
        /// <summary>
        /// When this or m_isForcedMinimumInstall is true, the InstallFeaturesSelected setter takes
        /// the minimum path instead of the recommended one.
        /// </summary>
        private bool m_isMinimumInstall;
        private bool m_isForcedMinimumInstall;

        /// <summary>
        /// Step total across activated engines, summed by UpdateNumSteps. UpdateStepCount advances
        /// the matching count, and the started flag makes the percent property return 0 until the
        /// phase begins.
        /// </summary>
        private int m_numStepsPrepareToInstall;
        private int m_stepCountPrepareToInstall;
        private bool m_prepareToInstallStarted;

        /// <summary>
        /// The same total, count and started flag for the Install phase; Install sets the flag on
        /// entry.
        /// </summary>
        private int m_numStepsInstall;
        private int m_stepCountInstall;
        private bool m_installStarted;

        /// <summary>
        /// Total, count and started flag for the Cleanup phase, started by Cleanup.
        /// </summary>
        private int m_numStepsCleanup;
        private int m_stepCountCleanup;
        private bool m_cleanupStarted;

        /// <summary>
        /// Total, count and started flag for the Uninstall phase, started by Uninstall;
        /// UninstallUSBSOWPrinter does not touch them.
        /// </summary>
        private int m_numStepsUninstall;
        private int m_stepCountUninstall;
        private bool m_uninstallStarted;
        /// <summary>
        /// EngineInstall copies this onto each engine's ConnectionType just before every Install
        /// call; it starts as Unspecified.
        /// </summary>
        private DeviceConnectionType m_connectionSelection;
        /// <summary>
        /// Passed to every engine's Install call, and also assigned to each engine's PrinterPort
        /// property during the non-critical pass when it is not null.
        /// </summary>
        private Installer_NetworkPrinterPort m_printerPort;
        /// <summary>
        /// EngineInstall copies this onto each engine before its Install.
        /// </summary>
        private Installer_NetworkPrinter m_networkPrinter;

        private bool m_includeToolBar;     // needed by settings plugin in case FaxToPC is done but IPP is not.
        /// <summary>
        /// This and m_CurrentConnection reach the engines only in PostInstall.
        /// </summary>
        private string m_USBPortName;
        /// <summary>
        /// Kept apart from m_connectionSelection, which EngineInstall uses during Install.
        /// </summary>
        private DeviceConnectionType m_CurrentConnection;


        /// <summary>
        /// Constructor for PDUManager.
        /// 
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="userErrors"></param>
        /// <param name="pduEngineProvider"></param>
        public PDUManager(
            ILogger logger,
            IInstallerConfig installerConfig,
            IUserErrors userErrors,
            IPDUEngineProvider pduEngineProvider,
            IStringLookup stringLookup
            )
        {
            // A null argument leaves the matching field null instead of throwing; Initialize
            // reports Failure when the configuration is missing.
            if (logger.IsNotNull() == true)
            {
                m_logger = logger;
            }

            if (installerConfig.IsNotNull() == true)
            {
                m_installerConfig = installerConfig;
            }

            if (userErrors.IsNotNull() == true)
            {
                m_userErrors = userErrors;
            }

            // Engines are resolved once, here. This list is later trimmed in place by
            // CleanUpUnusedPDUEngines.
            m_installablePDUEngineList = pduEngineProvider.ResolveAll();

            m_stringLookup = stringLookup;

            // No connection is chosen until ConnectionSelection is set.
            m_connectionSelection = DeviceConnectionType.Unspecified;
        }

        public bool IsInitialized
        {
            get { return m_isInitialized; }
        }

        /// <summary>
        /// True as soon as one engine reports that a reboot is needed; engines after that one are
        /// not asked.
        /// </summary>
        public bool IsRebootNeeded
        {
            get
            {
                if (m_installablePDUEngineList.IsNotNull() == true)
                {
                    // The foreach casts each element to InstallPDUEngine, so every resolved engine
                    // must be one.
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        if (instPDUEngine.IsRebootNeeded)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Write-only. The value goes to each engine currently in the list, so engines dropped
        /// during activation do not get values set after Initialize.
        /// </summary>
        public bool IsReConnect
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull() == true)
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        instPDUEngine.IsReConnect = value;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only. Sends the flag to every current engine, the same way IsReConnect does.
        /// </summary>
        public bool IsHWFirst
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull() == true)
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        instPDUEngine.IsHWFirst = value;
                    }
                }
            }
        }

        public bool IsMinimumInstall
        {
            get { return m_isMinimumInstall; }
            set { m_isMinimumInstall = value; }
        }

        /// <summary>
        /// This flag and IsMinimumInstall only take effect the next time InstallFeaturesSelected is
        /// assigned; changing them alone reselects nothing.
        /// </summary>
        public bool IsForcedMinimumInstall
        {
            get { return m_isForcedMinimumInstall; }
            set { m_isForcedMinimumInstall = value; }
        }

        /// <summary>
        /// Get the list of CustomerVisibleFeatures (CVFs) that are available to be installed.  At a minimum this will contain one CVF.
        /// If a PDU is designated as Customer Visible, it's implicitly meant to be Customer Visible At Install also.
        /// All CustomerVisibleFeatures available to be installed must be Customer Visible At Install.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesAvailable
        {
            // The setter replaces the list without changing any PDU's selection state.
            get { return m_installFeaturesAvailable; }
            set { m_installFeaturesAvailable = value; }
        }

        /// <summary>
        /// Get the list of CustomerVisibleFeatures (CVFs) that are selected to be installed. 
        /// This will be a copy (clone) of original, as the selected one may be modified separately.  
        /// Other modules should not have to track individually selected features, they will pull from this collection.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesSelected
        {
            get { return m_installFeaturesSelected; }
            set
            {
                // Order matters. SetPDUsToInstall first copies the new choice onto each at-install
                // PDU's IsSelected, and only then do the handlers read or override those flags.
                // Calling the handlers first would act on the previous selection.
                m_installFeaturesSelected = value;

                SetPDUsToInstall();

                // A minimum install deselects every non-critical PDU and clears the post-install
                // choices. Otherwise, selected PDUs are mirrored into the post-install lists.
                if (IsMinimumInstall || IsForcedMinimumInstall)
                {
                    HandleMinimumInstall();
                }
                else
                {
                    HandleRecommendedInstall();
                }
            }
        }

        /// <summary>
        /// Get the list of CustomerVisibleFeatures (CVFs) that are available to be installed after their principal install is complete.  At a minimum this will contain one CVF.
        /// If a PDU is designated as Customer Visible, it's implicitly meant to be Customer Visible At Install also.
        /// This is the Post Install analog to m_installFeaturesAvailable.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesAvailable
        {
            get
            {
                // There is no setter. BuildFeatureList creates and fills this list, and it only
                // shrinks through RemoveToolbarFromPostInstallFeatures.
                return m_postInstallFeaturesAvailable;
            }
        }

        /// <summary>
        /// Get the list of Post-Install CustomerVisibleFeatures (CVFs) that are selected to be installed. 
        /// This is the Post Install analog to m_installFeaturesSelected.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesSelected
        {
            get { return m_postInstallFeaturesSelected; }
            set 
            {
                // Only stored here. PDU IsSelected flags follow it when PostInstall calls
                // UpdatePostInstallFeaturesSelected.
                m_postInstallFeaturesSelected = value;
            }
        }

        public DeviceConnectionType ConnectionSelection
        {
            get { return m_connectionSelection; }
            set
            {
                m_connectionSelection = value;
            }
        }

        public Installer_NetworkPrinterPort PrinterPort
        {
            get { return m_printerPort; }
            set { m_printerPort = value; }
        }

        public Installer_NetworkPrinter NetworkPrinter
        {
            get { return m_networkPrinter; }
            set { m_networkPrinter = value; }
        } 
        
        /// <summary>
        /// Returns the first non-null model name in engine order, or null when no engine supplies
        /// one. UninstallUSBSOWPrinter passes this value to every engine.
        /// </summary>
        public string PrintDriverModelName
        {
            get
            {
                if (m_installablePDUEngineList != null)
                {
                    string driverModelToReturn;
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        driverModelToReturn = instPDUEngine.PrintDriverModelName;
                        if (driverModelToReturn != null)
                        {
                            return driverModelToReturn;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the same first-non-null rule as PrintDriverModelName, applied to the friendly name.
        /// </summary>
        public string PrinterFriendlyName
        {
            get
            {
                if (m_installablePDUEngineList != null)
                {
                    string friendlyName;
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        friendlyName = instPDUEngine.PrinterFriendlyName;
                        if (friendlyName != null)
                        {
                            return friendlyName;
                        }
                    }
                }

                return null;
            }
        }//public string PrinterFriendlyName

        /// <summary>
        /// Returns 0 until PrepareToInstall has started; after that, ComputePercentComplete keeps
        /// the value between 5 and 100.
        /// </summary>
        public int PrepareToInstallPercentComplete
        {
            get
            {
                if (m_prepareToInstallStarted)
                {
                    // Logs the raw count and total on every read, so each progress poll adds a log
                    // line.
                    m_logger.LogInfo("m_stepCountPrepareToInstall = " + m_stepCountPrepareToInstall + ", m_numStepsPrepareToInstall = " + m_numStepsPrepareToInstall, LogCat.Global);
                    return ComputePercentComplete(m_stepCountPrepareToInstall, m_numStepsPrepareToInstall);
                }

                return 0;
            }
        }
        /// <summary>
        /// Returns 0 before Install begins. The critical and non-critical passes share one step
        /// count.
        /// </summary>
        public int InstallPercentComplete
        {
            get
            {
                if (m_installStarted)
                {
                    m_logger.LogInfo("m_stepCountInstall = " + m_stepCountInstall + ", m_numStepsInstall = " + m_numStepsInstall, LogCat.Global);
                    return ComputePercentComplete(m_stepCountInstall, m_numStepsInstall);
                }
                return 0;
            }
        }
        /// <summary>
        /// Cleanup progress; returns 0 until Cleanup starts.
        /// </summary>
        public int CleanupPercentComplete
        {
            get
            {
                if (m_cleanupStarted)
                {
                    return ComputePercentComplete(m_stepCountCleanup, m_numStepsCleanup);
                }
                return 0;
            }
        }
        /// <summary>
        /// Uninstall progress; returns 0 until Uninstall starts.
        /// </summary>
        public int UninstallPercentComplete
        {
            get
            {
                if (m_uninstallStarted)
                {
                    return ComputePercentComplete(m_stepCountUninstall, m_numStepsUninstall);
                }
                return 0;
            }
        }

        /// <summary>
        /// The accessors lock this instance so that concurrent add and remove calls cannot lose a
        /// handler while the delegate field is being combined.
        /// </summary>
        public event EventHandler StatusEvent
        {
            add
            {
                lock (this)
                {
                    m_statusEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_statusEvent -= value;
                }
            }
        }

        public bool IncludeToolbar
        {
            get { return m_includeToolBar; }
            set { m_includeToolBar = value; }
        }

        public string USBPortName
        {
            get { return m_USBPortName; }
            set { m_USBPortName = value; }
        }
        public DeviceConnectionType CurrentConnection
        {
            get { return m_CurrentConnection; }
            set { m_CurrentConnection = value; }
        }

        #region public API methods

        /// <summary>
        /// Initializatzation is used to activate the PDU's (based on product condition qualification below), and 
        /// to use the activated PDU list to build the feature list that will be shown to users for install selection.
        /// Besides taking vestiges of PDU's that aren't activated (due to not meeting the cq's for them) out of 
        /// the active feature set, we also need to trim the PDU engines list here.
        /// There could be an engine that wasn't involved - ex: PC based engine for localizing a printer driver 
        /// install wizard, if the user only wants to use the scan to folder feature.
        /// We want to exclude that PC based engine from the active PDU engine list here, as it won't be used later.
        /// </summary>
        /// <returns></returns>
        public ReturnStatusType Initialize()
        {
            m_logger.LogInfo("Entry.", LogCat.EntryExit);

            // Starts as Failure, so a missing installer configuration falls straight through to
            // the error report below.
            ReturnStatusType activatePDUsReturn = ReturnStatusType.Failure;

            if (m_installerConfig.IsNotNull() == true)
            {
                // With no resolved engines there is nothing to activate, and that counts as
                // Failure.
                if (m_installablePDUEngineList.Count > 0)
                {
                    activatePDUsReturn = ActivateAllPDUs();

                    // Only Success marks the manager initialized. A Warning from activation still
                    // builds the feature lists but leaves IsInitialized false.
                    if (activatePDUsReturn.Equals(ReturnStatusType.Success) == true)
                    {
                        m_isInitialized = true;
                    }
                }
                else
                {
                    activatePDUsReturn = ReturnStatusType.Failure;
                }
            }

            // Failure records a general user error and Warning a general warning; Success records
            // nothing.
            switch (activatePDUsReturn)
            {
                case ReturnStatusType.Failure:
                    m_userErrors.SetError(UserError.GeneralError);
                    break;

                case ReturnStatusType.Warning:
                    m_userErrors.SetError(UserError.GeneralWarning);
                    break;
            }

            m_logger.LogInfo("returning " + activatePDUsReturn, LogCat.Main);
            return activatePDUsReturn;
        }

        /// <summary>
        /// PrepareToInstall allows all the activated PDU's to do "pre-install" work such as decompressing files, checking disk space, etc
        /// before the install happens.  Something like a download manager could accomplish this as soon as the program's initialized
        /// and device's model is known.
        /// </summary>
        /// <returns></returns>
        public ReturnStatusType PrepareToInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.Main);

            // Set before any engine runs, so PrepareToInstallPercentComplete reports at least 5
            // percent while the engines work.
            m_prepareToInstallStarted = true;
            
            bool warningOccurred = false;
            bool errorOccurred = false;
            bool toolbarEncountered = false;

            ReturnStatusType prepareToInstallReturn;
            foreach (InstallPDUEngine instPDUEng in m_installablePDUEngineList)
            {
                // The subscription is held only around this call. The engine's status events reach
                // OnStatusEvent during its own work, and forwarding stops once it returns.
                SubscribeToPDUEngineEvents(instPDUEng);

                m_logger.LogInfo("Calling PrepareToInstall() for PDU Engine: " + instPDUEng.PDUEngineName, LogCat.Main);
                prepareToInstallReturn = instPDUEng.PrepareToInstall();
                
                UnSubscribeToPDUEngineEvents(instPDUEng);

                // Checked before the failure test, so an engine that fails its preparation can
                // still mark the toolbar as included.
                if (instPDUEng.IncludeToolbar == true)
                {
                    toolbarEncountered = true;
                }

                if (prepareToInstallReturn.Equals(ReturnStatusType.Failure) == true)
                {
                    errorOccurred = true;
                
                    m_logger.LogInfo("Error encountered during PrepareToInstall phase.", LogCat.Main);

                    // Stops at the first failure; later engines do not run their preparation.
                    break;
                }

                // A warning does not stop the loop, but the phase still ends as Failure below.
                if (prepareToInstallReturn.Equals(ReturnStatusType.Warning) == true)
                {
                    warningOccurred = true;

                    m_logger.LogInfo("Warning encountered during PrepareToInstall phase.  This will be reported as an error.", LogCat.Main);
                }
            }
            
            ReturnStatusType returnValue;
            if ((errorOccurred == true) || (warningOccurred == true)) 
            {
                // Warnings and failures both become Failure in this phase. PostInstall, Cleanup
                // and Uninstall pass a Warning through instead.
                returnValue = ReturnStatusType.Failure;
                
                // If a more specific error was not already set in one of the PDU's (e.g., there wasn't enough disk space, etc.), see if we can do
                // something more generic.

                if (m_userErrors.IsUserErrorPresent == false)
                {
                    m_userErrors.SetError(UserError.PrepareToInstall, "strErrorDetailClickCancelToCancel");
                }
            }
            else
            {
                // On success the count is set to the total, so progress reads 100 percent even if
                // the engines raised fewer completion events than their declared steps.
                m_stepCountPrepareToInstall = m_numStepsPrepareToInstall;

                returnValue = ReturnStatusType.Success;
            }

            // The toolbar decision is made here and again in Install. IncludeToolbar is only ever
            // set to true, so a later call with no toolbar engine removes the toolbar features but
            // does not clear an earlier true.
            if (toolbarEncountered == true)
            {
                IncludeToolbar = true;

                m_logger.LogInfo("Toolbar will be included.", LogCat.Main);
            }
            else
            {
                // Removes every feature flagged IsToolbar from both post-install lists; the
                // at-install lists are left as they are.
                RemoveToolbarFromPostInstallFeatures();

                m_logger.LogInfo("Toolbar will *not* be included.", LogCat.Main);
            }

            m_logger.LogInfo("returning " + returnValue, LogCat.Main);
            return returnValue;
        }

        /// <summary>
        /// The Install method actually completes the installation of the printer driver, as well as
        /// all of the activated user assistance PDU's (faxtopc, scantopc, smarthalp, etc).
        /// </summary>
        /// <returns></returns>
        public ReturnStatusType Install()
        {
            m_logger.LogInfo("Entry.", LogCat.Installer);

            // Set before the first engine runs, so InstallPercentComplete reports from the start.
            m_installStarted = true;

            bool toolbarEncountered = false;

            // If the engine list is empty, both loops are skipped and the result stays Success.
            ReturnStatusType fullInstallReturn = ReturnStatusType.Success;

            m_logger.LogInfo("Calling Install() for Critial PDUs", LogCat.Main);
            // Perform the minimum install.  This must succeed, regardless of the user's selections for install.
            foreach (IPDUEngine pduEngineInstallIterator in m_installablePDUEngineList)
            {
                InstallPDUEngine instPDUEng = (InstallPDUEngine)pduEngineInstallIterator;

                fullInstallReturn = EngineInstall(instPDUEng, true);
                // Any result other than Success, Warning included, makes the whole install
                // Failure. It records a generic install error and skips the remaining critical
                // installs and the whole non-critical pass.
                if (!fullInstallReturn.Equals(ReturnStatusType.Success))
                {
                    fullInstallReturn = ReturnStatusType.Failure;
                    m_userErrors.SetError(UserError.InstallError,"strErrorDetailClickCancelToCancel");
                    break;
                }

                // After calling Install(), PDUManager will check the PDU engine's IncludeToolbar member to see if it
                // wants to include the toolbar.

                if (instPDUEng.IncludeToolbar == true)
                {
                    toolbarEncountered = true; 
                }
            }
            
            // The non-critical pass runs only when every engine's critical install succeeded.
            if (fullInstallReturn.Equals(ReturnStatusType.Success))
            {
                m_logger.LogInfo("Calling Install() for Non-Critial PDUs", LogCat.Main);
                // Perform a larger install.
                foreach (IPDUEngine pduEngineInstallIterator in m_installablePDUEngineList)
                {
                    InstallPDUEngine instPDUEng = (InstallPDUEngine)pduEngineInstallIterator;

                    // The engine's PrinterPort property is assigned only here, and only when a
                    // port is known. EngineInstall passes the same port as an argument in both
                    // passes.
                    if (PrinterPort != null)
                    {
                        m_logger.LogInfo("Setting Up instPDUEngine Port to: " + PrinterPort.PortName, LogCat.Main);
                        instPDUEng.PrinterPort = PrinterPort;
                    }

                    // The status from this pass is discarded, so a non-critical install that fails
                    // leaves the overall result at Success.
                    EngineInstall(instPDUEng, false);

                    if (instPDUEng.IncludeToolbar == true)
                    {
                        toolbarEncountered = true; 
                    }
                }
            }

            // If any engine reports IncludeToolbar after either pass, the toolbar is kept;
            // otherwise toolbar features are removed from the post-install lists.
            if (toolbarEncountered == true)
            {
                IncludeToolbar = true;

                m_logger.LogInfo("Toolbar will be included.", LogCat.Main);
            }
            else
            {
                RemoveToolbarFromPostInstallFeatures();

                m_logger.LogInfo("Toolbar will *not* be included.", LogCat.Main);
            }

            m_logger.LogInfo("returning " + fullInstallReturn, LogCat.Main);
            return fullInstallReturn;
        }

        /// <summary>
        /// PostInstall is meant to be the last thing that setup or the install wizard does.  The installer manager needs 
        /// to first tell each PDU engine what the Post Selection PDU's are (via list of post-install features that 
        /// the user has selected).
        /// </summary>
        /// <returns></returns>
        public ReturnStatusType PostInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.Installer);

            ReturnStatusType returnStatus;
            bool warningEncountered = false;
            bool failureEncountered = false;

            // Runs before the loop, so each PDU's IsSelected already matches the post-install
            // selection when the engines run.
            UpdatePostInstallFeaturesSelected();

            ReturnStatusType postInstallReturn;
            foreach (InstallPDUEngine instPDUEng in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(instPDUEng);
                
                // These two values reach the engines only in this phase, just before each engine's
                // PostInstall.
                instPDUEng.USBPortName = USBPortName;
                instPDUEng.CurrentConnection = CurrentConnection;
                postInstallReturn = instPDUEng.PostInstall();

                UnSubscribeToPDUEngineEvents(instPDUEng);

                if (postInstallReturn.Equals(ReturnStatusType.Failure) == true)
                {
                    failureEncountered = true;
                }
                else if (postInstallReturn.Equals(ReturnStatusType.Warning) == true)
                {
                    warningEncountered = true;
                }
            }

            // Every engine runs even after one fails, and a failure outranks a warning. Example:
            // results Warning, Failure, Success give Failure; Warning, Success give Warning.
            if (failureEncountered == true)
            {
                returnStatus = ReturnStatusType.Failure;
            }
            else if (warningEncountered == true)
            {
                returnStatus = ReturnStatusType.Warning;
            }
            else
            {
                returnStatus = ReturnStatusType.Success;
            }
           
            m_logger.LogInfo("returning " + returnStatus, LogCat.Main);
            return returnStatus;
        }
        /// <summary>
        /// Ask the PDU's if they want to be in the cleanup process.  If so, execute it.  It's not necessary for any PDU's 
        /// to implement this method, but it does allow a final Clean Up before a successful exit.
        /// </summary>
        /// <returns></returns>
        public ReturnStatusType Cleanup()
        {
            m_logger.LogInfo("Entry.", LogCat.Main);

            // Marks the phase as started, so CleanupPercentComplete stops returning 0.
            m_cleanupStarted = true;
            bool warningEncountered = false;
            bool failureEncountered = false;

            ReturnStatusType cleanupStatus;
            // Unlike PrepareToInstall, a failing engine does not stop this loop. The worst status
            // wins: Failure over Warning over Success.
            foreach (IPDUEngine pduEngineInstallIterator in m_installablePDUEngineList)
            {
                InstallPDUEngine instPDUEng = (InstallPDUEngine)pduEngineInstallIterator;
                SubscribeToPDUEngineEvents(instPDUEng);
                cleanupStatus = instPDUEng.Cleanup();
                UnSubscribeToPDUEngineEvents(instPDUEng);

                if (cleanupStatus.Equals(ReturnStatusType.Failure) == true)
                {
                    failureEncountered = true;
                }
                else if (cleanupStatus.Equals(ReturnStatusType.Warning) == true)
                {
                    warningEncountered = true;
                }
            }

            ReturnStatusType returnStatus;
            if (failureEncountered == true)
            {
                returnStatus = ReturnStatusType.Failure;
            }
            else if (warningEncountered == true)
            {
                returnStatus = ReturnStatusType.Warning;
            }
            else
            {
                returnStatus = ReturnStatusType.Success;
            }

            m_logger.LogInfo("returning " + returnStatus, LogCat.Main);
            return returnStatus;
        }

        /// <summary>
        /// Runs every engine's Uninstall under the same worst-status-wins rule as Cleanup, with no
        /// selection or toolbar handling.
        /// </summary>
        public ReturnStatusType Uninstall()
        {
            m_logger.LogInfo("Entry.", LogCat.Main);
            m_uninstallStarted = true;
            bool warningEncountered = false;
            bool failureEncountered = false;

            ReturnStatusType uninstallStatus;
            foreach (IPDUEngine pduEngineInstallIterator in m_installablePDUEngineList)
            {
                InstallPDUEngine instPDUEng = (InstallPDUEngine)pduEngineInstallIterator;
                SubscribeToPDUEngineEvents(instPDUEng);
                uninstallStatus = instPDUEng.Uninstall();
                UnSubscribeToPDUEngineEvents(instPDUEng);

                if (uninstallStatus.Equals(ReturnStatusType.Failure) == true)
                {
                    failureEncountered = true;
                }
                else if (uninstallStatus.Equals(ReturnStatusType.Warning) == true)
                {
                    warningEncountered = true;
                }
            }

            ReturnStatusType returnStatus;
            if (failureEncountered == true)
            {
                returnStatus = ReturnStatusType.Failure;
            }
            else if (warningEncountered == true)
            {
                returnStatus = ReturnStatusType.Warning;
            }
            else
            {
                returnStatus = ReturnStatusType.Success;
            }
            m_logger.LogInfo("returning " + returnStatus, LogCat.Main);

            return returnStatus;
        }//public ReturnStatusType Uninstall()


        /// <summary>
        /// The Uninstall methods uninstalls just the printer driver based on the driver and printer/port information.
        /// Currently this is only called for an USB SOW printer.
        /// 
        /// </summary>
        public ReturnStatusType UninstallUSBSOWPrinter(string portName)
        {
            // Starts at Failure and becomes Success once any engine reports Success; Warning and
            // Failure results leave it unchanged. Example: Warning, Success, Failure gives
            // Success; Warning, Failure gives Failure.
            ReturnStatusType uninstallStatus = ReturnStatusType.Failure;
            m_logger.LogInfo("starting to UninstallUSBSOWPrinter ", LogCat.Main);

            // Read once before the loop. It is the first non-null model name among the engines, or
            // null.
            string driverModelName = this.PrintDriverModelName;
            
            // Every engine is called, even after one has already succeeded.
            foreach (IPDUEngine pduEngineInstallIterator in m_installablePDUEngineList)
            {
                InstallPDUEngine instPDUEng = (InstallPDUEngine)pduEngineInstallIterator;

                ReturnStatusType tempStatus = instPDUEng.UninstallUSBSOWPrinter(driverModelName, portName);

                m_logger.LogInfo("UninstallUSBSOWPrinter returned " + tempStatus, LogCat.Main);

                if (ReturnStatusType.Success == tempStatus)
                {
                    m_logger.LogInfo("UninstallUSBSOWPrinter saw success" + tempStatus, LogCat.Main);
                    uninstallStatus = tempStatus;
                }
            }
            m_logger.LogInfo("UninstallUSBSOWPrinter returning " + uninstallStatus, LogCat.Main);

            return uninstallStatus;
        }//public ReturnStatusType UninstallUSBSOWPrinter()


        /// <summary>
        /// Implemented to ensure all the PDU's are touched during the localization process.
        /// </summary>
        public void UpdateLocStrings()
        {
            // Nothing is updated until BuildFeatureList has created the PDU list.
            if (m_installablePDUList != null)
            {
                string oldLocString;
                foreach (InstallablePDU instPDU in m_installablePDUList)
                {
                    oldLocString = instPDU.LocalizedName;

                    // Falls back to the PDU's internal name when it has no localization key or the
                    // lookup returns null.
                    instPDU.LocalizedName = GetLocStringIfAvailable (instPDU.LocalizationKey, instPDU.PDUName);

                    // Copy the new localized name to every feature that matches this PDU.
                    if (instPDU.LocalizedName.Equals(oldLocString) == false)
                    {
                        // The four lists hold separate feature objects for the same PDU, so each
                        // list is updated, matching feature Name against PDUName.
                        if (m_installFeaturesAvailable != null)
                        {
                            CustomerVisibleFeature cvf;

                            foreach (CustomerVisibleFeature workingCvf in m_installFeaturesAvailable)
                            {
                                cvf = workingCvf;
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }
                        }
                        
                        if (m_installFeaturesSelected != null)
                        {
                            CustomerVisibleFeature cvf;

                            foreach (CustomerVisibleFeature workingCvf in m_installFeaturesSelected)
                            {
                                cvf = workingCvf;
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }
                        }
                        
                        if (m_postInstallFeaturesAvailable != null)
                        {
                            CustomerVisibleFeature cvf;

                            foreach (CustomerVisibleFeature workingCvf in m_postInstallFeaturesAvailable)
                            {
                                cvf = workingCvf;
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {      
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }       
                        }

                        if (m_postInstallFeaturesSelected != null)
                        {
                            CustomerVisibleFeature cvf;

                            foreach (CustomerVisibleFeature workingCvf in m_postInstallFeaturesSelected)
                            {
                                cvf = workingCvf;
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region other operations

        /// <summary>
        /// Copies the current connection choice and network printer onto the engine, then runs its
        /// Install with the status subscription held only for that call. The caller decides whether
        /// the returned status matters.
        /// </summary>
        private ReturnStatusType EngineInstall(InstallPDUEngine instPDUEngine, bool criticalInstall)
        {
            instPDUEngine.ConnectionType = ConnectionSelection;

            instPDUEngine.NetworkPrinter = NetworkPrinter;

            SubscribeToPDUEngineEvents(instPDUEngine);

            ReturnStatusType retStatus = instPDUEngine.Install(PrinterPort, criticalInstall);

            UnSubscribeToPDUEngineEvents(instPDUEngine);

            return retStatus;
        }

        /// <summary>
        /// In order to do the PDU's activation, then using the activated PDU list to get the installFeaturesAvailable,
        /// I need to convert the pduEngineList into a "simple" PDUList
        /// </summary>
        /// <returns></returns>
        private ArrayList GetFullPDUEngineList()
        {
            // Returns a separate ArrayList holding the same engine references, or an empty one
            // when there is no engine list.
            ArrayList retList = new ArrayList();

            if (m_installablePDUEngineList != null)
            {
                foreach (IPDUEngine instPDUEng in m_installablePDUEngineList)
                {
                    retList.Add(instPDUEng);
                }
            }
            return retList;
        }

        private ReturnStatusType ActivateAllPDUs()
        {
            ReturnStatusType activatePDUsReturn = ReturnStatusType.Success;
            ArrayList unusedPDUEngineList = new ArrayList();
            bool errorOccurred = false;

            // Iterates a separate copy and collects warned engines to remove afterwards, because
            // removing from m_installablePDUEngineList while enumerating it would make its
            // enumerator throw.
            ArrayList pduEngineList = GetFullPDUEngineList();

            foreach (IPDUEngine pduEngineActivateIterator in pduEngineList)
            {
                activatePDUsReturn = pduEngineActivateIterator.ActivatePDUsForThisEngine();                            

                switch (activatePDUsReturn)
                {
                    case ReturnStatusType.Failure:
                        errorOccurred = true;
                        break;
                    case ReturnStatusType.Warning:
                        //A warning status on one PDU does not disable the the rest of the PDUs from installing.  
                        
                        unusedPDUEngineList.Add(pduEngineActivateIterator);
                        break;

                    // Only engines that activated successfully add their step counts, so the
                    // progress totals leave out engines about to be removed.
                    case ReturnStatusType.Success:
                        UpdateNumSteps(pduEngineActivateIterator);
                        break;
                }

                // Stops at the first Failure: later engines are not activated, no engines are
                // removed and no feature list is built.
                if (errorOccurred == true)
                {
                    break;
                }
            }

            if (errorOccurred == true)
            {
                activatePDUsReturn = ReturnStatusType.Failure;
            }
            else
            {
                // Example: three engines returning Success, Warning, Success leave two engines and
                // give Success; a single engine returning Warning leaves none and gives Warning.
                CleanUpUnusedPDUEngines(unusedPDUEngineList);

                // Whichever engine warned, the result is a Warning only when no engine is left.
                activatePDUsReturn = (m_installablePDUEngineList.Count > 0) ? ReturnStatusType.Success : ReturnStatusType.Warning;
                
                // The feature lists are built only from the engines that remain after the removal
                // above.
                BuildFeatureList();
            }

            return activatePDUsReturn;
        }

        private void CleanUpUnusedPDUEngines(ArrayList unusedPDUEngines)
        {
            // Each listed engine must be a PDUEngine for this cast. List.Remove takes out only the
            // first matching occurrence.
            foreach (PDUEngine engineToDelete in unusedPDUEngines)
            {
                m_installablePDUEngineList.Remove(engineToDelete);
            }
        }

        private void BuildFeatureList()
        {
            // The flat PDU list is filled only while it is empty, in engine order and then each
            // engine's PDU order. Engines with a null PDUList add nothing.
            if (m_installablePDUList == null)
            {
                m_installablePDUList = new ArrayList ();
            }

            if (m_installablePDUList.Count.Equals(0))
            {
                foreach (IPDUEngine pduEngine in m_installablePDUEngineList)
                {
                    if (pduEngine.PDUList.IsNotNull() == true)
                    {
                        foreach (PDU pdu in pduEngine.PDUList)
                        {
                            m_installablePDUList.Add(pdu);
                        }
                    }
                }
            }

            // Lists already supplied through the setters are kept and appended to; only null ones
            // are created.
            if (m_installFeaturesAvailable == null)
            {
                m_installFeaturesAvailable = new List<CustomerVisibleFeature>();
            }

            if (m_installFeaturesSelected == null)
            {
                m_installFeaturesSelected = new List<CustomerVisibleFeature>();
            }

            if (m_postInstallFeaturesAvailable == null)
            {
                m_postInstallFeaturesAvailable = new List<CustomerVisibleFeature>();
            }

            if (m_postInstallFeaturesSelected == null)
            {
                m_postInstallFeaturesSelected = new List<CustomerVisibleFeature>();
            }

            CustomerVisibleFeature featureAvailable, postInstallFeatureAvailable;
            CustomerVisibleFeature featureSelected, postInstallFeatureSelected;
            // Each PDU is cast to InstallablePDU here, so every engine's PDUList must hold
            // InstallablePDU objects.
            foreach (IPDU iPDU in m_installablePDUList)
            {
                InstallablePDU instPDU = (InstallablePDU)iPDU;

                // Two feature objects are made for each PDU, and each is added only when its
                // visibility flag is set. A PDU visible in both phases gets two independent
                // objects whose flags change separately.
                featureAvailable = new CustomerVisibleFeature();
                postInstallFeatureAvailable = new CustomerVisibleFeature();
                
                if (instPDU.IsCustomerVisibleAtInstall.Equals(true))
                {
                    featureAvailable.Name = instPDU.PDUName;
                    
                    // A null localized name becomes an empty string, so the feature always holds a
                    // non-null name for display.
                    if (instPDU.LocalizedName == null)
                    {
                        featureAvailable.LocalizedName = string.Empty;
                    }
                    else
                    {
                        featureAvailable.LocalizedName = instPDU.LocalizedName;
                    }
                    
                    featureAvailable.IsCritical = instPDU.IsCritical;
                    featureAvailable.IsCustomerVisibleAtInstall = instPDU.IsCustomerVisibleAtInstall;
                    featureAvailable.IsCustomerVisiblePostInstall = instPDU.IsCustomerVisiblePostInstall;
                    featureAvailable.IsIndividuallySelectable = instPDU.IsIndividuallySelectable;
                    featureAvailable.IsSelected = instPDU.IsSelected;
                    featureAvailable.IsToolbar = instPDU.IsToolbar;
                    
                    m_installFeaturesAvailable.Add(featureAvailable);
                    
                    // A selected PDU also gets a clone in the selected list, which is a separate
                    // object from the one in the available list.
                    if (instPDU.IsSelected == true)
                    {
                        featureSelected = featureAvailable.Clone();
                        m_installFeaturesSelected.Add(featureSelected);
                    }
                }

                // If a PDU is customer visible post-install
                if (instPDU.IsCustomerVisiblePostInstall == true)
                {
                    postInstallFeatureAvailable.Name = instPDU.PDUName;
                    
                    if (instPDU.LocalizedName == null)
                    {
                        postInstallFeatureAvailable.LocalizedName = string.Empty;
                    }
                    else
                    {
                        postInstallFeatureAvailable.LocalizedName = instPDU.LocalizedName;
                    }
                    
                    postInstallFeatureAvailable.IsCritical = instPDU.IsCritical;
                    postInstallFeatureAvailable.IsCustomerVisibleAtInstall = instPDU.IsCustomerVisibleAtInstall;
                    postInstallFeatureAvailable.IsCustomerVisiblePostInstall = instPDU.IsCustomerVisiblePostInstall;
                    postInstallFeatureAvailable.IsIndividuallySelectable = instPDU.IsIndividuallySelectable;
                    postInstallFeatureAvailable.IsSelected = instPDU.IsSelected;
                    postInstallFeatureAvailable.IsToolbar = instPDU.IsToolbar;

                    m_postInstallFeaturesAvailable.Add(postInstallFeatureAvailable);

                    if (instPDU.IsSelected == true)
                    {
                        postInstallFeatureSelected = postInstallFeatureAvailable.Clone();
                        m_postInstallFeaturesSelected.Add(postInstallFeatureSelected);
                    }
                }
            }
        }

        private void UpdatePostInstallFeaturesSelected()
        {
            // Rebuilds IsSelected for every post-install-visible PDU by matching feature Name to
            // PDUName; PDUs not visible post-install keep their flag. Example: PDUs A and B, both
            // visible post-install, with selection [B] end as A false and B true.
            if (m_installablePDUEngineList.IsNotNull() == true)
            {
                foreach (InstallablePDU instPDU in m_installablePDUList)
                {
                    if (instPDU.IsNotNull() == true)
                    {
                        if (instPDU.IsCustomerVisiblePostInstall == true)
                        {
                            // Initially deselect the PDU.
                            instPDU.IsSelected = false;

                            // With no selection list, every post-install-visible PDU ends up
                            // deselected.
                            if (m_postInstallFeaturesSelected.IsNotNull() == true)
                            {
                                foreach (CustomerVisibleFeature cvf in m_postInstallFeaturesSelected)
                                {
                                    if (cvf.IsNotNull() == true)
                                    {
                                        if (cvf.Name.Equals(instPDU.PDUName) == true)
                                        {
                                            instPDU.IsSelected = true;
                                        }
                                    }
                                    else
                                    {
                                        m_logger.LogInfo("Null found cvf", LogCat.Main);
                                    }
                                }
                            }
                            else
                            {
                                m_logger.LogInfo("Null found PostInstallFeaturesSelected", LogCat.Main);
                            }
                        }
                    }
                    else
                    {
                        m_logger.LogInfo("Null found instPDU", LogCat.Main);
                    }
                }
            }
            else
            {
                m_logger.LogInfo("Null found m_installablePDUEngineList", LogCat.Main);
            }
        }

        /// <summary>
        /// When the value of m_installFeaturesSelected is set, call this method to reconstruct the PDU-selection state
        /// from it.  This will be used when the user chooses an install type
        /// </summary>
        private void SetPDUsToInstall()
        {
            // Only at-install-visible PDUs are touched. Each is cleared, then set if a selected
            // feature's Name equals its PDUName. Example: selection [A] turns A on and B off,
            // while a hidden PDU keeps its flag.
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                if (instPDU.IsCustomerVisibleAtInstall.Equals(true))
                {
                    instPDU.IsSelected = false;

                    foreach (CustomerVisibleFeature cvf in m_installFeaturesSelected)
                    {
                        if (cvf.Name.Equals(instPDU.PDUName))
                        {
                            instPDU.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }

        private void HandleMinimumInstall()
        {
            //handle the features available.

            foreach (CustomerVisibleFeature cvf in PostInstallFeaturesAvailable)
            {
                // Every available post-install feature is unchecked and the selection is replaced
                // by an empty list, so no post-install feature stays chosen.
                cvf.IsSelected = false;
            }
            PostInstallFeaturesSelected = new List<CustomerVisibleFeature>();

            //handle the list of PDUs
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                // Non-critical PDUs are deselected whether or not they are customer visible.
                // Critical PDUs keep the IsSelected value they already had and are not forced on.
                if (instPDU.IsCritical != true)
                {
                    instPDU.IsSelected = false;
                    m_logger.LogInfo("In HandleMinimumInstall(), deselecting non-critical PDU: " + instPDU.LocalizedName, LogCat.Main);
                }
                else
                {
                    m_logger.LogInfo("In HandleMinimumInstall(), critical PDU will be installed: " + instPDU.LocalizedName, LogCat.Main);
                }
            }
        }

        private void HandleRecommendedInstall()
        {
            //handle the available lists
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                // For each PDU that is both selected and visible post-install, marks the matching
                // available feature selected and keeps one selected entry of that name. It only
                // adds: a deselected PDU is not removed from the post-install selection here.
                if (instPDU.IsCustomerVisiblePostInstall)
                {
                    foreach (CustomerVisibleFeature postAvailCVF in PostInstallFeaturesAvailable)
                    {
                        if (instPDU.PDUName.Equals(postAvailCVF.Name))
                        {
                            if (instPDU.IsSelected == true)
                            {
                                postAvailCVF.IsSelected = true;

                                // The check prevents a second entry when the setter is assigned
                                // again with the same choice.
                                bool alreadyInSelectedList = false;
                                foreach (CustomerVisibleFeature postSelCVF in PostInstallFeaturesSelected)
                                {
                                    if (instPDU.PDUName.Equals(postSelCVF.Name))
                                    {
                                        postSelCVF.IsSelected = true;
                                        alreadyInSelectedList = true;
                                        break;
                                    }
                                }
                                if (alreadyInSelectedList == false)
                                {
                                    // A clone is added, so the selected entry is a separate object
                                    // from the one in the available list.
                                    CustomerVisibleFeature cvf = postAvailCVF.Clone();
                                    PostInstallFeaturesSelected.Add(cvf);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void RemoveToolbarFromPostInstallFeatures()
        {
            // Both lists must already exist, which BuildFeatureList ensures.
            PostInstallFeaturesAvailable.RemoveAll(IsAToolbar);
            PostInstallFeaturesSelected.RemoveAll(IsAToolbar);
        }

        /// <summary>
        /// Predicate passed to List.RemoveAll.
        /// </summary>
        private static bool IsAToolbar(CustomerVisibleFeature cvf)
        {
            if (cvf.IsToolbar)
            {
                return true;
            }
            return false;
        }

        private string GetLocStringIfAvailable(string key, string defaultString)
        {
            // Example: a null or empty key returns the default unchanged, and a key whose lookup
            // yields null also returns the default.
            if (string.IsNullOrEmpty(key) == true)
            {
                return defaultString;
            }
            string localizedString = m_stringLookup.GetString(key);
            if (localizedString.IsNull() == true)
            {
                localizedString = defaultString;
            }

            return localizedString;
        }

        #endregion

        #region event handling

        private void SubscribeToPDUEngineEvents(InstallPDUEngine instPDUEng)
        {
            // Each subscribe is paired with the unsubscribe below around a single engine call, so
            // the handler is attached only while that call runs.
            instPDUEng.StatusEvent += new EventHandler(OnStatusEvent);
        }

        private void UnSubscribeToPDUEngineEvents(InstallPDUEngine instPDUEng)
        {
            // A new delegate for the same method and instance compares equal to the one added, so
            // this removes the earlier subscription.
            instPDUEng.StatusEvent -= new EventHandler(OnStatusEvent);
        }

        private void OnStatusEvent(object sender, EventArgs eArgs)
        {
            // Every engine status argument must be a StatusEventData; any other EventArgs makes
            // this cast throw.
            StatusEventData sData = (StatusEventData)eArgs;

            // Only Success, Warning and Failure count as a finished step. Any other status is
            // forwarded without advancing progress.
            if (sData.CurrentStatus.Equals(ReturnStatusType.Success) == true ||
                sData.CurrentStatus.Equals(ReturnStatusType.Warning) == true ||
                sData.CurrentStatus.Equals(ReturnStatusType.Failure) == true)
            {
                UpdateStepCount(sData.EventType);
            }

            // Every event is re-raised with the engine's ToString() as sender, whether or not it
            // was counted.
            PDUMgrFireStatusEvent(sender.ToString(), sData);
        }

        private void PDUMgrFireStatusEvent(string sender, StatusEventData statusData)
        {
            // With no subscribers the event is simply dropped.
            if (m_statusEvent != null)
            {
                m_statusEvent(sender, statusData);
            }
        }

        /// <summary>
        /// Maps completed steps to a percentage clamped between 5 and 100, so a started phase never
        /// shows 0%. Example: 3 of 8 steps gives 300 / 8 = 37; 1 of 40 gives 2, which is shown as
        /// 5; 9 of 8 gives 112, which is shown as 100. Integer division truncates, so 2 of 3 shows
        /// 66. A phase for which no activated engine reports steps has nothing to do, and shows 100.
        /// </summary>
        private int ComputePercentComplete(int stepsComplete, int numSteps)
        {
            int minPercent = 5;

            int pctComplete = (numSteps > 0) ? 100 * stepsComplete / numSteps : 100;

            if (pctComplete > 100)
            {
                minPercent = 100;
            }
            else if (pctComplete > minPercent)
            {
                minPercent = pctComplete;
            }

            return minPercent;
        }
        private void UpdateStepCount(StatusEventType eventType)
        {
            // Maps a completion event to its phase counter; other event types leave every counter
            // unchanged.
            switch (eventType)
            {
                case StatusEventType.PrepareToInstallComplete:
                    m_stepCountPrepareToInstall++;
                    break;
                
                case StatusEventType.InstallComplete:
                    m_stepCountInstall++;
                    break;
                
                case StatusEventType.CleanupComplete:
                    m_stepCountCleanup++;
                    break;
                
                case StatusEventType.UninstallComplete:
                    m_stepCountUninstall++;
                    break;
                
                default:
                    break;
            }
        }

        private void UpdateNumSteps(IPDUEngine engine)
        {
            // Totals add up across engines. Example: engines declaring 3 and 5 install steps give
            // m_numStepsInstall 8, so three finished steps show 37 percent.
            m_numStepsPrepareToInstall += engine.NumStepsPrepareToInstall;
            m_numStepsInstall += engine.NumStepsInstall;
            m_numStepsCleanup += engine.NumStepsCleanup;
            m_numStepsUninstall += engine.NumStepsUninstall;

            m_logger.LogInfo("Num Steps  updated.  m_numStepsPrepareToInstall = " + m_numStepsPrepareToInstall, LogCat.Global);
        }

        #endregion
    }
}
