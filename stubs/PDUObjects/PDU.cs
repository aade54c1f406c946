// Replacement for IXVEVO.PDUObjects.CSI (not in this repository): a driver-package unit (PDU) and its choices.
using System.Xml.Serialization;

namespace IXVEVO.PDUObjects.CSI
{
    public interface IPDU
    {
    }

    public abstract class PDU : IPDU
    {
    }

    /// <summary>
    /// Read from a PDU entry of the installer config; LocalizedName comes from the string table.
    /// </summary>
    public class InstallablePDU : PDU
    {
        [XmlAttribute]
        public string PDUName { get; set; }
        [XmlAttribute]
        public string LocalizationKey { get; set; }
        [XmlIgnore]
        public string LocalizedName { get; set; }
        [XmlAttribute]
        public bool IsCritical { get; set; }
        [XmlAttribute]
        public bool IsCustomerVisibleAtInstall { get; set; }
        [XmlAttribute]
        public bool IsCustomerVisiblePostInstall { get; set; }
        [XmlAttribute]
        public bool IsIndividuallySelectable { get; set; }
        [XmlAttribute]
        public bool IsSelected { get; set; }
        [XmlAttribute]
        public bool IsToolbar { get; set; }
        [XmlAttribute]
        public bool NeedsReboot { get; set; }
    }
}
