// Replacement for IXVEVO.InstallConfig.CSI (not in this repository): reads the installer config XML file given to its
// constructor with XmlSerializer. The display text it holds, each navigation page's and launch item's
// LocalizedName, is looked up by its Name in the string table (an unknown key keeps the Name).
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    [XmlRoot("InstallerConfig")]
    public class InstallerConfig : IInstallerConfig
    {
        private readonly IStringLookup m_stringLookup;

        /// <summary>
        /// For XmlSerializer only.
        /// </summary>
        public InstallerConfig()
        {
        }

        public InstallerConfig(string path, IStringLookup stringLookup)
        {
            InstallerConfig file;
            using (FileStream stream = File.OpenRead(path))
            {
                file = (InstallerConfig)new XmlSerializer(typeof(InstallerConfig)).Deserialize(stream);
            }

            ProductInfo = file.ProductInfo;
            InstallationInfo = file.InstallationInfo;
            NavPageItems = file.NavPageItems;
            PDUEngineItems = file.PDUEngineItems;
            ConnectionItems = file.ConnectionItems;
            SystemConditionItems = file.SystemConditionItems;
            SystemCheckConditions = file.SystemCheckConditions;
            m_stringLookup = stringLookup;

            UpdateLocStrings();
        }

        public ProductInformationData ProductInfo { get; set; }
        public InstallationInfoData InstallationInfo { get; set; }
        public List<NavigationPageItem> NavPageItems { get; set; }
        public List<PDUEngineItem> PDUEngineItems { get; set; }
        public List<ConnectionItem> ConnectionItems { get; set; }
        public List<SystemCheckClassificationType> SystemConditionItems { get; set; }
        public SystemCheckConditions SystemCheckConditions { get; set; }

        public void UpdateLocStrings()
        {
            if (NavPageItems != null)
            {
                foreach (NavigationPageItem page in NavPageItems)
                {
                    page.LocalizedName = m_stringLookup.GetString(page.Name) ?? page.Name;
                    UpdateLocStrings(page.LaunchItems);
                }
            }

            if (InstallationInfo != null)
            {
                UpdateLocStrings(InstallationInfo.HelpLaunchItems);
            }
        }

        private void UpdateLocStrings(List<LaunchActionItem> items)
        {
            if (items != null)
            {
                foreach (LaunchActionItem item in items)
                {
                    item.LocalizedName = m_stringLookup.GetString(item.Name) ?? item.Name;
                }
            }
        }
    }
}
