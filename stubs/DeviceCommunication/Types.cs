// Replacement for IXVEVO.DeviceCommunication.CSI (not in this repository): the device-layer types the install manager uses.
using System.Xml.Serialization;

namespace IXVEVO.DeviceCommunication.CSI
{
    public enum DeviceDiscoveryType
    {
        Network,
        WPSSetup
    }

    public enum ConnectionStatusType
    {
        INITIALIZE,
        TRY_WIRELESS,
        WPS_CANCEL
    }

    public enum SdiSdkLoggingLevel
    {
        NoLogging,
        LowLogging,
        DebugLogging
    }

    /// <summary>
    /// A wireless network: its name, its vendor-specific (VSA) code and the passphrase it takes.
    /// </summary>
    public class WiFiNetworkArchitecture
    {
        [XmlAttribute]
        public string SSID { get; set; }
        [XmlAttribute]
        public string VSACode { get; set; }
        [XmlAttribute]
        public string Passphrase { get; set; }
    }

    public class WirelessVSACode
    {
        public string Code { get; set; }
    }

    public class DeviceDiscoverySelection
    {
    }
}
