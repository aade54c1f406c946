// Replacement for IXVEVO.CommonTypes.CSI (not in this repository): a printer on the network and the port a print path uses.
using System.Collections.Generic;

namespace IXVEVO.CommonTypes.CSI
{
    public class Installer_NetworkPrinter
    {
        public string ModelName { get; set; }
        public string IPv4Address { get; set; }
        public List<string> IPv6Addresses { get; set; }
        public string HostName { get; set; }
        public string HardwareAddress { get; set; }
        public string DomainName { get; set; }
    }

    public class Installer_NetworkPrinterPort
    {
        public string PortName { get; set; }
    }
}
