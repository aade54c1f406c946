// Stand-in for the helper service that calls the Windows driver-install (DIFx) API, which this machine lacks.
// It hosts IDIFxServiceMarshaller at the base address from its own .exe.config followed by the event name it
// is given as its argument, keeps a driver-store folder, and exits after ShutdownService.
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading;
using IXVEVO.InstallManager.CSI;

namespace IXVEVO.ServiceMarshaller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: hpbcsiServiceMarshaller <event name>");
                return 1;
            }

            string driverStore = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DriverStore"]);
            DIFxServiceMarshaller service = new DIFxServiceMarshaller(driverStore);

            using (ServiceHost host = new ServiceHost(service))
            {
                string address = ConfigurationManager.AppSettings["BaseAddress"] + "/" + args[0];
                host.AddServiceEndpoint(typeof(IDIFxServiceMarshaller), new NetTcpBinding(SecurityMode.None), address);
                host.Open();
                Console.WriteLine("Listening at " + address);

                service.ShutdownRequested.WaitOne();
                try
                {
                    host.Close(TimeSpan.FromSeconds(2));
                }
                catch (TimeoutException)
                {
                    // A client still waiting on another call does not hold the helper open.
                    host.Abort();
                }
            }

            Console.WriteLine("Stopped");
            return 0;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DIFxServiceMarshaller : IDIFxServiceMarshaller
    {
        private const int ErrorFileNotFound = 2;

        private readonly string m_driverStore;

        public DIFxServiceMarshaller(string driverStore)
        {
            m_driverStore = driverStore;
            Directory.CreateDirectory(driverStore);
            ShutdownRequested = new ManualResetEvent(false);
        }

        public ManualResetEvent ShutdownRequested { get; private set; }

        public string DIFxServiceDriverPackageGetPath(string infName)
        {
            string storedPath = StoredPath(infName);

            if (!File.Exists(storedPath))
            {
                FileNotFoundException exception = new FileNotFoundException("Driver package is not in the store", infName);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }

            return storedPath;
        }

        /// <summary>
        /// Copies the INF into the store: 0, or the Win32 error code for a missing file.
        /// </summary>
        public int DIFxServiceDriverPackagePreInstall(string infName)
        {
            if (!File.Exists(infName))
            {
                return ErrorFileNotFound;
            }

            File.Copy(infName, StoredPath(infName), true);
            return 0;
        }

        public int DIFxServiceDriverPackageUninstall(string infName)
        {
            string storedPath = StoredPath(infName);

            if (!File.Exists(storedPath))
            {
                return ErrorFileNotFound;
            }

            File.Delete(storedPath);
            return 0;
        }

        /// <summary>
        /// Answers, then lets Main close the host once this call has returned.
        /// </summary>
        public void ShutdownService()
        {
            ShutdownRequested.Set();
        }

        public bool CheckStatus()
        {
            return true;
        }

        private string StoredPath(string infName)
        {
            return Path.Combine(m_driverStore, Path.GetFileName(infName));
        }
    }
}
