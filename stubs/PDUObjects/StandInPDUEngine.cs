// Stand-in for the product's driver-package engines, which install on Windows (not in this repository).
// It takes its PDUs from its own PDUEngineItem in the installer config, reports one step per PDU and phase,
// installs the critical PDUs on the critical pass and the selected others on the other pass, and keeps the
// printers it installed by port name. Nothing is written to the system.
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    public class StandInPDUEngine : InstallPDUEngine
    {
        private readonly ILogger m_logger;
        private readonly IInstallerConfig m_installerConfig;
        private readonly IStringLookup m_stringLookup;
        private readonly Dictionary<string, string> m_installedPrinters = new Dictionary<string, string>();
        private List<InstallablePDU> m_pdus = new List<InstallablePDU>();

        public StandInPDUEngine(ILogger logger, IInstallerConfig installerConfig, IStringLookup stringLookup)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_stringLookup = stringLookup;
        }

        public override ReturnStatusType ActivatePDUsForThisEngine()
        {
            PDUEngineItem item = m_installerConfig.PDUEngineItems.Find(engineItem => engineItem.Name == PDUEngineName);
            m_pdus = (item != null && item.PDUs != null) ? item.PDUs : new List<InstallablePDU>();

            foreach (InstallablePDU pdu in m_pdus)
            {
                pdu.LocalizedName = m_stringLookup.GetString(pdu.LocalizationKey ?? pdu.PDUName) ?? pdu.PDUName;
            }

            PDUList = new List<PDU>(m_pdus);
            NumStepsPrepareToInstall = NumStepsInstall = NumStepsCleanup = NumStepsUninstall = m_pdus.Count;

            m_logger.LogInfo(PDUEngineName + " activated " + m_pdus.Count + " PDUs", LogCat.Main);
            return m_pdus.Count > 0 ? ReturnStatusType.Success : ReturnStatusType.Warning;
        }

        public override ReturnStatusType PrepareToInstall()
        {
            foreach (InstallablePDU pdu in m_pdus)
            {
                ReportStep(StatusEventType.PrepareToInstallComplete, pdu);
            }

            UpdateIncludeToolbar();
            return ReturnStatusType.Success;
        }

        public override ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool criticalInstall)
        {
            if (printerPort == null || string.IsNullOrEmpty(printerPort.PortName))
            {
                m_logger.LogError(PDUEngineName + " has no printer port to install on", LogCat.Installer);
                return ReturnStatusType.Failure;
            }

            foreach (InstallablePDU pdu in m_pdus)
            {
                if (pdu.IsCritical == criticalInstall)
                {
                    if (criticalInstall || pdu.IsSelected)
                    {
                        m_logger.LogInfo(PDUEngineName + " installs " + pdu.PDUName + " on " + printerPort.PortName, LogCat.Installer);
                        IsRebootNeeded |= pdu.NeedsReboot;
                    }

                    ReportStep(StatusEventType.InstallComplete, pdu);
                }
            }

            if (criticalInstall)
            {
                PrintDriverModelName = NetworkPrinter != null ? NetworkPrinter.ModelName : m_installerConfig.ProductInfo.Models[0].DeviceModelName;
                PrinterFriendlyName = PrintDriverModelName + " (" + printerPort.PortName + ")";
                m_installedPrinters[printerPort.PortName] = PrintDriverModelName;
            }

            UpdateIncludeToolbar();
            return ReturnStatusType.Success;
        }

        public override ReturnStatusType PostInstall()
        {
            foreach (InstallablePDU pdu in m_pdus)
            {
                if (pdu.IsCustomerVisiblePostInstall && pdu.IsSelected)
                {
                    m_logger.LogInfo(PDUEngineName + " post-installs " + pdu.PDUName + " over " + CurrentConnection + " " + USBPortName, LogCat.Installer);
                }
            }

            return ReturnStatusType.Success;
        }

        public override ReturnStatusType Cleanup()
        {
            foreach (InstallablePDU pdu in m_pdus)
            {
                ReportStep(StatusEventType.CleanupComplete, pdu);
            }

            return ReturnStatusType.Success;
        }

        public override ReturnStatusType Uninstall()
        {
            foreach (InstallablePDU pdu in m_pdus)
            {
                ReportStep(StatusEventType.UninstallComplete, pdu);
            }

            m_installedPrinters.Clear();
            return ReturnStatusType.Success;
        }

        public override ReturnStatusType UninstallUSBSOWPrinter(string driverModelName, string portName)
        {
            string model;
            if (portName == null || !m_installedPrinters.TryGetValue(portName, out model) || (driverModelName != null && driverModelName != model))
            {
                m_logger.LogWarning(PDUEngineName + " holds no printer " + driverModelName + " on " + portName, LogCat.Installer);
                return ReturnStatusType.Failure;
            }

            m_installedPrinters.Remove(portName);
            return ReturnStatusType.Success;
        }

        private void UpdateIncludeToolbar()
        {
            IncludeToolbar = m_pdus.Exists(pdu => pdu.IsToolbar && pdu.IsSelected);
        }

        private void ReportStep(StatusEventType eventType, InstallablePDU pdu)
        {
            FireStatusEvent(new StatusEventData(eventType, pdu.LocalizedName, ReturnStatusType.Success, false, string.Empty, pdu.PDUName, 1, 1, 1));
        }
    }
}
