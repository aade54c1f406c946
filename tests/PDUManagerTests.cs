/*
 * Tests the engine provider and the PDU manager that TestInstaller builds from the example's
 * config of PDU engine items. A test that needs another config disposes the current installer and
 * builds one from an edited config string. It does this either directly or through Initialized,
 * which also initializes the manager and gives it a USB001 port. The tests cover resolving engines
 * from config items and dropping engines that have no PDUs. They also cover the four feature lists
 * and how minimum and recommended selections change them, and the install phases with their events
 * and percentages. The rest cover removing a USB printer, localized names and the failure path
 * when there is no port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.PDUObjects.CSI;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// The engine provider and the PDU manager over the stand-in engines named in the example's config.
    /// </summary>
    public class PDUManagerTests : IDisposable
    {
        /// <summary>
        /// A config item for an engine with no PDUs. Tests put it at the start of the list, at the
        /// end, or in place of every item.
        /// </summary>
        private const string EmptyEngine = "<PDUEngineItem Name=\"Empty\" ClassName=\"StandInPDUEngine\" PDUTypeID=\"3\" DateCode=\"20261203\" />";

        /// <summary>
        /// Not readonly, because tests replace it with an installer built from an edited config.
        /// </summary>
        private TestInstaller m_installer = new TestInstaller();

        /// <summary>
        /// Read through the current installer each time, so it follows a replaced installer.
        /// </summary>
        private CSI.PDUManager Manager
        {
            get { return m_installer.Graph.PDUManager; }
        }

        public void Dispose()
        {
            m_installer.Dispose();
        }

        private static List<string> Names(List<CustomerVisibleFeature> features)
        {
            return features.Select(feature => feature.Name).ToList();
        }

        /// <summary>
        /// With no edit, the existing installer is kept. With an edit, the old installer is
        /// disposed before its replacement is built.
        /// </summary>
        private CSI.PDUManager Initialized(Func<string, string> editConfig = null)
        {
            if (editConfig != null)
            {
                m_installer.Dispose();
                m_installer = new TestInstaller(editConfig);
            }

            Assert.Equal(ReturnStatusType.Success, Manager.Initialize());
            // Install needs a port. This one also supplies the (USB001) suffix of the friendly
            // name.
            Manager.PrinterPort = new Installer_NetworkPrinterPort { PortName = "USB001" };
            return Manager;
        }

        [Fact]
        public void ResolveAllBuildsOneEnginePerConfigItem_InOrder()
        {
            // Called without Initialize; each config item yields one engine, in config order.
            List<IPDUEngine> engines = m_installer.Graph.EngineProvider.ResolveAll();

            Assert.Equal(new[] { "PrintDriver", "Software" }, engines.Select(engine => engine.PDUEngineName));
            Assert.Equal(new[] { 1, 2 }, engines.Select(engine => engine.PDUTypeID));
            Assert.Equal(new[] { "20261201", "20261202" }, engines.Select(engine => engine.DateCode));
            // The ClassName in the config item picks the concrete engine type.
            Assert.IsType<StandInPDUEngine>(engines[0]);
        }

        [Fact]
        public void ResolveAllGivesNoEngines_ForAClassNameWithNoRegistration()
        {
            m_installer.Dispose();
            // Only the second item's class is renamed, yet the whole result is empty: one
            // unresolved item empties the list rather than being skipped.
            m_installer = new TestInstaller(config => config.Replace("ClassName=\"StandInPDUEngine\" PDUTypeID=\"2\"", "ClassName=\"NoSuchEngine\" PDUTypeID=\"2\""));

            Assert.Empty(m_installer.Graph.EngineProvider.ResolveAll());
        }

        [Fact]
        public void InitializeActivatesEngines_AndBuildsTheFourFeatureLists()
        {
            CSI.PDUManager manager = Initialized();

            Assert.True(manager.IsInitialized);
            // ScanSoftware appears both in the install lists and in the post-install lists.
            // Everything starts out selected.
            Assert.Equal(new[] { "PrintDriver", "ScanSoftware" }, Names(manager.InstallFeaturesAvailable));
            Assert.Equal(new[] { "PrintDriver", "ScanSoftware" }, Names(manager.InstallFeaturesSelected));
            Assert.Equal(new[] { "ScanSoftware", "Toolbar" }, Names(manager.PostInstallFeaturesAvailable));
            Assert.Equal(new[] { "ScanSoftware", "Toolbar" }, Names(manager.PostInstallFeaturesSelected));
            Assert.Equal("Printer driver", manager.InstallFeaturesAvailable[0].LocalizedName);
            // The selected list holds copies, not the objects of the available list.
            Assert.NotSame(manager.InstallFeaturesAvailable[1], manager.InstallFeaturesSelected[1]);
        }

        [Fact]
        public void InitializeDropsAnEngineWithNoPDUs_WhereverItStands_AndWarnsWhenNoEngineIsLeft()
        {
            // With the empty engine first, the later engines still prepare, and PrepareToInstall
            // still reaches 100.
            CSI.PDUManager manager = Initialized(config => config.Replace("<PDUEngineItems>", "<PDUEngineItems>" + EmptyEngine));
            manager.PrepareToInstall();
            Assert.Equal(100, manager.PrepareToInstallPercentComplete);

            // With the empty engine last, the other engines' features are unchanged.
            manager = Initialized(config => config.Replace("</PDUEngineItems>", EmptyEngine + "</PDUEngineItems>"));
            Assert.Equal(new[] { "PrintDriver", "ScanSoftware" }, Names(manager.InstallFeaturesAvailable));

            m_installer.Dispose();
            // Singleline lets .* cross newlines, so every item is replaced by the empty engine
            // alone.
            m_installer = new TestInstaller(config => Regex.Replace(config, "<PDUEngineItems>.*</PDUEngineItems>", "<PDUEngineItems>" + EmptyEngine + "</PDUEngineItems>", RegexOptions.Singleline));
            // When no engine is left after the empty one is dropped, Initialize returns Warning
            // instead of Failure, and the manager stays uninitialized.
            Assert.Equal(ReturnStatusType.Warning, Manager.Initialize());
            Assert.False(Manager.IsInitialized);
            Assert.Equal("Some software is not available", m_installer.Graph.UserErrors.GetErrorTitle());

            // A phase with no engine to run has no steps, and nothing left to do.
            Assert.Equal(ReturnStatusType.Success, Manager.Cleanup());
            Assert.Equal(100, Manager.CleanupPercentComplete);
        }

        [Fact]
        public void InitializeWithNoEnginesFails_WithTheGeneralError()
        {
            m_installer.Dispose();
            // Renaming every class leaves no engine resolved. That gives Failure and the general
            // error text, unlike the Warning for engines that resolve but hold nothing.
            m_installer = new TestInstaller(config => config.Replace("ClassName=\"StandInPDUEngine\"", "ClassName=\"NoSuchEngine\""));

            Assert.Equal(ReturnStatusType.Failure, Manager.Initialize());
            Assert.Equal("The installer cannot continue", m_installer.Graph.UserErrors.GetErrorTitle());
            Assert.Equal(new[] { "The installer stopped because of an error." }, m_installer.Graph.UserErrors.GetErrorStrings());
        }

        [Fact]
        public void MinimumSelectionKeepsOnlyCriticalPDUs_AndClearsPostInstallChoices()
        {
            CSI.PDUManager manager = Initialized();
            // The flag is set before the selection is assigned, and the assignment's result
            // reflects it.
            manager.IsMinimumInstall = true;

            // Assigning the whole available list still keeps only critical PDUs. It also empties
            // the post-install selection and unticks every post-install feature.
            manager.InstallFeaturesSelected = manager.InstallFeaturesAvailable;

            Assert.Empty(manager.PostInstallFeaturesSelected);
            Assert.All(manager.PostInstallFeaturesAvailable, feature => Assert.False(feature.IsSelected));
            Assert.Equal(ReturnStatusType.Success, manager.Install());
            // With only the critical PDUs installed, no reboot is needed.
            Assert.False(manager.IsRebootNeeded);
        }

        [Fact]
        public void RecommendedSelectionBringsSelectedPostInstallFeaturesBack()
        {
            CSI.PDUManager manager = Initialized();
            // Post-install choices are cleared first, so anything that comes back was brought back
            // by the install selection.
            manager.PostInstallFeaturesSelected = new List<CustomerVisibleFeature>();

            manager.InstallFeaturesSelected = new List<CustomerVisibleFeature> { manager.InstallFeaturesAvailable[0] };
            // Selecting only the print driver brings Toolbar back. Selecting everything then
            // appends ScanSoftware after it.
            Assert.Equal(new[] { "Toolbar" }, Names(manager.PostInstallFeaturesSelected));

            manager.InstallFeaturesSelected = manager.InstallFeaturesAvailable.ToList();
            Assert.Equal(new[] { "Toolbar", "ScanSoftware" }, Names(manager.PostInstallFeaturesSelected));
            Assert.Equal(ReturnStatusType.Success, manager.Install());
            Assert.True(manager.IsRebootNeeded);
        }

        [Fact]
        public void PhasesSucceed_RelayStepEvents_AndMoveThePercentages()
        {
            CSI.PDUManager manager = Initialized();
            List<StatusEventType> events = new List<StatusEventType>();
            List<int> installPercents = new List<int>();
            // Records the install percentage at every status event, whatever phase raised it.
            manager.StatusEvent += (sender, e) =>
            {
                events.Add(((StatusEventData)e).EventType);
                installPercents.Add(manager.InstallPercentComplete);
            };

            Assert.Equal(ReturnStatusType.Success, manager.PrepareToInstall());
            Assert.Equal(100, manager.PrepareToInstallPercentComplete);
            Assert.Equal(ReturnStatusType.Success, manager.Install());
            // Six events in all: the three from PrepareToInstall come while the install percentage
            // is still 0, then Install moves it to 33, 66 and 100.
            Assert.Equal(new[] { 0, 0, 0, 33, 66, 100 }, installPercents);
            Assert.Equal(ReturnStatusType.Success, manager.PostInstall());
            Assert.Equal(ReturnStatusType.Success, manager.Cleanup());
            Assert.Equal(100, manager.CleanupPercentComplete);
            Assert.Equal(ReturnStatusType.Success, manager.Uninstall());
            Assert.Equal(100, manager.UninstallPercentComplete);

            // Step events are passed on one per step, three each from PrepareToInstall and
            // Uninstall.
            Assert.Equal(3, events.Count(type => type == StatusEventType.PrepareToInstallComplete));
            Assert.Equal(3, events.Count(type => type == StatusEventType.UninstallComplete));
            Assert.True(manager.IncludeToolbar);
            Assert.True(manager.IsRebootNeeded);
            Assert.Equal("Model 100", manager.PrintDriverModelName);
            // With no network printer set, the model comes from the engines and the port from
            // PrinterPort.
            Assert.Equal("Model 100 (USB001)", manager.PrinterFriendlyName);
        }

        [Fact]
        public void UninstallUSBSOWPrinterRemovesOnlyAPrinterAnEngineHolds()
        {
            CSI.PDUManager manager = Initialized();
            // Before Install, no engine holds a printer, so even the current port fails.
            Assert.Equal(ReturnStatusType.Failure, manager.UninstallUSBSOWPrinter("USB001"));

            manager.Install();

            Assert.Equal(ReturnStatusType.Failure, manager.UninstallUSBSOWPrinter("USB002"));
            Assert.Equal(ReturnStatusType.Success, manager.UninstallUSBSOWPrinter("USB001"));
            // A second removal fails because the first one released the printer.
            Assert.Equal(ReturnStatusType.Failure, manager.UninstallUSBSOWPrinter("USB001"));
        }

        [Fact]
        public void InstallUsesTheNetworkPrinter_AndPassesThePortToTheSecondPass()
        {
            CSI.PDUManager manager = Initialized();
            manager.NetworkPrinter = new Installer_NetworkPrinter { ModelName = "Model 200" };
            // The network printer's model and the new port both reach the friendly name.
            manager.PrinterPort = new Installer_NetworkPrinterPort { PortName = "IP_192.0.2.11" };

            Assert.Equal(ReturnStatusType.Success, manager.Install());
            Assert.Equal("Model 200 (IP_192.0.2.11)", manager.PrinterFriendlyName);
        }

        [Fact]
        public void ToolbarFeaturesAreRemoved_WhenNoEngineIncludesTheToolbar()
        {
            // Unselecting the toolbar item in config leaves no engine that includes the toolbar.
            CSI.PDUManager manager = Initialized(config => config.Replace("IsSelected=\"true\" IsToolbar=\"true\"", "IsSelected=\"false\" IsToolbar=\"true\""));

            // The toolbar state and the post-install list are checked after PrepareToInstall.
            manager.PrepareToInstall();

            Assert.False(manager.IncludeToolbar);
            Assert.Equal(new[] { "ScanSoftware" }, Names(manager.PostInstallFeaturesAvailable));
        }

        [Fact]
        public void UpdateLocStringsFollowsTheNewStringTable_InAllFourLists()
        {
            CSI.PDUManager manager = Initialized();

            m_installer.Graph.Strings.NewLocale = "fr-fr";
            // All four lists pick up the new names, including the copies in the selected lists.
            manager.UpdateLocStrings();

            Assert.Equal("Logiciel de numérisation", manager.InstallFeaturesAvailable[1].LocalizedName);
            Assert.Equal("Logiciel de numérisation", manager.InstallFeaturesSelected[1].LocalizedName);
            Assert.Equal("Barre d'outils", manager.PostInstallFeaturesAvailable[1].LocalizedName);
            Assert.Equal("Barre d'outils", manager.PostInstallFeaturesSelected[1].LocalizedName);
        }

        [Fact]
        public void InstallWithNoPortFails_SetsTheInstallError_AndClampsThePercentage()
        {
            CSI.PDUManager manager = Initialized();
            // With no port, Install fails partway.
            manager.PrinterPort = null;

            Assert.Equal(ReturnStatusType.Failure, manager.Install());
            // The percentage stays at 5 after the failure, and the install error title and text
            // are set.
            Assert.Equal(5, manager.InstallPercentComplete);
            Assert.Equal("The printer software could not be installed", m_installer.Graph.UserErrors.GetErrorTitle());
            Assert.Equal(new[] { "Click Cancel to close the installer." }, m_installer.Graph.UserErrors.GetErrorStrings());

            manager.PrinterPort = new Installer_NetworkPrinterPort { PortName = "USB001" };
            manager.Install();
            manager.Install();
            // Two installs in a row end at 100, not beyond.
            Assert.Equal(100, manager.InstallPercentComplete);
        }
    }
}
