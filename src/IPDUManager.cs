/*
 * Declares the PDU layer's install steps, Initialize, PrepareToInstall, Install, PostInstall,
 * Cleanup and Uninstall, each answering with a ReturnStatusType. Many of its settings mirror
 * IInstallManager, such as the minimum-install flags, feature lists and connection selection.
 * Progress comes out through StatusEvent and the percent properties.
 */
using System;
using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public interface IPDUManager
    {
        bool IsInitialized { get; }
        
        ReturnStatusType Initialize();
        
        //Prepare to Install
        ReturnStatusType PrepareToInstall();

        //Install
        ReturnStatusType Install();

        //Post Install
        ReturnStatusType PostInstall();

        //Cleanup
        ReturnStatusType Cleanup();

        //Uninstall
        ReturnStatusType Uninstall();

        /// <summary>
        /// Takes a port name as its argument, separate from the USBPortName property.
        /// </summary>
        ReturnStatusType UninstallUSBSOWPrinter(string portName);

        //Rebootneeded
        bool IsRebootNeeded { get; }

        //ReConnect
        bool IsReConnect { set; }
        /// <summary>
        /// IsReConnect and IsHWFirst are write-only here, while IInstallManager exposes them for
        /// reading too.
        /// </summary>
        bool IsHWFirst { set; }

        //IsMinimumInstall IsForcedMinimumInstall
        bool IsMinimumInstall  { get; set; }
        bool IsForcedMinimumInstall { get; set; }

        void UpdateLocStrings();

        //Features InstallFeaturesAvailable InstallFeaturesSelected
        List<CustomerVisibleFeature> InstallFeaturesAvailable { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesSelected { get; set; }
        
        List<CustomerVisibleFeature> PostInstallFeaturesAvailable { get; }
        List<CustomerVisibleFeature> PostInstallFeaturesSelected { get; set; }

        DeviceConnectionType ConnectionSelection { get; set; }

        Installer_NetworkPrinterPort PrinterPort { get; set; }
        Installer_NetworkPrinter NetworkPrinter { get; set; }

        /// <summary>
        /// Read-only names, so only the implementing class can set them.
        /// </summary>
        string PrintDriverModelName { get; }
        string PrinterFriendlyName { get; }

        bool IncludeToolbar { get; set; }

        string USBPortName { get; set; }
        DeviceConnectionType CurrentConnection { get; set; }

        //Status events
        event EventHandler StatusEvent;

        //Percent Complete methods
        int PrepareToInstallPercentComplete { get; }
        /// <summary>
        /// Of the steps, only these four report a percentage; PostInstall does not.
        /// </summary>
        int InstallPercentComplete { get; }
        int CleanupPercentComplete { get; }
        int UninstallPercentComplete { get; }
    }
}
