// Replacement for IXVEVO.InstallConfig.CSI (not in this repository): the installer config the install manager reads.
using System.Collections.Generic;
using System.Xml.Serialization;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    public interface IInstallerConfig
    {
        ProductInformationData ProductInfo { get; }
        InstallationInfoData InstallationInfo { get; }
        List<NavigationPageItem> NavPageItems { get; }
        List<PDUEngineItem> PDUEngineItems { get; }
        List<ConnectionItem> ConnectionItems { get; }
        List<SystemCheckClassificationType> SystemConditionItems { get; }
        SystemCheckConditions SystemCheckConditions { get; }

        /// <summary>
        /// Looks the display text up again, after a change of locale.
        /// </summary>
        void UpdateLocStrings();
    }

    /// <summary>
    /// One driver-package engine: the class that runs it and the PDUs it carries.
    /// </summary>
    public class PDUEngineItem
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string ClassName { get; set; }
        [XmlAttribute]
        public int PDUTypeID { get; set; }
        [XmlAttribute]
        public string DateCode { get; set; }
        public List<InstallablePDU> PDUs { get; set; }
    }

    public class ConnectionItem
    {
        [XmlAttribute]
        public DeviceConnectionType ConnectionType { get; set; }
    }

    /// <summary>
    /// Each list holds names of SystemConditionItems.
    /// </summary>
    public class SystemCheckConditions
    {
        public List<string> BlockCondtions { get; set; }
        public List<string> SupportedConditions { get; set; }
        public List<string> MinimumOnlyConditions { get; set; }
    }
}
