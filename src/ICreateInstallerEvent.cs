/*
 * Declares a named installer event that callers can read the name of and close.
 */
using IXVEVO.CommonTools.CSI;
using IXVEVO.DeviceCommunication.CSI;
using System.Runtime.Remoting;
using System.IO.Pipes;
using System.Security.Principal;

namespace IXVEVO.InstallManager.CSI
{
    public interface ICreateInstallerEvent
    {
        string EventName { get; }
        void CloseEvent();
    }
}
