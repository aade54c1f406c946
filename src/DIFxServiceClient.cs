using System;
using System.Threading;
using System.Threading.Tasks;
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

    /// <summary>
    /// Starts the helper through the process manager and talks to it over a TCP channel on loopback, at
    /// the base address given to the constructor followed by the event name the helper was started with.
    /// </summary>
    public class DIFxServiceClient : IDIFxServiceClient
    {
        /// <summary>
        /// How often, and how far apart, CheckStatus is asked before the helper counts as not started.
        /// </summary>
        private const int m_checkStatusAttempts = 50;
        private const int m_checkStatusIntervalMilliseconds = 200;
        private const int m_checkStatusTimeoutMilliseconds = 3000;

        private readonly ILogger m_logger;
        private readonly IServiceMarshallerProcessManager m_processManager;
        private readonly string m_baseAddress;
        private string m_eventName;
        private ChannelFactory<IDIFxServiceMarshaller> m_channelFactory;
        private IDIFxServiceMarshaller m_channel;

        public DIFxServiceClient(ILogger logger, IServiceMarshallerProcessManager processManager, string baseAddress)
        {
            m_logger = logger;
            m_processManager = processManager;
            m_baseAddress = baseAddress;
        }

        public void CreateChannel()
        {
            if (m_channelFactory != null)
            {
                m_channelFactory.Abort();
            }

            m_channelFactory = new ChannelFactory<IDIFxServiceMarshaller>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(m_baseAddress + "/" + m_eventName));
            m_channel = m_channelFactory.CreateChannel();
        }

        /// <summary>
        /// True once the helper answers CheckStatus; false when it cannot be started or never answers.
        /// </summary>
        public bool StartServiceMarshaller(string eventName)
        {
            m_eventName = eventName;

            for (int attempt = 0; attempt < m_checkStatusAttempts; attempt++)
            {
                // Asked on every attempt: a helper that an earlier step is still shutting down counts as
                // running at first, and once it is stopped the process manager starts a fresh one.
                if (!m_processManager.StartService(eventName))
                {
                    m_logger.LogError("The service marshaller process did not start.", LogCat.Initialize);
                    return false;
                }

                try
                {
                    // Creating the channel connects, so it fails too until the helper listens. A
                    // connection made while the helper is still opening can go unanswered, with no
                    // timeout of its own, so each try is bounded and a new channel is made.
                    Task<bool> check = Task.Run(() =>
                    {
                        CreateChannel();
                        return m_channel.CheckStatus();
                    });

                    if (check.Wait(m_checkStatusTimeoutMilliseconds) && check.Result)
                    {
                        m_processManager.ReportChannelOk();
                        return true;
                    }
                }
                catch (Exception e)
                {
                    m_logger.LogInfo("Service marshaller not answering yet: " + e.Message, LogCat.Initialize);
                }

                Thread.Sleep(m_checkStatusIntervalMilliseconds);
            }

            m_logger.LogError("The service marshaller never answered.", LogCat.Initialize);
            return false;
        }

        public void ShutDownServiceMarshaller()
        {
            if (m_processManager.IsRunning())
            {
                try
                {
                    m_channel.ShutdownService();
                }
                catch (CommunicationException e)
                {
                    m_logger.LogError(e, LogCat.Initialize);
                }
                catch (TimeoutException e)
                {
                    // A helper already closing after an earlier request does not answer.
                    m_logger.LogError(e, LogCat.Initialize);
                }
            }

            m_processManager.ShutDownService();
        }

        public string DIFxDriverPackageGetPath(string infName)
        {
            return Forward(() => m_channel.DIFxServiceDriverPackageGetPath(infName));
        }

        public int DIFxDriverPackagePreInstall(string infName)
        {
            return Forward(() => m_channel.DIFxServiceDriverPackagePreInstall(infName));
        }

        public int DIFxDriverPackageUninstall(string infName)
        {
            return Forward(() => m_channel.DIFxServiceDriverPackageUninstall(infName));
        }

        private T Forward<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (FaultException<ExceptionDetail> fault)
            {
                m_logger.LogError("Service marshaller fault: " + fault.Detail.Type + ": " + fault.Detail.Message, LogCat.Installer);
                throw;
            }
        }
    }
}
