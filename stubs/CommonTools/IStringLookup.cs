// Replacement for IXVEVO.CommonTools.CSI (not in this repository): the text shown to the user, by key.
namespace IXVEVO.CommonTools.CSI
{
    public interface IStringLookup
    {
        /// <summary>
        /// Null for a key the current table does not hold.
        /// </summary>
        string GetString(string key);

        /// <summary>
        /// Loads the table of the given locale, such as "en-us".
        /// </summary>
        string NewLocale { set; }
    }
}
