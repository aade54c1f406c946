// Replacement for IXVEVO.CommonTools.CSI (not in this repository): the errors shown to the user.
namespace IXVEVO.CommonTools.CSI
{
    public enum UserError
    {
        GeneralError,
        GeneralWarning,
        PrepareToInstall,
        InstallError,
        StatusCallbackFailureError
    }
}
