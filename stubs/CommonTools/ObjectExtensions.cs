// Replacement for IXVEVO.CommonTools.CSI (not in this repository): null tests written as extension calls.
namespace IXVEVO.CommonTools.CSI
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }
    }
}
