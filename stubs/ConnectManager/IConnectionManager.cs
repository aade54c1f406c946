// Replacement for IXVEVO.ConnectManager.CSI (not in this repository): the device layer the install manager
// drives, printers over USB and the network, plug and play, wireless setup and the firewall.
using System;
using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;

namespace IXVEVO.ConnectManager.CSI
{
    public interface IConnectionManager
    {
        event EventHandler StatusEvent;
        event EventHandler PnPConnectStart;
        event EventHandler PnPConnectComplete;
        event EventHandler PnPDisconnect;
        event EventHandler NetworkDeviceDiscoveryComplete;

        ReturnStatusType Initialize();
        ReturnStatusType Startup(SdiSdkLoggingLevel loggingLevel);
        ReturnStatusType Shutdown();
        ReturnStatusType Cancel();
        ReturnStatusType Uninstall();

        List<DeviceModel> Models { set; }
        List<DeviceConnectionType> ConnectionsSupported { get; }
        DeviceConnectionType CurrentConnection { get; set; }

        bool IsSupportedDeviceConnectedOnUSB();
        ReturnStatusType ListenForPnPEvents();
        ReturnStatusType StopListeningForPnPEvents();
        ReturnStatusType SuppressPnP();
        ReturnStatusType UnsuppressPnP();
        int PnPPercentComplete { get; }
        string CurrentPrinterUSBPortName { get; set; }
        ReturnStatusType ReleaseExclusiveLock();
        ReturnStatusType ReLockPort();
        ReturnStatusType RemoveAllUSBEndPoints();
        ReturnStatusType RemoveUSBSOWIOStack();

        ReturnStatusType StartDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType);
        ReturnStatusType StopDeviceDiscovery();
        bool IsDeviceDiscoveryDone { get; }
        int DeviceDiscoveryPercentComplete { get; }
        List<Installer_NetworkPrinter> GetDiscoveredDevices();
        ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice);
        bool IsValidIPAddress(string ipAddress);
        bool IsValidIPv6Address(string ipv6Address);
        bool IsValidIPHostname(string hostname);
        bool IsValidMACAddress(string macAddress);
        ReturnStatusType BuildIPPrintPath(Installer_NetworkPrinter networkDevice);
        Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; }
        Installer_NetworkPrinter RetrieveDomainNameFromDiscoveredDevice(Installer_NetworkPrinter networkDevice);
        bool IsFireWallEnabled { get; }
        bool IsIPv4Available { get; }
        bool IsIPv6Available { get; }

        bool DoesDeviceHaveWireless { get; }
        bool IsEthernetCableConnected { get; }
        bool IsDeviceAssociatedWithWifiNetwork { get; }
        ReturnStatusType TurnOnRadio();
        List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks();
        List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid);
        Installer_NetworkPrinter GetDeviceNetworkAttributes();
        ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials);
        List<WirelessVSACode> GetVSACodes();
        WiFiNetworkArchitecture GetCurrentWiFiNetwork();
    }
}
