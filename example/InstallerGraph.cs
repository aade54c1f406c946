using System;
using System.Configuration;
using System.IO;
using IXVEVO.CommonTools.CSI;
using IXVEVO.ConnectManager.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallManager.CSI;
using IXVEVO.InstallTools.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.Example
{
    /// <summary>
    /// The object graph a wizard's host builds: the replacements under stubs/, the engine provider, the PDU
    /// manager, the helper link and the install manager, from an installer config, a devices file and the
    /// string tables. The log and the install-data file go in the work folder. A host with engine classes of its
    /// own registers them through registerMoreEngines.
    /// </summary>
    public class InstallerGraph
    {
        public InstallerGraph(string configPath, string devicesPath, string stringsFolder, string workFolder, IInstallOptions options, Action<DIContainer> registerMoreEngines = null)
        {
            Logger = new Logger(Path.Combine(workFolder, "installer.log"));
            Strings = new StringLookup(stringsFolder, "en-us");
            Config = new InstallerConfig(configPath, Strings);
            UserErrors = new UserErrors(Strings);

            DIContainer container = new DIContainer();
            container.RegisterInstance<ILogger>(Logger);
            container.RegisterInstance<IInstallerConfig>(Config);
            container.RegisterInstance<IStringLookup>(Strings);
            container.RegisterType<IPDUEngine, StandInPDUEngine>(typeof(StandInPDUEngine).Name);
            if (registerMoreEngines != null)
            {
                registerMoreEngines(container);
            }
            EngineProvider = new PDUEngineProvider(Logger, container, Config);
            PDUManager = new PDUManager(Logger, Config, UserErrors, EngineProvider, Strings);

            ProcessManager = new ServiceMarshallerProcessManager(Logger);
            ServiceClient = new DIFxServiceClient(Logger, ProcessManager, ServiceMarshallerBaseAddress);
            InstallerEvent = new CreateInstallerEvent();
            ConnectionManager = new ConnectionManager(Logger, Config, devicesPath);
            InstallDataPath = Path.Combine(workFolder, "InstallData.txt");

            InstallManager = new CSI.InstallManager(Logger, Config, InstallerEvent, PDUManager, ConnectionManager, new DiskSpace(), UserErrors,
                new SystemChecksManager(Config.SystemConditionItems), ServiceClient, Strings, new ConnectionState(), options, new InstallData(InstallDataPath));
        }

        /// <summary>
        /// The address the helper listens at, from the helper's own .exe.config beside this program.
        /// </summary>
        public static string ServiceMarshallerBaseAddress
        {
            get
            {
                string helperPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hpbcsiServiceMarshaller.exe");
                return ConfigurationManager.OpenExeConfiguration(helperPath).AppSettings.Settings["BaseAddress"].Value;
            }
        }

        public Logger Logger { get; private set; }
        public StringLookup Strings { get; private set; }
        public InstallerConfig Config { get; private set; }
        public UserErrors UserErrors { get; private set; }
        public PDUEngineProvider EngineProvider { get; private set; }
        public PDUManager PDUManager { get; private set; }
        public ServiceMarshallerProcessManager ProcessManager { get; private set; }
        public DIFxServiceClient ServiceClient { get; private set; }
        public CreateInstallerEvent InstallerEvent { get; private set; }
        public ConnectionManager ConnectionManager { get; private set; }
        public string InstallDataPath { get; private set; }
        public CSI.InstallManager InstallManager { get; private set; }
    }
}
