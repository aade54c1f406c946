// Replacement for IXVEVO.InstallTools.CSI (not in this repository): free space of a drive, through DriveInfo.
// An empty drive name (no ProgramFiles variable, as on Linux) means the drive of the working directory.
using System.IO;

namespace IXVEVO.InstallTools.CSI
{
    public interface IDiskSpace
    {
        void SetFreeSpaceReference(string drive);
        double GetFreeSpaceMB(string drive);
    }

    public class DiskSpace : IDiskSpace
    {
        private string m_referenceDrive = string.Empty;

        /// <summary>
        /// The drive used when GetFreeSpaceMB is given an empty name.
        /// </summary>
        public void SetFreeSpaceReference(string drive)
        {
            m_referenceDrive = drive;
        }

        public double GetFreeSpaceMB(string drive)
        {
            if (string.IsNullOrEmpty(drive))
            {
                drive = string.IsNullOrEmpty(m_referenceDrive) ? Path.GetPathRoot(Directory.GetCurrentDirectory()) : m_referenceDrive;
            }

            return new DriveInfo(drive).AvailableFreeSpace / (1024.0 * 1024.0);
        }
    }
}
