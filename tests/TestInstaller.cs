using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallManager.Example;
using IXVEVO.InstallTools.CSI;
using IXVEVO.PDUObjects.CSI;
using Xunit;

// Tests that start the helper share its one port, so no tests run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// The example's object graph over a fresh work folder, built from the example's config, devices file
    /// and string tables, or from copies a test edits. Disposing it stops the helper and waits for its port.
    /// </summary>
    public sealed class TestInstaller : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        static TestInstaller()
        {
            // The process manager starts the helper by its bare file name, found on PATH.
            Environment.SetEnvironmentVariable("PATH", Folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public TestInstaller(Func<string, string> editConfig = null, Func<string, string> editDevices = null, params string[] args)
        {
            Work = Path.Combine(Path.GetTempPath(), "installmanager-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Work);
            Graph = new InstallerGraph(Copy("InstallerConfig.xml", editConfig), Copy("devices.xml", editDevices), Path.Combine(Folder, "strings"), Work, new InstallOptions(args),
                container => container.RegisterType<IPDUEngine, FailingUninstallEngine>(typeof(FailingUninstallEngine).Name));
        }

        public string Work { get; private set; }
        public InstallerGraph Graph { get; private set; }

        public CSI.InstallManager Manager
        {
            get { return Graph.InstallManager; }
        }

        /// <summary>
        /// Starts a step, which must answer Working, and waits for its completion event.
        /// </summary>
        public static CompletionEventData RunStep(Action<EventHandler> subscribe, Func<ReturnStatusType> start, ReturnStatusType startStatus = ReturnStatusType.Working)
        {
            CompletionEventData completion = null;
            ManualResetEvent done = new ManualResetEvent(false);
            subscribe((sender, e) => { completion = (CompletionEventData)e; done.Set(); });

            Assert.Equal(startStatus, start());
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)), "no completion event");
            return completion;
        }

        /// <summary>
        /// Runs an action with neither PATH nor the working directory holding the helper, so that it cannot
        /// be started.
        /// </summary>
        public static void WithoutHelperOnPath(Action action)
        {
            WithPathAndWorkingDirectory("/nonexistent", Path.GetTempPath(), action);
        }

        /// <summary>
        /// Runs an action with another PATH and working directory, where the process manager looks for the helper.
        /// </summary>
        public static void WithPathAndWorkingDirectory(string newPath, string newWorkingDirectory, Action action)
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            string workingDirectory = Directory.GetCurrentDirectory();
            Environment.SetEnvironmentVariable("PATH", newPath);
            Directory.SetCurrentDirectory(newWorkingDirectory);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.SetCurrentDirectory(workingDirectory);
            }
        }

        public void Dispose()
        {
            Graph.ServiceClient.ShutDownServiceMarshaller();
            WaitForHelperPort();
            DeleteFolder(Work);
        }

        /// <summary>
        /// A process manager's watcher thread may still be logging there; such a folder is left behind.
        /// </summary>
        public static void DeleteFolder(string folder)
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        public static void WaitForHelperPort()
        {
            int port = new Uri(InstallerGraph.ServiceMarshallerBaseAddress).Port;
            for (int attempt = 0; attempt < 150; attempt++)
            {
                try
                {
                    TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private string Copy(string name, Func<string, string> edit)
        {
            string path = Path.Combine(Work, name);
            string text = File.ReadAllText(Path.Combine(Folder, name));
            File.WriteAllText(path, edit == null ? text : edit(text));
            return path;
        }
    }

    /// <summary>
    /// An engine whose uninstall fails; a test's config names it by its class name.
    /// </summary>
    public class FailingUninstallEngine : StandInPDUEngine
    {
        public FailingUninstallEngine(ILogger logger, IInstallerConfig installerConfig, IStringLookup stringLookup)
            : base(logger, installerConfig, stringLookup)
        {
        }

        public override ReturnStatusType Uninstall()
        {
            base.Uninstall();
            return ReturnStatusType.Failure;
        }
    }
}
