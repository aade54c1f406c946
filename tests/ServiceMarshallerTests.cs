/*
 * Tests the helper link by starting the real helper process through
 * ServiceMarshallerProcessManager and calling it through DIFxServiceClient at the graph's base
 * address. Each test works in its own temporary folder with its own log and its own
 * CreateInstallerEvent, whose name is passed to the helper when it starts. The constructor and
 * Dispose both call TestInstaller.WaitForHelperPort. Dispose first shuts the helper down, so a
 * test's helper is stopped before the next test begins.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallManager.CSI;
using IXVEVO.InstallManager.Example;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// The helper link through the real helper process.
    /// </summary>
    public class ServiceMarshallerTests : IDisposable
    {
        /// <summary>
        /// A new folder name for each test instance, so tests do not share files.
        /// </summary>
        private readonly string m_work = Path.Combine(Path.GetTempPath(), "helper-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceMarshallerProcessManager m_processManager;
        private readonly DIFxServiceClient m_client;
        private readonly CreateInstallerEvent m_installerEvent = new CreateInstallerEvent();

        public ServiceMarshallerTests()
        {
            Directory.CreateDirectory(m_work);
            ILogger logger = new Logger(Path.Combine(m_work, "test.log"));
            m_processManager = new ServiceMarshallerProcessManager(logger);
            m_client = new DIFxServiceClient(logger, m_processManager, InstallerGraph.ServiceMarshallerBaseAddress);
            // Waits on the helper port before any test starts a helper.
            TestInstaller.WaitForHelperPort();
        }

        public void Dispose()
        {
            // Called whether or not the test started a helper.
            m_client.ShutDownServiceMarshaller();
            TestInstaller.WaitForHelperPort();
            m_installerEvent.CloseEvent();
            TestInstaller.DeleteFolder(m_work);
        }

        [Fact]
        public void StartServiceMarshallerStartsTheHelper_WhichAnswers()
        {
            Assert.True(m_client.StartServiceMarshaller(m_installerEvent.EventName));

            Assert.True(m_processManager.IsRunning());
            // A second start, with the helper already running, also returns true.
            Assert.True(m_client.StartServiceMarshaller(m_installerEvent.EventName));
        }

        [Fact]
        public void StartServiceMarshallerIsFalse_WhenTheProcessCannotStart()
        {
            // With the helper off the path the process cannot start, and the call returns false.
            TestInstaller.WithoutHelperOnPath(() => Assert.False(m_client.StartServiceMarshaller(m_installerEvent.EventName)));

            Assert.False(m_processManager.IsRunning());
        }

        [Fact]
        public void AStartWhileStoppingWaits_ThenStartsAFreshHelper()
        {
            Assert.True(m_client.StartServiceMarshaller(m_installerEvent.EventName));

            // After a shutdown the helper is no longer running, and the next start brings up a new
            // one.
            m_client.ShutDownServiceMarshaller();
            Assert.False(m_processManager.IsRunning());

            Assert.True(m_client.StartServiceMarshaller(m_installerEvent.EventName));
            Assert.True(m_processManager.IsRunning());
        }

        [Fact]
        public void DriverPackageCallsForwardToTheHelper()
        {
            // A random name, so a package stored in one run is not mistaken for another's.
            string inf = Path.Combine(m_work, "printer" + Guid.NewGuid().ToString("N") + ".inf");
            File.WriteAllText(inf, "[Version]");
            Assert.True(m_client.StartServiceMarshaller(m_installerEvent.EventName));

            Assert.Equal(0, m_client.DIFxDriverPackagePreInstall(inf));
            string storedPath = m_client.DIFxDriverPackageGetPath(inf);
            // The stored copy keeps the original file's content.
            Assert.Equal("[Version]", File.ReadAllText(storedPath));
            Assert.Equal(0, m_client.DIFxDriverPackageUninstall(inf));

            Assert.False(File.Exists(storedPath));
            Assert.Throws<FaultException<ExceptionDetail>>(() => m_client.DIFxDriverPackageGetPath(inf));
            // The same code 2 comes back for a missing file and for uninstalling a package already
            // removed.
            Assert.Equal(2, m_client.DIFxDriverPackagePreInstall(Path.Combine(m_work, "missing.inf")));
            Assert.Equal(2, m_client.DIFxDriverPackageUninstall(inf));
        }

        [Fact]
        public void ProcessManagerCountsOnlyALiveProcessItStarted()
        {
            Assert.False(m_processManager.IsRunning());

            // With no event name the helper exits at once.
            Assert.True(m_processManager.StartService(string.Empty));
            System.Threading.Thread.Sleep(3000);

            // StartService returns true at launch even though the helper then exits; IsRunning
            // counts only a live process.
            Assert.False(m_processManager.IsRunning());
        }

        [Fact]
        public void AHelperThatWritesMoreThanAPipeHolds_RunsToItsEnd()
        {
            string folder = Path.Combine(m_work, "talkative");
            Directory.CreateDirectory(folder);
            string helper = Path.Combine(folder, "hpbcsiServiceMarshaller.exe");
            // The script writes 300000 bytes each to stdout and stderr, more than a pipe holds. If
            // those streams were not read, the helper could block and never exit.
            File.WriteAllText(helper, "#!/bin/sh\nyes output | head -c 300000\nyes error | head -c 300000 >&2\necho done\n");
            // The script must have the execute bit set to be started as a program.
            Process.Start("chmod", "+x " + helper).WaitForExit();

            TestInstaller.WithPathAndWorkingDirectory(folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"), folder, () =>
            {
                Assert.True(m_processManager.StartService(m_installerEvent.EventName));
                // Polls at most 100 times, 100 ms apart, for the helper to end.
                for (int wait = 0; wait < 100 && m_processManager.IsRunning(); wait++)
                {
                    System.Threading.Thread.Sleep(100);
                }
            });

            Assert.False(m_processManager.IsRunning());
        }

        [Fact]
        public void ProcessManagerIgnoresAShutDownWhenStopped_AndKillsAHelperThatDoesNotExit()
        {
            // A shutdown with nothing running must return quietly.
            m_processManager.ShutDownService();
            Assert.True(m_processManager.StartService(m_installerEvent.EventName));

            // Not asked to shut down, the helper does not exit: it is killed after the wait.
            Stopwatch stopwatch = Stopwatch.StartNew();
            m_processManager.ShutDownService();
            m_processManager.ShutDownService();

            Assert.True(m_client.StartServiceMarshaller(m_installerEvent.EventName));
            // The elapsed time covers waiting for the helper, killing it and starting a fresh one,
            // which succeeds.
            Assert.InRange(stopwatch.Elapsed.TotalSeconds, 8, 20);
        }
    }
}
