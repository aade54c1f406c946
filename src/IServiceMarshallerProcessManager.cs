/*
 * Starts, checks and stops the helper process that DIFxServiceClient connects to.
 */
namespace IXVEVO.InstallManager.CSI
{
    public interface IServiceMarshallerProcessManager
    {
        void ShutDownService();
        bool StartService(string eventName);
        bool IsRunning();
        void ReportChannelOk();
    }
}
