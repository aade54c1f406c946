// Replacement for IXVEVO.CommonTools.CSI (not in this repository): the user errors set during an install.
using System.Collections.Generic;

namespace IXVEVO.CommonTools.CSI
{
    public interface IUserErrors
    {
        bool IsUserErrorPresent { get; }
        void SetError(UserError userError);
        void SetError(UserError userError, string detailKey);
        void ClearErrors();
        string GetErrorTitle();
        List<string> GetErrorStrings();
    }
}
