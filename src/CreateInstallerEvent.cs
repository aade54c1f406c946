using System;
using System.Threading;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Creates the named event that is handed to the helper service at start; the name is unique for
    /// each installer run.
    /// </summary>
    public class CreateInstallerEvent : ICreateInstallerEvent
    {
        private EventWaitHandle m_installerEvent;

        public CreateInstallerEvent()
        {
            EventName = "InstallerEvent" + Guid.NewGuid().ToString("N");
            m_installerEvent = new EventWaitHandle(false, EventResetMode.ManualReset, EventName);
        }

        public string EventName { get; private set; }

        public void CloseEvent()
        {
            if (m_installerEvent != null)
            {
                m_installerEvent.Close();
                m_installerEvent = null;
            }
        }
    }
}
