using IXVEVO.CommonTools.CSI;
using System.ServiceModel;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.DeviceCommunication.CSI;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Client side of the helper service: starts and stops the helper process and forwards
    /// driver-package calls to it.
    /// </summary>
    public interface IDIFxServiceClient
    {
        void CreateChannel();
        bool StartServiceMarshaller(string eventName);
        void ShutDownServiceMarshaller();
        string DIFxDriverPackageGetPath(string infName);
        int DIFxDriverPackagePreInstall(string infName);
        int DIFxDriverPackageUninstall(string infName);
    }

    /// <summary>
    /// Service contract the helper process exposes over Windows Communication Foundation; the
    /// driver-package calls can fail with faults that carry exception detail.
    /// </summary>
    [ServiceContract]
    public interface IDIFxServiceMarshaller
    {
        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        string DIFxServiceDriverPackageGetPath(string infName);

        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        int DIFxServiceDriverPackagePreInstall(string infName);

        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        int DIFxServiceDriverPackageUninstall(string infName);

        [OperationContract]
        void ShutdownService();

        /// <summary>
        /// Has no fault contract, so a failure here reaches the caller as a plain communication
        /// error.
        /// </summary>
        [OperationContract]
        bool CheckStatus();
    }
}
