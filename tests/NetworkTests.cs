/*
 * Tests the install manager's network side: device discovery with model filters, the address and
 * hostname checks, building the network print path, network installs, wireless association and the
 * WPS search. xUnit builds a new class instance for each test, so each test gets its own
 * TestInstaller, and the constructor asserts that the manager's Initialize succeeds before the
 * test body runs. Dispose releases that installer. Asynchronous jobs go through
 * TestInstaller.RunStep, which is given a way to subscribe to the job's completion event and the
 * call that starts the job, and hands back the completion data. Discover wraps RunStep for
 * discovery and then reads the discovered list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// InstallManager's network, wireless and WPS jobs, through the example's object graph.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Holds the example object graph for this one test only.
        /// </summary>
        private readonly TestInstaller m_installer;
        private readonly CSI.InstallManager m_manager;

        public NetworkTests()
        {
            m_installer = new TestInstaller();
            m_manager = m_installer.Manager;
            // A failed Initialize fails the test while it is being constructed, before its body
            // runs.
            Assert.Equal(ReturnStatusType.Success, m_manager.Initialize());
        }

        public void Dispose()
        {
            m_installer.Dispose();
        }

        /// <summary>
        /// Runs one network discovery for the given model filter and, once RunStep returns, reads
        /// the manager's discovered list. The second argument stays empty and the discovery type
        /// stays Network in every test here.
        /// </summary>
        private List<Installer_NetworkPrinter> Discover(string models)
        {
            TestInstaller.RunStep(handler => m_manager.NetworkDeviceDiscoveryComplete += handler,
                () => m_manager.StartNetworkDeviceDiscovery(models, string.Empty, DeviceDiscoveryType.Network), ReturnStatusType.Success);
            return m_manager.GetDiscoveredNetworkDevices();
        }

        private static IEnumerable<string> Models(List<Installer_NetworkPrinter> printers)
        {
            // Assert.Equal compares this sequence element by element, so the order of the printers
            // matters.
            return printers.Select(printer => printer.ModelName);
        }

        [Fact]
        public void DiscoveryFindsThePrintersOfTheModelFilter_AndReportsProgress()
        {
            List<StatusEventData> progress = new List<StatusEventData>();
            // The cast assumes every StatusEvent here carries StatusEventData. Reports are kept in
            // the order they arrive, so the percentages can be compared as a sequence.
            m_manager.StatusEvent += (sender, e) => progress.Add((StatusEventData)e);

            List<Installer_NetworkPrinter> printers = Discover(m_manager.NetworkModelFilter);

            Assert.Equal(new[] { "Model 100", "Model 200" }, Models(printers));
            // There are three reports, and the unfiltered discovery below finds three printers:
            // 100·1/3 with the fraction dropped gives 33, and 100·2/3 gives 66.
            Assert.Equal(new[] { 33, 66, 100 }, progress.Select(data => data.Progress));
            Assert.True(m_manager.IsNetworkDeviceDiscoveryDone);
            Assert.Equal(100, m_manager.NetworkDeviceDiscoveryPercentComplete);
            // An empty filter returns all three printers, and a second discovery on the same
            // manager is allowed.
            Assert.Equal(3, Discover(string.Empty).Count);
        }

        [Fact]
        public void NewerDevicesAreThoseNotInTheFirstSnapshot()
        {
            // Before any discovery there is no first snapshot to compare with, so nothing counts
            // as newer.
            Assert.Empty(m_manager.GetNewerNetworkDevices());

            // This first discovery, filtered to a single model, becomes the snapshot that later
            // results are compared with.
            Assert.Equal(new[] { "Model 100" }, Models(Discover("Model 100")));
            Discover(m_manager.NetworkModelFilter);

            // Only the printer missing from the first snapshot is reported, even though the second
            // discovery finds Model 100 again.
            Assert.Equal(new[] { "Model 200" }, Models(m_manager.GetNewerNetworkDevices()));
        }

        [Fact]
        public void StopNetworkDeviceDiscoveryEndsItWithTheCompletionEvent()
        {
            // Stop is called right after Start, inside the start call. The completion event must
            // still come, and it must carry Success.
            CompletionEventData completion = TestInstaller.RunStep(handler => m_manager.NetworkDeviceDiscoveryComplete += handler, () =>
            {
                m_manager.StartNetworkDeviceDiscovery(string.Empty, string.Empty, DeviceDiscoveryType.Network);
                return m_manager.StopNetworkDeviceDiscovery();
            }, ReturnStatusType.Success);

            Assert.Equal(ReturnStatusType.Success, completion.Status);
            Assert.True(m_manager.LastDeviceDiscoveryStopped);
            Assert.True(m_manager.IsNetworkDeviceDiscoveryDone);
            // A discovery stopped early finds fewer than the three printers a full run finds. The
            // exact count depends on timing, so only this bound is checked.
            Assert.True(m_manager.GetDiscoveredNetworkDevices().Count < 3);
        }

        [Fact]
        public void GetIPv6AddressesFillsTheGivenPrinter()
        {
            Installer_NetworkPrinter printer = Discover("Model 200")[0];
            // Discovery leaves IPv6Addresses null; they are filled only on request.
            Assert.Null(printer.IPv6Addresses);

            // The addresses are written into the printer object that was passed in, not returned.
            Assert.Equal(ReturnStatusType.Success, m_manager.GetIPv6Addresses(printer));

            Assert.Equal(new[] { "2001:db8::11", "2001:db8::1:11" }, printer.IPv6Addresses);
            // A hardware address unknown to the example network gives Failure.
            Assert.Equal(ReturnStatusType.Failure, m_manager.GetIPv6Addresses(new Installer_NetworkPrinter { HardwareAddress = "00:00:5E:00:53:99" }));
        }

        [Fact]
        public void AddressChecksAcceptOnlyWellFormedAddressesOfKnownPrinters()
        {
            Assert.True(m_manager.IsValidIPAddress("192.0.2.10"));
            Assert.False(m_manager.IsValidIPAddress("192.0.2"));
            Assert.False(m_manager.IsValidIPAddress("192.0.2.99"));

            // The upper-case hex and the written-out zero group are still accepted. The triple
            // colon is malformed, and ::99 is well formed but belongs to no printer.
            Assert.True(m_manager.IsValidIPv6Address("2001:DB8:0::10"));
            Assert.False(m_manager.IsValidIPv6Address("2001:db8:::10"));
            Assert.False(m_manager.IsValidIPv6Address("2001:db8::99"));

            // The hostname check ignores case. The underscore and the ! make the second name
            // malformed, and printer-three matches no known printer.
            Assert.True(m_manager.IsValidIPHostname("Printer-One"));
            Assert.False(m_manager.IsValidIPHostname("printer_one!"));
            Assert.False(m_manager.IsValidIPHostname("printer-three"));

            // Dashes are accepted as separators as well as colons. Five groups are malformed.
            Assert.True(m_manager.IsValidMACAddress("00-00-5E-00-53-10"));
            Assert.False(m_manager.IsValidMACAddress("00:00:5E:00:53"));
            Assert.False(m_manager.IsValidMACAddress("00:00:5E:00:53:99"));
        }

        [Fact]
        public void BuildNetworkPrintPathNamesThePortAfterTheAddress()
        {
            // With only a host name set, the port is named IP_ followed by that host name.
            Assert.Equal(ReturnStatusType.Success, m_manager.BuildNetworkPrintPath(new Installer_NetworkPrinter { HostName = "printer-two" }));
            Assert.Equal("IP_printer-two", m_manager.CurrentNetworkPrinterPort.PortName);

            // A printer with no address fails with FinishFailError and leaves the PDU manager's
            // earlier port as it was.
            Assert.Equal(ReturnStatusType.FinishFailError, m_manager.BuildNetworkPrintPath(new Installer_NetworkPrinter()));
            Assert.Equal("IP_printer-two", m_installer.Graph.PDUManager.PrinterPort.PortName);
        }

        [Fact]
        public void InstallOverTheNetwork_TakesTheDomainFromDiscovery_AndRecordsThePrinter()
        {
            Discover(m_manager.NetworkModelFilter);
            // The install data file written below records this choice as Connection=Network.
            m_manager.ConnectionSelection = DeviceConnectionType.Network;
            // The printer is built by hand with no domain, so the domain asserted below must come
            // from the discovered printers.
            Installer_NetworkPrinter printer = new Installer_NetworkPrinter { ModelName = "Model 200", IPv4Address = "192.0.2.11" };

            Assert.Equal(ReturnStatusType.Success, m_manager.Install(false, printer));
            Assert.Equal(ReturnStatusType.Success, m_manager.FinishInstall(false));

            Assert.Equal("example.org", printer.DomainName);
            // The friendly name is the model name followed by the port name in parentheses.
            Assert.Equal("Model 200 (IP_192.0.2.11)", m_installer.Graph.PDUManager.PrinterFriendlyName);
            // FinishInstall wrote the install data file as key=value lines. The NetworkPrinter
            // line is matched only by its prefix, because more text follows the address.
            string[] installData = File.ReadAllLines(m_installer.Graph.InstallDataPath);
            Assert.Contains("PrintDriverModelName=NETWORKprintDriverModelName", installData);
            Assert.Contains("Connection=Network", installData);
            Assert.Contains(installData, line => line.StartsWith("NetworkPrinter=Model 200 192.0.2.11", StringComparison.Ordinal));
        }

        [Fact]
        public void InstallOverTheNetworkOnItsOwnThread_UsesTheManuallySetPortUntilThePrintPathIsBuilt()
        {
            Installer_NetworkPrinter printer = Discover("Model 100")[0];
            // The manual port is set first. After the install the PDU manager holds the port built
            // from the printer's address instead.
            m_manager.ManuallySetPrinterPort = new Installer_NetworkPrinterPort { PortName = "MANUAL" };

            // With true, Install runs on its own thread, so the result is read from the
            // InstallComplete data.
            CompletionEventData completion = TestInstaller.RunStep(handler => m_manager.InstallComplete += handler, () => m_manager.Install(true, printer));

            Assert.Equal(ReturnStatusType.Success, completion.Status);
            Assert.Equal(100, m_manager.InstallPercentComplete);
            Assert.Equal("IP_192.0.2.10", m_installer.Graph.PDUManager.PrinterPort.PortName);
            Assert.Equal("example.com", printer.DomainName);
        }

        [Fact]
        public void FirewallAndAddressFamiliesAreReported()
        {
            // The example reports the firewall as on. The two address-family flags follow the
            // operating system's own support.
            Assert.True(m_manager.IsFireWallEnabled);
            Assert.Equal(Socket.OSSupportsIPv4, m_manager.IsIPv4Available);
            Assert.Equal(Socket.OSSupportsIPv6, m_manager.IsIPv6Available);
        }

        [Fact]
        public void WirelessSetupJoinsTheNetwork_OnlyWithItsPassphrase()
        {
            Assert.True(m_manager.DoesDeviceHaveWireless);
            Assert.False(m_manager.IsEthernetCableConnected);
            // Before the radio is turned on, no networks are listed.
            Assert.Empty(m_manager.GetDiscoveredWifiNetworks());

            Assert.Equal(ReturnStatusType.Success, m_manager.TurnOnRadio());
            List<WiFiNetworkArchitecture> networks = m_manager.GetDiscoveredWifiNetworks();
            Assert.Equal(new[] { "HomeNetwork", "Office" }, networks.Select(network => network.SSID));
            // Discovered networks carry no passphrase, so the caller must supply one to associate.
            Assert.All(networks, network => Assert.Null(network.Passphrase));
            Assert.Single(m_manager.GetWifiNetworksWithSSID("Office"));
            Assert.Equal(new[] { "VSA-A", "VSA-B" }, m_manager.GetVSACodes().Select(code => code.Code));
            Assert.Equal("00:00:5E:00:53:01", m_manager.GetDeviceNetworkAttributes().HardwareAddress);

            // A wrong passphrase fails and leaves the device unassociated; only the right one
            // joins the network.
            Assert.Equal(ReturnStatusType.Failure, m_manager.AssociateWithANetwork(new WiFiNetworkArchitecture { SSID = "HomeNetwork", Passphrase = "wrong" }));
            Assert.False(m_manager.IsDeviceAssociatedWithWifiNetwork);
            Assert.Equal(ReturnStatusType.Success, m_manager.AssociateWithANetwork(new WiFiNetworkArchitecture { SSID = "HomeNetwork", Passphrase = "correct horse battery" }));
            Assert.True(m_manager.IsDeviceAssociatedWithWifiNetwork);

            // SetCurrentWiFiNetwork makes the network the device has just joined the current one.
            m_manager.SetCurrentWiFiNetwork();
            Assert.Equal("HomeNetwork", m_manager.CurrentWiFiNetwork.SSID);
        }

        [Fact]
        public void WPSSearchReportsElapsedTime_CancelsWithinTheBuffer_AndStopsAtTheTimeout()
        {
            // The status handler may run on the search's thread while the test also touches this
            // list, so additions are locked.
            List<int> elapsed = new List<int>();
            m_manager.StatusEvent += (sender, e) =>
            {
                StatusEventData data = (StatusEventData)e;
                if (data.EventType == StatusEventType.WPSProgress)
                {
                    lock (elapsed)
                    {
                        elapsed.Add(data.Progress);
                    }
                }
            };

            TestInstaller.RunStep(handler => m_manager.NetworkDeviceDiscoveryComplete += handler, () =>
            {
                // The elapsed values reported below rise in steps of the second argument up to the
                // first: 100, 200, and so on to 600.
                m_manager.StartWPSSearch(600, 100, 200);
                // Starting the search marks the connection as trying wireless at once.
                Assert.True(m_manager.ConnectionState.HasState(ConnectionStatusType.TRY_WIRELESS));
                return ReturnStatusType.Success;
            }, ReturnStatusType.Success);
            // Gives the search time to run out. The assertions below read the state the search
            // leaves behind.
            Thread.Sleep(1500);

            Assert.Equal(new[] { 100, 200, 300, 400, 500, 600 }, elapsed);
            // When the search ends, the state holds WPS_CANCEL and no longer holds TRY_WIRELESS.
            // The discovered list holds the two models the network filter finds.
            Assert.True(m_manager.ConnectionState.HasState(ConnectionStatusType.WPS_CANCEL));
            Assert.False(m_manager.ConnectionState.HasState(ConnectionStatusType.TRY_WIRELESS));
            Assert.Equal(new[] { "Model 100", "Model 200" }, Models(m_manager.GetDiscoveredNetworkDevices()));
        }

        [Fact]
        public void StopWPSSearchCancelsIt()
        {
            // A long search stopped at once ends in the same connection state as one that ran out.
            m_manager.StartWPSSearch(60000, 100, 1000);
            m_manager.StopWPSSearch();

            Assert.True(m_manager.ConnectionState.HasState(ConnectionStatusType.WPS_CANCEL));
            Assert.False(m_manager.ConnectionState.HasState(ConnectionStatusType.TRY_WIRELESS));
        }
    }
}
