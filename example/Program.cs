/*
 * Runs the install manager from the command line through the same sequence a wizard would:
 * Initialize, system checks, then either Uninstall or PrepareToInstall, connection setup, Install,
 * FinishInstall, PostInstall and Cleanup. Each step is started with true, and WaitFor blocks on a
 * ManualResetEvent until the step's completion event arrives, but only if the start call returned
 * Working or Success. The status from that event, or the start call's own return, decides whether
 * the run goes on. The first status that is not Success ends the run. Main then prints any user
 * errors, cancels the manager after a failure once it is initialized, closes the named installer
 * event, and returns 0 or 1 as the exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallTools.CSI;

namespace IXVEVO.InstallManager.Example
{
    /// <summary>
    /// Drives the install manager as a wizard's host would: each step on its own thread, waiting for the
    /// step's completion event. Options: the installer's own (/Uninstall, /HWFirst=true, ...), and
    /// /Config=path and /Devices=path for another installer config or devices file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            InstallOptions options = new InstallOptions(args);
            // Where GetOption gives null for /Config or /Devices, the file of that name in the
            // program's folder is used, and the strings and work folders are always taken beside
            // the program.
            InstallerGraph graph = new InstallerGraph(
                options.GetOption("Config") ?? Path.Combine(folder, "InstallerConfig.xml"),
                options.GetOption("Devices") ?? Path.Combine(folder, "devices.xml"),
                Path.Combine(folder, "strings"), folder, options);
            CSI.InstallManager manager = graph.InstallManager;

            bool succeeded = Run(manager);

            if (manager.IsUserErrorPresent)
            {
                Console.WriteLine("User error: " + manager.GetUserErrorTitle());
                manager.GetUserErrors().ForEach(detail => Console.WriteLine("  " + detail));
            }

            // Cancel is only called for a manager that reports itself initialized, so a run that
            // stopped at Initialize does not reach it.
            if (!succeeded && manager.IsInitialized)
            {
                // As a wizard closed on a failed step: stops the helper and the device layer.
                manager.Cancel();
            }

            // CloseEvent nulls its handle after closing it, so it runs on both the success and
            // failure paths without a second close.
            graph.InstallerEvent.CloseEvent();
            Console.WriteLine(succeeded ? "Done." : "Stopped.");
            return succeeded ? 0 : 1;
        }

        private static bool Run(CSI.InstallManager manager)
        {
            ReturnStatusType status = manager.Initialize();
            Console.WriteLine("Initialize: " + status);
            if (status != ReturnStatusType.Success)
            {
                return false;
            }

            if (!Step("RunSystemChecks", manager.RunSystemChecks, handler => manager.SystemChecksComplete += handler))
            {
                // The system checks set no user error of their own; the wizard shows a general one.
                manager.SetUserError(CommonTools.CSI.UserError.GeneralError);
                return false;
            }

            // IsUninstall is read only after the system checks pass; the uninstall branch returns
            // there, so none of the install steps run.
            if (manager.IsUninstall)
            {
                return Step("Uninstall", manager.Uninstall, handler => manager.UninstallComplete += handler);
            }

            if (!Step("PrepareToInstall", manager.PrepareToInstall, handler => manager.PrepareToInstallComplete += handler))
            {
                return false;
            }

            PrintFeatures("Install features", manager.InstallFeaturesAvailable);
            PrintFeatures("Post-install features", manager.PostInstallFeaturesAvailable);

            Installer_NetworkPrinter printer = null;
            // A supported USB printer takes precedence: network discovery is then skipped and
            // printer stays null when it is passed to Install.
            if (manager.IsSupportedDeviceConnectedOnUSB())
            {
                manager.ConnectionSelection = DeviceConnectionType.USB;
                WaitFor(handler => manager.PnPConnectComplete += handler, () => manager.ListenForPnPEvents());
                // Listening stops once PnPConnectComplete has been handled, so later plug-and-play
                // events are not acted on.
                manager.StopListeningForPnPEvents();
                Console.WriteLine("USB printer connected (PnP " + manager.PnPPercentComplete + "%)");
            }
            else
            {
                manager.ConnectionSelection = DeviceConnectionType.Network;
                WaitFor(handler => manager.NetworkDeviceDiscoveryComplete += handler,
                    () => manager.StartNetworkDeviceDiscovery(manager.NetworkModelFilter, string.Empty, DeviceDiscoveryType.Network));
                List<Installer_NetworkPrinter> printers = manager.GetDiscoveredNetworkDevices();
                printers.ForEach(found => Console.WriteLine("Printer found: " + found.ModelName + " at " + found.IPv4Address + " (" + found.HostName + ")"));
                // An empty discovery result ends the run as a failure without setting a user
                // error, so Main prints only "Stopped.".
                if (printers.Count == 0)
                {
                    return false;
                }

                // With several printers found, the first one in discovery order is installed.
                printer = printers[0];
            }

            // The && chain stops at the first step that does not end in Success; for example, a
            // Warning from FinishInstall means PostInstall and Cleanup never start.
            return Step("Install", launch => manager.Install(launch, printer), handler => manager.InstallComplete += handler)
                && Step("FinishInstall", manager.FinishInstall, handler => manager.FinishInstallComplete += handler)
                && Step("PostInstall", manager.PostInstall, handler => manager.PostInstallComplete += handler)
                && Step("Cleanup", manager.Cleanup, handler => manager.CleanupComplete += handler);
        }

        /// <summary>
        /// Runs a step on its own thread and waits for its completion event.
        /// </summary>
        private static bool Step(string name, Func<bool, ReturnStatusType> step, Action<EventHandler> subscribe)
        {
            ReturnStatusType status = ReturnStatusType.None;
            // The completion handler copies the event's status; for example, a start returning
            // Working followed by an event carrying Warning gives Warning and false.
            ReturnStatusType started = WaitFor(subscribe, () => step(true), completion => status = completion.Status);
            // A start returning anything but Working replaces the event's status: Failure returns
            // at once without waiting, and a synchronous Success overrides whatever the event
            // carried.
            if (started != ReturnStatusType.Working)
            {
                status = started;
            }

            Console.WriteLine(name + ": " + status);
            return status == ReturnStatusType.Success;
        }

        private static ReturnStatusType WaitFor(Action<EventHandler> subscribe, Func<ReturnStatusType> start, Action<CompletionEventData> completed = null)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler is attached before start runs, so a completion raised before start
            // returns still sets the ManualResetEvent, which stays set until WaitOne reads it.
            subscribe((sender, e) =>
            {
                if (completed != null)
                {
                    completed((CompletionEventData)e);
                }

                done.Set();
            });

            ReturnStatusType started = start();
            // Only Working and Success mean a completion event is coming; any other return, such
            // as Failure or Canceled, comes back without blocking.
            if (started == ReturnStatusType.Working || started == ReturnStatusType.Success)
            {
                done.WaitOne();
            }

            return started;
        }

        private static void PrintFeatures(string title, List<CustomerVisibleFeature> features)
        {
            Console.WriteLine(title + ":");
            features.ForEach(feature => Console.WriteLine("  " + feature.LocalizedName + (feature.IsSelected ? " (selected)" : string.Empty) + (feature.IsCritical ? " (required)" : string.Empty)));
        }
    }
}
