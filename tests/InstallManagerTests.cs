/*
 * Drives InstallManager through a USB install. Each test builds a TestInstaller, sometimes editing
 * its installer config or devices text by plain string or regex replacement, then calls Initialize
 * and the install steps in turn. A step called with true is awaited through TestInstaller.RunStep,
 * which registers a handler on the step's completion event, runs the call and returns that event's
 * CompletionEventData. A step called with false is checked by its return value. A replacement
 * whose target text is absent leaves the config unchanged, so an edit only works while its target
 * text stays exactly as written, attribute order and spacing included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// InstallManager's steps over USB, through the example's object graph and the real helper.
    /// </summary>
    public class InstallManagerTests
    {
        /// <summary>
        /// This names the SystemConditionItem called Unix. Put into a condition list, it makes that
        /// list match wherever SystemChecksManager finds the item's Platform equal to
        /// Environment.OSVersion.Platform, ignoring case, and the OS version at or above the item's
        /// MinimumVersion.
        /// </summary>
        private const string UnixCondition = "<string>Unix</string>";

        /// <summary>
        /// Builds an installer with an optional config edit, no devices edit and the given
        /// arguments, and asserts that Initialize succeeds. If an edit breaks start-up, the test
        /// stops here rather than at a later step.
        /// </summary>
        private static TestInstaller Initialized(Func<string, string> editConfig = null, params string[] args)
        {
            TestInstaller installer = new TestInstaller(editConfig, null, args);
            Assert.Equal(ReturnStatusType.Success, installer.Manager.Initialize());
            return installer;
        }

        [Fact]
        public void InitializeStartsBothManagersAndTheHelper_WithTheHardwareFirstOptions()
        {
            // The arguments ask for a hardware-first install on port USB007 with DebugLogging. The
            // checks before Initialize show that these getters need Initialize first.
            using (TestInstaller installer = new TestInstaller(null, null, "/HWFirst=true", "/HWFirstPort=USB007", "/NetworkLogger=DebugLogging"))
            {
                CSI.InstallManager manager = installer.Manager;
                // Assert.Throws in xUnit checks the exact exception type, so Exception here and
                // ApplicationException below must be exactly what each getter throws, not a
                // subclass.
                Assert.Throws<Exception>(() => manager.InstallFeaturesAvailable);
                Assert.Throws<ApplicationException>(() => manager.NetworkModelFilter);

                Assert.Equal(ReturnStatusType.Success, manager.Initialize());

                Assert.True(manager.IsInitialized);
                Assert.True(installer.Graph.ProcessManager.IsRunning());
                Assert.True(manager.ConnectionState.HasState(ConnectionStatusType.INITIALIZE));
                // The network model filter holds the product's model names joined by a vertical
                // bar.
                Assert.Equal("Model 100|Model 200", manager.NetworkModelFilter);
                Assert.Contains("logging level DebugLogging", File.ReadAllText(Path.Combine(installer.Work, "installer.log")));
                Assert.True(manager.IsHWFirst);
                Assert.Equal(DeviceConnectionType.USB, manager.ConnectionSelection);
                // The /HWFirstPort value becomes the connection manager's USB port. Tests without
                // this argument see USB001 instead.
                Assert.Equal("USB007", installer.Graph.ConnectionManager.CurrentPrinterUSBPortName);
                Assert.Equal(new List<DeviceConnectionType> { DeviceConnectionType.USB, DeviceConnectionType.Network }, manager.ConnectionsSupported);
            }
        }

        [Fact]
        public void InitializeFails_WhenNeitherManagerSucceeds_OrTheHelperCannotStart()
        {
            // An unreadable devices text makes Initialize return FinishFailError and leaves
            // IsInitialized false.
            using (TestInstaller installer = new TestInstaller(null, devices => "not a devices file"))
            {
                Assert.Equal(ReturnStatusType.FinishFailError, installer.Manager.Initialize());
                Assert.False(installer.Manager.IsInitialized);
            }

            // Naming an engine class that does not exist still lets Initialize return Success.
            using (TestInstaller installer = new TestInstaller(config => config.Replace("StandInPDUEngine", "NoSuchEngine")))
            {
                Assert.Equal(ReturnStatusType.Success, installer.Manager.Initialize());
            }

            using (TestInstaller installer = new TestInstaller())
            {
                // Initialize gives FinishFailError when it runs inside WithoutHelperOnPath.
                TestInstaller.WithoutHelperOnPath(() => Assert.Equal(ReturnStatusType.FinishFailError, installer.Manager.Initialize()));
            }
        }

        [Fact]
        public void RunSystemChecksOnItsOwnThread_SupportsThisSystem_EachTimeItRuns()
        {
            using (TestInstaller installer = Initialized())
            {
                CSI.InstallManager manager = installer.Manager;
                // The second run shows that the checks can run again after completing, and still
                // report Success.
                CompletionEventData completion = TestInstaller.RunStep(handler => manager.SystemChecksComplete += handler, () => manager.RunSystemChecks(true));

                Assert.Equal(ReturnStatusType.Success, completion.Status);
                Assert.True(manager.IsSystemChecksComplete);
                Assert.Equal(100, manager.SystemChecksPercentComplete);

                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.SystemChecksComplete += handler, () => manager.RunSystemChecks(true)).Status);
            }
        }

        [Fact]
        public void AnErrorOnAStepsThread_EndsTheStepWithFinishFailError()
        {
            // In SystemChecksManager, an unparsable MinimumVersion makes new Version throw once an
            // item's name and platform both match, because the && checks stop early otherwise. On
            // the step's thread, that error reaches the test as FinishFailError in the completion
            // data, not as an exception.
            using (TestInstaller installer = Initialized(config => config.Replace("MinimumVersion=\"3.0\"", "MinimumVersion=\"three\"")))
            {
                CSI.InstallManager manager = installer.Manager;

                Assert.Equal(ReturnStatusType.FinishFailError, TestInstaller.RunStep(handler => manager.SystemChecksComplete += handler, () => manager.RunSystemChecks(true)).Status);
            }
        }

        [Fact]
        public void RunSystemChecksBlocksBeforeItSupports_ForcesAMinimumInstall_AndPassesWithNoConditions()
        {
            // A Unix block condition fails the checks even though the Unix item still supports
            // this system.
            using (TestInstaller installer = Initialized(config => config.Replace("<BlockCondtions />", "<BlockCondtions>" + UnixCondition + "</BlockCondtions>")))
            {
                Assert.Equal(ReturnStatusType.FinishFailError, installer.Manager.RunSystemChecks(false));
            }

            // A matching minimum-only condition still passes, but it forces a minimum install and
            // cuts the available and selected features down to PrintDriver.
            using (TestInstaller installer = Initialized(config => config.Replace("<MinimumOnlyConditions />", "<MinimumOnlyConditions>" + UnixCondition + "</MinimumOnlyConditions>")))
            {
                Assert.Equal(ReturnStatusType.Success, installer.Manager.RunSystemChecks(false));
                Assert.True(installer.Manager.IsForcedMinimumInstall);
                Assert.Equal(new[] { "PrintDriver" }, installer.Manager.InstallFeaturesAvailable.Select(feature => feature.Name));
                Assert.Equal(new[] { "PrintDriver" }, installer.Manager.InstallFeaturesSelected.Select(feature => feature.Name));
            }

            // Replace changes every Platform="Unix" attribute, so no supported item matches this
            // system any more and the checks fail.
            using (TestInstaller installer = Initialized(config => config.Replace("Platform=\"Unix\"", "Platform=\"MacOSX\"")))
            {
                Assert.Equal(ReturnStatusType.FinishFailError, installer.Manager.RunSystemChecks(false));
            }

            // Singleline lets .* span lines, and because it is greedy it removes everything from
            // the first opening tag to the last closing tag. With no items, each condition list in
            // SystemChecksManager matches nothing, and the step still passes.
            using (TestInstaller installer = Initialized(config => Regex.Replace(config, "<SystemConditionItems>.*</SystemConditionItems>", string.Empty, RegexOptions.Singleline)))
            {
                Assert.Equal(ReturnStatusType.Success, installer.Manager.RunSystemChecks(false));
            }
        }

        [Fact]
        public void EachStepOnItsOwnThread_OverUSB_CompletesAndRecordsTheInstall()
        {
            using (TestInstaller installer = Initialized())
            {
                CSI.InstallManager manager = installer.Manager;

                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.PrepareToInstallComplete += handler, () => manager.PrepareToInstall(true)).Status);
                Assert.True(manager.IsPrepareToInstallComplete);
                Assert.Equal(100, manager.PrepareToInstallPercentComplete);

                bool pnpStarted = false;
                manager.PnPConnectStart += (sender, e) => pnpStarted = true;
                // PnPConnectStart must fire before this step's completion event, for pnpStarted to
                // be true.
                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.PnPConnectComplete += handler, manager.ListenForPnPEvents, ReturnStatusType.Success).Status);
                Assert.True(pnpStarted && manager.IsPnPStarted && manager.IsPnPComplete);
                Assert.Equal(100, manager.PnPPercentComplete);

                // IsRebootNeeded becomes true only if some PDU that StandInPDUEngine actually
                // installs has NeedsReboot. That means a critical PDU on the critical pass, or a
                // selected one on the other pass.
                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.InstallComplete += handler, () => manager.Install(true, null)).Status);
                Assert.True(manager.IsInstallComplete);
                Assert.Equal(100, manager.InstallPercentComplete);
                Assert.True(manager.IsRebootNeeded);

                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.FinishInstallComplete += handler, () => manager.FinishInstall(true)).Status);
                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.PostInstallComplete += handler, () => manager.PostInstall(true)).Status);
                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.CleanupComplete += handler, () => manager.Cleanup(true)).Status);
                Assert.True(manager.IsFinishInstallComplete && manager.IsPostInstallComplete && manager.IsCleanupComplete);
                // The install data records the default port USB001. IsReLaunch is true after the
                // install and false again after Uninstall.
                Assert.True(manager.IsReLaunch);
                Assert.Contains("USBPortName=USB001", File.ReadAllLines(installer.Graph.InstallDataPath));

                Assert.Equal(ReturnStatusType.Success, TestInstaller.RunStep(handler => manager.UninstallComplete += handler, () => manager.Uninstall(true)).Status);
                Assert.True(manager.IsUninstallComplete);
                Assert.False(manager.IsReLaunch);
            }
        }

        [Fact]
        public void EachStepRunSynchronously_OverUSB_Succeeds()
        {
            using (TestInstaller installer = Initialized())
            {
                CSI.InstallManager manager = installer.Manager;

                Assert.Equal(ReturnStatusType.Success, manager.PrepareToInstall(false));
                TestInstaller.RunStep(handler => manager.PnPConnectComplete += handler, manager.ListenForPnPEvents, ReturnStatusType.Success);
                Assert.Equal(ReturnStatusType.Success, manager.Install(false, null));
                Assert.Equal(ReturnStatusType.Success, manager.FinishInstall(false));
                Assert.Equal(ReturnStatusType.Success, manager.PostInstall(false));
                Assert.Equal(ReturnStatusType.Success, manager.Cleanup(false));
                Assert.True(manager.IsInstallComplete && manager.IsFinishInstallComplete && manager.IsPostInstallComplete && manager.IsCleanupComplete);
                // StandInPDUEngine builds this on the critical pass. With no NetworkPrinter, the
                // model is ProductInfo.Models[0].DeviceModelName, "Model 100", and the port is
                // added in brackets: "Model 100 (USB001)".
                Assert.Contains("PrinterFriendlyName=Model 100 (USB001)", File.ReadAllLines(installer.Graph.InstallDataPath));
                Assert.Equal(ReturnStatusType.Success, manager.Uninstall(false));
                Assert.True(manager.IsUninstallComplete);
                // A synchronous Uninstall deletes the install data file.
                Assert.False(File.Exists(installer.Graph.InstallDataPath));
            }
        }

        [Fact]
        public void UninstallOnItsOwnThread_ReportsAnEngineThatFails_AsTheSynchronousOneDoes()
        {
            // This swaps in FailingUninstallEngine only for the engine entry with PDUTypeID 2. The
            // match needs both attributes in exactly this order and spacing.
            using (TestInstaller installer = Initialized(config => config.Replace("ClassName=\"StandInPDUEngine\" PDUTypeID=\"2\"", "ClassName=\"FailingUninstallEngine\" PDUTypeID=\"2\"")))
            {
                CSI.InstallManager manager = installer.Manager;

                // Both paths report the engine's Failure itself, not FinishFailError.
                Assert.Equal(ReturnStatusType.Failure, TestInstaller.RunStep(handler => manager.UninstallComplete += handler, () => manager.Uninstall(true)).Status);
                Assert.Equal(ReturnStatusType.Failure, manager.Uninstall(false));
            }
        }

        [Fact]
        public void CancelStopsARunningStep_WhichReportsCanceled()
        {
            using (TestInstaller installer = Initialized())
            using (ManualResetEvent gate = new ManualResetEvent(false))
            {
                CSI.InstallManager manager = installer.Manager;
                // Every StatusEvent handler call waits on the gate, so the running step stays held
                // until gate.Set.
                manager.StatusEvent += (sender, e) => gate.WaitOne();

                CompletionEventData completion = TestInstaller.RunStep(handler => manager.PrepareToInstallComplete += handler, () =>
                {
                    // The sleep gives the step time to reach the blocked handler before Cancel.
                    // Cancel's own Success only means the request was accepted; the step reports
                    // Canceled through its completion event.
                    ReturnStatusType started = manager.PrepareToInstall(true);
                    Thread.Sleep(300);
                    Assert.Equal(ReturnStatusType.Success, manager.Cancel());
                    return started;
                });

                // RunStep has already returned while the gate was still closed, so the step ended
                // without getting past the blocked handler. Set frees any handler still waiting
                // before the gate is disposed.
                gate.Set();
                Assert.Equal(ReturnStatusType.Canceled, completion.Status);
            }
        }

        [Fact]
        public void TheWatchdogAbortsAStepThatOutlivesItsTimeout()
        {
            // This cuts only PrepareToInstall's timeout from 600 to 1 second. The blocked handler
            // keeps the step running past it, so the step ends with FinishFailError and sets the
            // stopped-answering user error.
            using (TestInstaller installer = Initialized(config => config.Replace("<PrepareToInstallThreadTimeoutSeconds>600", "<PrepareToInstallThreadTimeoutSeconds>1")))
            using (ManualResetEvent gate = new ManualResetEvent(false))
            {
                CSI.InstallManager manager = installer.Manager;
                manager.StatusEvent += (sender, e) => gate.WaitOne();

                CompletionEventData completion = TestInstaller.RunStep(handler => manager.PrepareToInstallComplete += handler, () => manager.PrepareToInstall(true));

                gate.Set();
                Assert.Equal(ReturnStatusType.FinishFailError, completion.Status);
                Assert.Equal("The installer stopped answering", manager.GetUserErrorTitle());
                Assert.Equal(new[] { "Restart the computer and run the installer again." }, manager.GetUserErrors());
            }
        }

        [Fact]
        public void USBMembersSuppressPnP_LockTheConnectedPort_AndRemoveItsQueue()
        {
            using (TestInstaller installer = Initialized())
            {
                CSI.InstallManager manager = installer.Manager;
                Assert.True(manager.IsSupportedDeviceConnectedOnUSB());
                // ReLockPort fails while no port has been connected through PnP.
                Assert.Equal(ReturnStatusType.Failure, manager.ReLockPort());

                bool connected = false;
                manager.PnPConnectStart += (sender, e) => connected = true;
                Assert.Equal(ReturnStatusType.Success, manager.SuppressPnPEvents());
                manager.ListenForPnPEvents();
                // The 500 ms sleep is the only wait here, so a connection reported later than that
                // would go unseen.
                Thread.Sleep(500);
                Assert.False(connected);
                Assert.Equal(ReturnStatusType.Success, manager.StopListeningForPnPEvents());

                Assert.Equal(ReturnStatusType.Success, manager.UnSuppressPnPEvents());
                TestInstaller.RunStep(handler => manager.PnPConnectComplete += handler, manager.ListenForPnPEvents, ReturnStatusType.Success);
                // Install's result is not checked. It runs so that the engine holds a printer on
                // USB001 for the queue removal below.
                Assert.Equal(ReturnStatusType.Success, manager.ReLockPort());
                manager.Install(false, null);

                List<int> progress = new List<int>();
                manager.StatusEvent += (sender, e) => progress.Add(((StatusEventData)e).Progress);
                Assert.Equal(ReturnStatusType.Success, manager.UninstallUSBSOWPrintQueue());
                // Queue removal reports progress at 30, 60 and 90. Removing USB001 a second time
                // then fails, because StandInPDUEngine returns Failure for a port it no longer
                // holds.
                Assert.Equal(new[] { 30, 60, 90 }, progress);
                Assert.Equal(ReturnStatusType.Failure, installer.Graph.PDUManager.UninstallUSBSOWPrinter("USB001"));

                Assert.Equal(ReturnStatusType.Success, manager.RemoveAllUSBEndPoints());
                // After the endpoints are removed, ReLockPort fails again, as it did before a port
                // was connected.
                Assert.Equal(ReturnStatusType.Failure, manager.ReLockPort());
            }
        }

        [Fact]
        public void UserErrorsRebootLocaleAndHelpItems()
        {
            using (TestInstaller installer = Initialized())
            {
                CSI.InstallManager manager = installer.Manager;
                // GeneralWarning brings its own title and message, and ClearUserErrors removes
                // both.
                manager.SetUserError(UserError.GeneralWarning);
                Assert.True(manager.IsUserErrorPresent);
                Assert.Equal("Some software is not available", manager.GetUserErrorTitle());
                Assert.Equal(new[] { "Some software could not be found for this printer." }, manager.GetUserErrors());
                manager.ClearUserErrors();
                Assert.False(manager.IsUserErrorPresent);

                Assert.Equal(ReturnStatusType.Success, manager.RebootNow(5));
                string requests = Path.Combine(TestInstaller.Folder, "ShutDown.requests");
                // This polls for the requests file up to 50 times at 100 ms, about five seconds,
                // and fails on a slower write.
                for (int attempt = 0; attempt < 50 && !File.Exists(requests); attempt++)
                {
                    Thread.Sleep(100);
                }

                // The last request ends with /t 5, the delay that was passed to RebootNow.
                Assert.Equal("/r /d p:4:2 /t 5", File.ReadAllLines(requests).Last());

                // Changing CurrentLocale relocalizes the navigation pages, their launch items and
                // the features.
                manager.CurrentLocale = "fr-fr";
                Assert.Equal("fr-fr", manager.CurrentLocale);
                Assert.Equal("Bienvenue", manager.NavigationPages[0].LocalizedName);
                Assert.Equal("Lisez-moi", manager.NavigationPages[0].LaunchItems[0].LocalizedName);
                Assert.Equal("Pilote d'imprimante", manager.InstallFeaturesAvailable[0].LocalizedName);

                Assert.Equal("help/install.html", manager.GetHelpItem("STRHELPINSTALL").URL);
                // An unknown help key gives null rather than an exception.
                Assert.Null(manager.GetHelpItem("strNoSuchHelp"));
                Assert.Equal("7d1f2c4e-0b8a-4f36-9c55-3e2a6b9d0f11", manager.ProductInfo.InstanceID);
                Assert.Equal(900, manager.InstallationInfo.InstallThreadTimeoutSeconds);
                // SystemChecks lists the condition items in config order.
                Assert.Equal(new[] { "Windows10", "Unix" }, manager.SystemChecks.Select(item => item.Name));
            }
        }

        [Fact]
        public void UninstallOptionsComeFromTheCommandLine()
        {
            // These flags come from the arguments without Initialize being called, and they are
            // false when the arguments are absent.
            using (TestInstaller installer = new TestInstaller(null, null, "/uninstall", "/ForcedUninstall"))
            {
                Assert.True(installer.Manager.IsUninstall);
                Assert.True(installer.Manager.IsForcedUninstall);
            }

            using (TestInstaller installer = new TestInstaller())
            {
                Assert.False(installer.Manager.IsUninstall);
                Assert.False(installer.Manager.IsForcedUninstall);
            }
        }

        [Fact]
        public void InstallationInfoIsCheckedForItself_NotForTheProductInfo()
        {
            // With InstallationInfo removed, its getter throws ApplicationException. Removing only
            // ProductInfo leaves InstallationInfo readable.
            using (TestInstaller installer = new TestInstaller(config => Regex.Replace(config, "<InstallationInfo>.*</InstallationInfo>", string.Empty, RegexOptions.Singleline)))
            {
                Assert.Throws<ApplicationException>(() => installer.Manager.InstallationInfo);
            }

            using (TestInstaller installer = new TestInstaller(config => Regex.Replace(config, "<ProductInfo>.*</ProductInfo>", string.Empty, RegexOptions.Singleline)))
            {
                Assert.Equal(900, installer.Manager.InstallationInfo.InstallThreadTimeoutSeconds);
            }
        }

        [Fact]
        public void CleanupReportsThroughItsOwnEvent_WhenTheHelperCannotStart()
        {
            using (TestInstaller installer = Initialized())
            {
                CSI.InstallManager manager = installer.Manager;
                // Stopping the helper first means Cleanup must start it again. Inside
                // WithoutHelperOnPath that fails, and the failure comes through CleanupComplete
                // only, leaving IsUninstallComplete false.
                installer.Graph.ServiceClient.ShutDownServiceMarshaller();
                CompletionEventData completion = null;

                TestInstaller.WithoutHelperOnPath(() => completion = TestInstaller.RunStep(handler => manager.CleanupComplete += handler, () => manager.Cleanup(true), ReturnStatusType.FinishFailError));

                Assert.Equal(ReturnStatusType.FinishFailError, completion.Status);
                Assert.True(manager.IsCleanupComplete);
                Assert.False(manager.IsUninstallComplete);
            }
        }

        [Fact]
        public void ForcedMinimumInstallKeepsTheAvailableCriticalFeatures_InAListOfTheirOwn()
        {
            // Firmware is critical but has no IsSelected attribute, so XmlSerializer leaves it
            // false. It therefore appears among the available features, ahead of PrintDriver as in
            // the config, but not among the selected ones.
            const string firmware = "<InstallablePDU PDUName=\"Firmware\" IsCritical=\"true\" IsCustomerVisibleAtInstall=\"true\" />";
            using (TestInstaller installer = Initialized(config => config
                .Replace("<MinimumOnlyConditions />", "<MinimumOnlyConditions>" + UnixCondition + "</MinimumOnlyConditions>")
                .Replace("<InstallablePDU PDUName=\"PrintDriver\"", firmware + "<InstallablePDU PDUName=\"PrintDriver\"")))
            {
                CSI.InstallManager manager = installer.Manager;
                Assert.Equal(ReturnStatusType.Success, manager.RunSystemChecks(false));

                Assert.Equal(new[] { "Firmware", "PrintDriver" }, manager.InstallFeaturesAvailable.Select(feature => feature.Name));
                Assert.Equal(new[] { "PrintDriver" }, manager.InstallFeaturesSelected.Select(feature => feature.Name));
                // Available and selected are separate list objects, so changing one does not
                // change the other.
                Assert.NotSame(manager.InstallFeaturesAvailable, manager.InstallFeaturesSelected);
            }
        }
    }
}
