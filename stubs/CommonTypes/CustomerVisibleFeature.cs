// Replacement for IXVEVO.CommonTypes.CSI (not in this repository): a feature the user can see and choose.
namespace IXVEVO.CommonTypes.CSI
{
    public class CustomerVisibleFeature
    {
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public bool IsCritical { get; set; }
        public bool IsCustomerVisibleAtInstall { get; set; }
        public bool IsCustomerVisiblePostInstall { get; set; }
        public bool IsIndividuallySelectable { get; set; }
        public bool IsSelected { get; set; }
        public bool IsToolbar { get; set; }

        public CustomerVisibleFeature Clone()
        {
            return (CustomerVisibleFeature)MemberwiseClone();
        }
    }
}
