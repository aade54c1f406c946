// Replacement for IXVEVO.CommonTypes.CSI (not in this repository): the sections of the installer config that the wizard reads.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IXVEVO.CommonTypes.CSI
{
    public class ProductInformationData
    {
        public string InstanceID { get; set; }
        public List<DeviceModel> Models { get; set; }
    }

    public class DeviceModel
    {
        [XmlAttribute]
        public string DeviceModelName { get; set; }
    }

    public class InstallationInfoData
    {
        public int ThreadTimeoutSeconds { get; set; }
        public int PrepareToInstallThreadTimeoutSeconds { get; set; }
        public int InstallThreadTimeoutSeconds { get; set; }
        public List<LaunchActionItem> HelpLaunchItems { get; set; }
    }

    public class LaunchActionItem
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlIgnore]
        public string LocalizedName { get; set; }
        [XmlAttribute]
        public LaunchActionItemType ActionType { get; set; }
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlAttribute]
        public string URL { get; set; }
        [XmlAttribute]
        public string Command { get; set; }
        [XmlAttribute]
        public string CommandPath { get; set; }
        [XmlAttribute]
        public string CommandOptions { get; set; }
    }

    public class NavigationPageItem
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlIgnore]
        public string LocalizedName { get; set; }
        public List<LaunchActionItem> LaunchItems { get; set; }
    }

    public class InstallFeaturePageItem
    {
    }

    /// <summary>
    /// A named system: an OS platform (an Environment.OSVersion.Platform name) from a lowest version on.
    /// </summary>
    public class SystemCheckClassificationType
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Platform { get; set; }
        [XmlAttribute]
        public string MinimumVersion { get; set; }
    }
}
