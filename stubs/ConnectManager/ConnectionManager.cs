// Stand-in for the product's device layer (printers over USB and the network, plug and play, wireless setup,
// the firewall), which talks to real devices on Windows (not in this repository). It reads the devices file
// given to its constructor and answers from it; it never sends traffic to the addresses that file holds.
// Only IsIPv4Available and IsIPv6Available ask this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.ConnectManager.CSI
{
    public class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Time discovery takes to look at one network printer.
        /// </summary>
        private const int m_discoveryStepMilliseconds = 50;

        private static readonly Regex m_hostnamePattern = new Regex(@"^[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$");
        private static readonly Regex m_macPattern = new Regex(@"^[0-9A-Fa-f]{2}([:-]?[0-9A-Fa-f]{2}){5}$");

        private readonly ILogger m_logger;
        private readonly IInstallerConfig m_installerConfig;
        private readonly string m_devicesPath;
        private readonly object m_lock = new object();

        private DeviceList m_devices = new DeviceList();
        private List<DeviceModel> m_models = new List<DeviceModel>();
        private List<Installer_NetworkPrinter> m_discoveredDevices = new List<Installer_NetworkPrinter>();
        private Thread m_discoveryThread;
        private volatile bool m_stopDiscovery;
        private volatile bool m_isDeviceDiscoveryDone;
        private volatile int m_discoveryPercentComplete;
        private volatile int m_pnpPercentComplete;
        private volatile bool m_isListeningForPnP;
        private bool m_isPnPSuppressed;

        public ConnectionManager(ILogger logger, IInstallerConfig installerConfig, string devicesPath)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_devicesPath = devicesPath;
        }

        public event EventHandler StatusEvent;
        public event EventHandler PnPConnectStart;
        public event EventHandler PnPConnectComplete;
        public event EventHandler PnPDisconnect;
        public event EventHandler NetworkDeviceDiscoveryComplete;

        public ReturnStatusType Initialize()
        {
            try
            {
                using (FileStream stream = File.OpenRead(m_devicesPath))
                {
                    m_devices = (DeviceList)new XmlSerializer(typeof(DeviceList)).Deserialize(stream);
                }
            }
            catch (Exception exception)
            {
                m_logger.LogError(exception, LogCat.Initialize);
                return ReturnStatusType.FinishFailError;
            }

            m_devices.UsbPrinters = m_devices.UsbPrinters ?? new List<UsbPrinter>();
            m_devices.NetworkPrinters = m_devices.NetworkPrinters ?? new List<Installer_NetworkPrinter>();
            m_devices.WifiNetworks = m_devices.WifiNetworks ?? new List<WiFiNetworkArchitecture>();
            return ReturnStatusType.Success;
        }

        public ReturnStatusType Startup(SdiSdkLoggingLevel loggingLevel)
        {
            m_logger.LogInfo("Network layer started, logging level " + loggingLevel, LogCat.Initialize);
            return ReturnStatusType.Success;
        }

        public ReturnStatusType Shutdown()
        {
            return Cancel();
        }

        public ReturnStatusType Cancel()
        {
            m_isListeningForPnP = false;
            return StopDeviceDiscovery();
        }

        public ReturnStatusType Uninstall()
        {
            return RemoveAllUSBEndPoints();
        }

        public List<DeviceModel> Models
        {
            set { m_models = value ?? new List<DeviceModel>(); }
        }

        public List<DeviceConnectionType> ConnectionsSupported
        {
            get
            {
                List<DeviceConnectionType> connections = new List<DeviceConnectionType>();
                foreach (ConnectionItem item in m_installerConfig.ConnectionItems ?? new List<ConnectionItem>())
                {
                    if (!connections.Contains(item.ConnectionType))
                    {
                        connections.Add(item.ConnectionType);
                    }
                }

                return connections;
            }
        }

        public DeviceConnectionType CurrentConnection { get; set; }

        #region USB

        public bool IsSupportedDeviceConnectedOnUSB()
        {
            return SupportedUsbPrinter != null;
        }

        /// <summary>
        /// A connected supported printer raises PnPConnectStart and then, with its USB port name set,
        /// PnPConnectComplete, on a thread of its own; no events come while PnP is suppressed.
        /// </summary>
        public ReturnStatusType ListenForPnPEvents()
        {
            m_isListeningForPnP = true;
            UsbPrinter printer = SupportedUsbPrinter;

            if (printer != null && !m_isPnPSuppressed)
            {
                Thread pnpThread = new Thread(() => ConnectPrinter(printer));
                pnpThread.IsBackground = true;
                pnpThread.Start();
            }

            return ReturnStatusType.Success;
        }

        public ReturnStatusType StopListeningForPnPEvents()
        {
            m_isListeningForPnP = false;
            return ReturnStatusType.Success;
        }

        public ReturnStatusType SuppressPnP()
        {
            m_isPnPSuppressed = true;
            return ReturnStatusType.Success;
        }

        public ReturnStatusType UnsuppressPnP()
        {
            m_isPnPSuppressed = false;
            return ReturnStatusType.Success;
        }

        public int PnPPercentComplete
        {
            get { return m_pnpPercentComplete; }
        }

        public string CurrentPrinterUSBPortName { get; set; }

        public ReturnStatusType ReleaseExclusiveLock()
        {
            m_logger.LogInfo("Port lock released", LogCat.Main);
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Failure when there is no USB or network port to lock.
        /// </summary>
        public ReturnStatusType ReLockPort()
        {
            if (CurrentPrinterUSBPortName == null && CurrentNetworkPrinterPort == null)
            {
                return ReturnStatusType.Failure;
            }

            m_logger.LogInfo("Port locked again", LogCat.Main);
            return ReturnStatusType.Success;
        }

        public ReturnStatusType RemoveAllUSBEndPoints()
        {
            CurrentPrinterUSBPortName = null;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// Warning when no USB port was set up.
        /// </summary>
        public ReturnStatusType RemoveUSBSOWIOStack()
        {
            if (CurrentPrinterUSBPortName == null)
            {
                return ReturnStatusType.Warning;
            }

            CurrentPrinterUSBPortName = null;
            return ReturnStatusType.Success;
        }

        private UsbPrinter SupportedUsbPrinter
        {
            get { return m_devices.UsbPrinters == null ? null : m_devices.UsbPrinters.Find(printer => printer.Connected && IsSupportedModel(printer.Model)); }
        }

        private bool IsSupportedModel(string model)
        {
            return m_models.Exists(supported => string.Equals(supported.DeviceModelName, model, StringComparison.OrdinalIgnoreCase));
        }

        private void ConnectPrinter(UsbPrinter printer)
        {
            Raise(PnPConnectStart, new CompletionEventData(StatusEventType.PnPEvent, ReturnStatusType.Working));
            m_pnpPercentComplete = 50;

            if (string.IsNullOrEmpty(CurrentPrinterUSBPortName))
            {
                CurrentPrinterUSBPortName = "USB" + (m_devices.UsbPrinters.IndexOf(printer) + 1).ToString("000");
            }

            m_pnpPercentComplete = 100;
            m_logger.LogInfo(printer.Model + " connected on " + CurrentPrinterUSBPortName, LogCat.Main);

            if (m_isListeningForPnP)
            {
                Raise(PnPConnectComplete, new CompletionEventData(StatusEventType.PnPEvent, ReturnStatusType.Success));
            }
        }

        #endregion

        #region Network

        /// <summary>
        /// Looks at each network printer on a thread of its own and keeps those whose model is one of the
        /// "|"-separated models in searchString (all when it is empty); NetworkDeviceDiscoveryComplete ends it.
        /// </summary>
        public ReturnStatusType StartDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            StopDeviceDiscovery();

            List<string> models = new List<string>((searchString ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));

            lock (m_lock)
            {
                m_discoveredDevices = new List<Installer_NetworkPrinter>();
            }

            m_stopDiscovery = false;
            m_isDeviceDiscoveryDone = false;
            m_discoveryPercentComplete = 0;
            m_logger.LogInfo("Discovery (" + discoveryType + ") for: " + searchString, LogCat.Scan);

            m_discoveryThread = new Thread(() => Discover(models));
            m_discoveryThread.IsBackground = true;
            m_discoveryThread.Start();
            return ReturnStatusType.Success;
        }

        public ReturnStatusType StopDeviceDiscovery()
        {
            m_stopDiscovery = true;

            Thread discoveryThread = m_discoveryThread;
            if (discoveryThread != null && discoveryThread != Thread.CurrentThread)
            {
                discoveryThread.Join();
            }

            return ReturnStatusType.Success;
        }

        public bool IsDeviceDiscoveryDone
        {
            get { return m_isDeviceDiscoveryDone; }
        }

        public int DeviceDiscoveryPercentComplete
        {
            get { return m_discoveryPercentComplete; }
        }

        public List<Installer_NetworkPrinter> GetDiscoveredDevices()
        {
            lock (m_lock)
            {
                return new List<Installer_NetworkPrinter>(m_discoveredDevices);
            }
        }

        /// <summary>
        /// Fills in the IPv6 addresses of the printer with the same hardware address.
        /// </summary>
        public ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice)
        {
            Installer_NetworkPrinter printer = m_devices.NetworkPrinters.Find(known => SameHardwareAddress(known.HardwareAddress, networkDevice.HardwareAddress));

            if (printer == null)
            {
                return ReturnStatusType.Failure;
            }

            networkDevice.IPv6Addresses = new List<string>(printer.IPv6Addresses ?? new List<string>());
            return ReturnStatusType.Success;
        }

        public bool IsValidIPAddress(string ipAddress)
        {
            IPAddress address;
            return IPAddress.TryParse(ipAddress ?? string.Empty, out address)
                && address.AddressFamily == AddressFamily.InterNetwork
                && address.ToString() == ipAddress
                && m_devices.NetworkPrinters.Exists(printer => printer.IPv4Address == ipAddress);
        }

        public bool IsValidIPv6Address(string ipv6Address)
        {
            IPAddress address;
            return IPAddress.TryParse(ipv6Address ?? string.Empty, out address)
                && address.AddressFamily == AddressFamily.InterNetworkV6
                && m_devices.NetworkPrinters.Exists(printer => printer.IPv6Addresses != null && printer.IPv6Addresses.Exists(known => address.Equals(IPAddress.Parse(known))));
        }

        public bool IsValidIPHostname(string hostname)
        {
            return hostname != null
                && m_hostnamePattern.IsMatch(hostname)
                && m_devices.NetworkPrinters.Exists(printer => string.Equals(printer.HostName, hostname, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsValidMACAddress(string macAddress)
        {
            return macAddress != null
                && m_macPattern.IsMatch(macAddress)
                && m_devices.NetworkPrinters.Exists(printer => SameHardwareAddress(printer.HardwareAddress, macAddress));
        }

        /// <summary>
        /// The print path is a port named after the printer's address: IPv4, else IPv6, else host name.
        /// </summary>
        public ReturnStatusType BuildIPPrintPath(Installer_NetworkPrinter networkDevice)
        {
            string address = networkDevice.IPv4Address;
            if (string.IsNullOrEmpty(address) && networkDevice.IPv6Addresses != null && networkDevice.IPv6Addresses.Count > 0)
            {
                address = networkDevice.IPv6Addresses[0];
            }

            if (string.IsNullOrEmpty(address))
            {
                address = networkDevice.HostName;
            }

            if (string.IsNullOrEmpty(address))
            {
                return ReturnStatusType.Failure;
            }

            Installer_NetworkPrinterPort port = new Installer_NetworkPrinterPort();
            port.PortName = "IP_" + address;
            CurrentNetworkPrinterPort = port;
            return ReturnStatusType.Success;
        }

        public Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; private set; }

        /// <summary>
        /// The discovered printer with the same hardware or IPv4 address, or the given one when none is.
        /// </summary>
        public Installer_NetworkPrinter RetrieveDomainNameFromDiscoveredDevice(Installer_NetworkPrinter networkDevice)
        {
            Installer_NetworkPrinter discovered = GetDiscoveredDevices().Find(printer =>
                SameHardwareAddress(printer.HardwareAddress, networkDevice.HardwareAddress)
                || (printer.IPv4Address != null && printer.IPv4Address == networkDevice.IPv4Address));

            return discovered ?? networkDevice;
        }

        public bool IsFireWallEnabled
        {
            get { return m_devices.FireWallEnabled; }
        }

        public bool IsIPv4Available
        {
            get { return Socket.OSSupportsIPv4; }
        }

        public bool IsIPv6Available
        {
            get { return Socket.OSSupportsIPv6; }
        }

        private void Discover(List<string> models)
        {
            List<Installer_NetworkPrinter> printers = m_devices.NetworkPrinters;

            for (int index = 0; index < printers.Count && !m_stopDiscovery; index++)
            {
                Thread.Sleep(m_discoveryStepMilliseconds);
                Installer_NetworkPrinter printer = printers[index];

                if (models.Count == 0 || models.Exists(model => string.Equals(model, printer.ModelName, StringComparison.OrdinalIgnoreCase)))
                {
                    // Discovery finds a printer's IPv4 address; GetIPv6Addresses asks for the others.
                    Installer_NetworkPrinter found = new Installer_NetworkPrinter();
                    found.ModelName = printer.ModelName;
                    found.IPv4Address = printer.IPv4Address;
                    found.HostName = printer.HostName;
                    found.HardwareAddress = printer.HardwareAddress;
                    found.DomainName = printer.DomainName;

                    lock (m_lock)
                    {
                        m_discoveredDevices.Add(found);
                    }
                }

                m_discoveryPercentComplete = 100 * (index + 1) / printers.Count;
                Raise(StatusEvent, new StatusEventData(StatusEventType.NetworkDeviceDiscoveryEvent, printer.ModelName, ReturnStatusType.Working, false, string.Empty, string.Empty, index + 1, m_discoveryPercentComplete, 100));
            }

            m_discoveryPercentComplete = 100;
            m_isDeviceDiscoveryDone = true;
            Raise(NetworkDeviceDiscoveryComplete, new CompletionEventData(StatusEventType.NetworkDeviceDiscoveryEvent, ReturnStatusType.Success));
        }

        private static bool SameHardwareAddress(string first, string second)
        {
            return first != null && second != null && NormalizeHardwareAddress(first) == NormalizeHardwareAddress(second);
        }

        private static string NormalizeHardwareAddress(string address)
        {
            return address.Replace(":", string.Empty).Replace("-", string.Empty).ToUpperInvariant();
        }

        #endregion

        #region Wireless

        public bool DoesDeviceHaveWireless
        {
            get { return SupportedUsbPrinter != null && SupportedUsbPrinter.HasWireless; }
        }

        public bool IsEthernetCableConnected
        {
            get { return SupportedUsbPrinter != null && SupportedUsbPrinter.CableConnected; }
        }

        public bool IsDeviceAssociatedWithWifiNetwork
        {
            get { return GetCurrentWiFiNetwork() != null; }
        }

        /// <summary>
        /// Failure when no connected supported printer has a radio.
        /// </summary>
        public ReturnStatusType TurnOnRadio()
        {
            if (!DoesDeviceHaveWireless)
            {
                return ReturnStatusType.Failure;
            }

            SupportedUsbPrinter.RadioOn = true;
            return ReturnStatusType.Success;
        }

        /// <summary>
        /// The networks the printer's radio sees, without their passphrases; none while the radio is off.
        /// </summary>
        public List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks()
        {
            List<WiFiNetworkArchitecture> networks = new List<WiFiNetworkArchitecture>();

            if (DoesDeviceHaveWireless && SupportedUsbPrinter.RadioOn)
            {
                foreach (WiFiNetworkArchitecture network in m_devices.WifiNetworks)
                {
                    networks.Add(WithoutPassphrase(network));
                }
            }

            return networks;
        }

        public List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid)
        {
            return GetDiscoveredWifiNetworks().FindAll(network => network.SSID == ssid);
        }

        public Installer_NetworkPrinter GetDeviceNetworkAttributes()
        {
            UsbPrinter printer = SupportedUsbPrinter;
            if (printer == null)
            {
                return null;
            }

            Installer_NetworkPrinter attributes = new Installer_NetworkPrinter();
            attributes.ModelName = printer.Model;
            attributes.HardwareAddress = printer.HardwareAddress;
            attributes.IPv4Address = printer.IPv4Address;
            attributes.HostName = printer.HostName;
            return attributes;
        }

        /// <summary>
        /// Joins the printer to the network in range with that SSID when the passphrase is the network's.
        /// </summary>
        public ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials)
        {
            WiFiNetworkArchitecture network = m_devices.WifiNetworks.Find(inRange => inRange.SSID == accessPointCredentials.SSID);

            if (GetWifiNetworksWithSSID(accessPointCredentials.SSID).Count == 0 || network.Passphrase != accessPointCredentials.Passphrase)
            {
                m_logger.LogWarning("Could not associate with " + accessPointCredentials.SSID, LogCat.Main);
                return ReturnStatusType.Failure;
            }

            SupportedUsbPrinter.AssociatedSSID = network.SSID;
            return ReturnStatusType.Success;
        }

        public List<WirelessVSACode> GetVSACodes()
        {
            List<WirelessVSACode> codes = new List<WirelessVSACode>();

            foreach (WiFiNetworkArchitecture network in GetDiscoveredWifiNetworks())
            {
                if (!string.IsNullOrEmpty(network.VSACode) && !codes.Exists(code => code.Code == network.VSACode))
                {
                    WirelessVSACode code = new WirelessVSACode();
                    code.Code = network.VSACode;
                    codes.Add(code);
                }
            }

            return codes;
        }

        /// <summary>
        /// The network the printer is joined to, or null.
        /// </summary>
        public WiFiNetworkArchitecture GetCurrentWiFiNetwork()
        {
            UsbPrinter printer = SupportedUsbPrinter;
            if (printer == null || printer.AssociatedSSID == null)
            {
                return null;
            }

            WiFiNetworkArchitecture network = m_devices.WifiNetworks.Find(known => known.SSID == printer.AssociatedSSID);
            return network == null ? null : WithoutPassphrase(network);
        }

        private static WiFiNetworkArchitecture WithoutPassphrase(WiFiNetworkArchitecture network)
        {
            WiFiNetworkArchitecture copy = new WiFiNetworkArchitecture();
            copy.SSID = network.SSID;
            copy.VSACode = network.VSACode;
            return copy;
        }

        #endregion

        private void Raise(EventHandler handler, EventArgs arguments)
        {
            if (handler != null)
            {
                handler(this, arguments);
            }
        }
    }
}
