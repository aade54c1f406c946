// Replacement for IXVEVO.InstallTools.CSI (not in this repository): the install-data file (path given to the constructor)
// that tells a relaunched installer what the last install set up; Store and CreateData add what they are given.
using System.IO;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallTools.CSI
{
    public interface IInstallData
    {
        bool Exists();
        void Delete();
        void Store(string printDriverModelName, string printPortName, string printerFriendlyName);
        void CreateData(DeviceConnectionType connection, Installer_NetworkPrinter networkPrinter, string usbPortName, string printerFriendlyName);
    }

    public class InstallData : IInstallData
    {
        private readonly string m_path;

        public InstallData(string path)
        {
            m_path = path;
        }

        public bool Exists()
        {
            return File.Exists(m_path);
        }

        public void Delete()
        {
            File.Delete(m_path);
        }

        public void Store(string printDriverModelName, string printPortName, string printerFriendlyName)
        {
            File.AppendAllLines(m_path, new[] { "PrintDriverModelName=" + printDriverModelName, "PrintPortName=" + printPortName, "PrinterFriendlyName=" + printerFriendlyName });
        }

        public void CreateData(DeviceConnectionType connection, Installer_NetworkPrinter networkPrinter, string usbPortName, string printerFriendlyName)
        {
            string printer = networkPrinter == null ? string.Empty : networkPrinter.ModelName + " " + networkPrinter.IPv4Address + " " + networkPrinter.HostName + " " + networkPrinter.HardwareAddress;
            File.AppendAllLines(m_path, new[] { "Connection=" + connection, "NetworkPrinter=" + printer, "USBPortName=" + usbPortName, "PrinterFriendlyName=" + printerFriendlyName });
        }
    }
}
