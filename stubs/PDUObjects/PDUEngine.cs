// Replacement for IXVEVO.PDUObjects.CSI (not in this repository): the driver-package engine bases that PDUManager drives.
using System;
using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    public interface IPDUEngine
    {
        string PDUEngineName { get; set; }
        int PDUTypeID { get; set; }
        string DateCode { get; set; }
        List<PDU> PDUList { get; }
        int NumStepsPrepareToInstall { get; }
        int NumStepsInstall { get; }
        int NumStepsCleanup { get; }
        int NumStepsUninstall { get; }

        /// <summary>
        /// Success, Warning when the engine has no PDUs for this product, or Failure.
        /// </summary>
        ReturnStatusType ActivatePDUsForThisEngine();
    }

    public abstract class PDUEngine : IPDUEngine
    {
        public string PDUEngineName { get; set; }
        public int PDUTypeID { get; set; }
        public string DateCode { get; set; }
        public List<PDU> PDUList { get; protected set; }
        public int NumStepsPrepareToInstall { get; protected set; }
        public int NumStepsInstall { get; protected set; }
        public int NumStepsCleanup { get; protected set; }
        public int NumStepsUninstall { get; protected set; }

        public abstract ReturnStatusType ActivatePDUsForThisEngine();
    }

    /// <summary>
    /// An engine that installs its PDUs; each completed step is reported through StatusEvent.
    /// </summary>
    public abstract class InstallPDUEngine : PDUEngine
    {
        public event EventHandler StatusEvent;

        public bool IsRebootNeeded { get; protected set; }
        public bool IsReConnect { get; set; }
        public bool IsHWFirst { get; set; }
        public bool IncludeToolbar { get; protected set; }
        public string PrintDriverModelName { get; protected set; }
        public string PrinterFriendlyName { get; protected set; }
        public DeviceConnectionType ConnectionType { get; set; }
        public DeviceConnectionType CurrentConnection { get; set; }
        public Installer_NetworkPrinter NetworkPrinter { get; set; }
        public Installer_NetworkPrinterPort PrinterPort { get; set; }
        public string USBPortName { get; set; }

        public abstract ReturnStatusType PrepareToInstall();
        public abstract ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool criticalInstall);
        public abstract ReturnStatusType PostInstall();
        public abstract ReturnStatusType Cleanup();
        public abstract ReturnStatusType Uninstall();
        public abstract ReturnStatusType UninstallUSBSOWPrinter(string driverModelName, string portName);

        protected void FireStatusEvent(StatusEventData statusData)
        {
            EventHandler handler = StatusEvent;
            if (handler != null)
            {
                handler(this, statusData);
            }
        }
    }
}
