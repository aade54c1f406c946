// Stand-in data for the ConnectionManager stand-in: the devices file describing the USB and network printers
// this machine would see and the Wi-Fi networks in range. Use documentation addresses (192.0.2.x, 2001:db8::).
using System.Collections.Generic;
using System.Xml.Serialization;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;

namespace IXVEVO.ConnectManager.CSI
{
    [XmlRoot("Devices")]
    public class DeviceList
    {
        [XmlAttribute]
        public bool FireWallEnabled { get; set; }

        [XmlArrayItem("UsbPrinter")]
        public List<UsbPrinter> UsbPrinters { get; set; }

        [XmlArrayItem("NetworkPrinter")]
        public List<Installer_NetworkPrinter> NetworkPrinters { get; set; }

        [XmlArrayItem("WifiNetwork")]
        public List<WiFiNetworkArchitecture> WifiNetworks { get; set; }
    }

    /// <summary>
    /// A printer on a USB cable; one with wireless has a radio that can join a network in range.
    /// </summary>
    public class UsbPrinter
    {
        [XmlAttribute]
        public string Model { get; set; }
        [XmlAttribute]
        public bool Connected { get; set; }
        [XmlAttribute]
        public bool HasWireless { get; set; }
        [XmlAttribute]
        public bool RadioOn { get; set; }
        [XmlAttribute]
        public bool CableConnected { get; set; }
        [XmlAttribute]
        public string AssociatedSSID { get; set; }
        [XmlAttribute]
        public string HardwareAddress { get; set; }
        [XmlAttribute]
        public string IPv4Address { get; set; }
        [XmlAttribute]
        public string HostName { get; set; }
    }
}
