using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using IXVEVO.CommonTools.CSI;
using System.Threading;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Runs the helper service executable as a child process and tracks its life through a small
    /// state machine; state is kept in fields with no locking while a watcher thread also writes
    /// it.
    /// </summary>
    public class ServiceMarshallerProcessManager : IXVEVO.InstallManager.CSI.IServiceMarshallerProcessManager
    {
        private Process m_serviceProcess;
        // The helper's output and error text, read while it runs so that it never blocks on a full pipe.
        private StringBuilder m_serviceOutput = new StringBuilder();
        private const string m_serviceName = "hpbcsiServiceMarshaller";
        private ILogger m_logger;
        // Running indicates we think the process is running
        //Started is a transientt indicator that we intent for the process to become running
        //Stopping, indicates we think the service is in the process of shutting down
        //Stopped indicates we *know* that the process has terminated
        //When Stopping, we will Stop Process on Idle
        private enum ServiceMarshallerState { Started, Stopped, Running, Stopping };

        //give the service time to nicely close before we kill it off
        private int m_numberOfSecondsBeforeKill = 8;
        /// <summary>
        /// Poll step in seconds; the kill loop below counts in these steps, so it waits up to about
        /// 10 seconds (2, 4, 6, 8, then over 8) before killing.
        /// </summary>
        private int m_waitInterval = 2;
        
        // The amount of time after a shutdown request that we allow
        // for the service to exit before StartService starts anyway.
        // Be careful with this value if this fails to gracefully
        // stop then the service can be ignored for the lifetime of
        // the Install Manager.
        private int m_numberOfSecondsToWaitToStart = 12;

        private Thread m_smpmThread;
        private ServiceMarshallerState m_smState;

        public ServiceMarshallerProcessManager(ILogger logger)
        {
            m_logger = logger;
            m_smState = ServiceMarshallerState.Stopped;
        }

        /// <summary>
        /// True only if a process object exists, it has not exited, and the state is Started or
        /// Running, so a process started outside this class is never counted.
        /// </summary>
        public bool IsRunning()
        {
            bool isRunning = ( ServiceMarshallerState.Started == m_smState ) || ( ServiceMarshallerState.Running == m_smState );

            // The state is tested first: after a failed start the process object has no process, and
            // HasExited would throw.
            if (isRunning && (null != m_serviceProcess))
            {
                return m_serviceProcess.HasExited ? false : isRunning;
            }

            return false;
        }

        /// <summary>
        /// Only the Started to Running move is made here; in any other state the call does nothing.
        /// </summary>
        public void ReportChannelOk()
        {
            if (ServiceMarshallerState.Started == m_smState)
            {
                m_smState = ServiceMarshallerState.Running;
            }
        }

        //returns false if the service failed to start
        //check IsRunning to determine if it succeed
        public bool StartService(string eventName)
        {

            //prevent starting a service when we think one is running
            if (IsRunning())
            {
                // This is supposed to be initialized to a not running state.
                // This can happen if the Service was started before the Install Manager.
                m_logger.LogInfo("ServiceMarshaller is already running, Returning true", LogCat.Initialize);
                return true;
            }

            //We have gotten a request to start the process while the Idle method is calling Stop
            //We need to wait until the Idle method has finished stopping the processs before restarting
            int count = 0;
            // Waits about one second per pass for the watcher thread to set Stopped; after 13
            // passes the start gives up and returns false without launching.
            while (ServiceMarshallerState.Stopping == m_smState)
            {
                m_logger.LogInfo("ServiceMarshaller restart requested, but we are in the process of stopping. count: " + count, LogCat.Initialize);
                Thread.Sleep(1000);
                count++;
                if (count > m_numberOfSecondsToWaitToStart)
                {
                    m_logger.LogError("ServiceMarshaller restart requested, but it did not timeout after count. returning false", LogCat.Initialize);
                    return false;
                }
                
            }

            //we are not running and we have timed out waiting for the service to die in case its not
            //ensure we won't have a collision with any existing SM processes on the PC
            Process[] existingProcesses = System.Diagnostics.Process.GetProcessesByName(m_serviceName);
            // Any process with the helper's name is killed before launching, including one not
            // started by this class.
            foreach (Process p in existingProcesses)
            {
                try
                {
                    p.Kill();
                    p.WaitForExit(m_waitInterval * 1000);
                    m_logger.LogError("existing Service detected, killed it",LogCat.Initialize);
                }
                catch (InvalidOperationException)
                {
                    // It exited between the lookup and the kill.
                }
                p.Dispose();
            }

            //should be ready to start the process again
            if (null != m_serviceProcess)
            {
                m_serviceProcess.Dispose();
            }
            m_serviceProcess = new Process();
            // The executable is found relative to the working directory, and the event name is
            // passed as its only argument.
            ProcessStartInfo startInfo = new ProcessStartInfo("hpbcsiServiceMarshaller.exe" , eventName);
            startInfo.RedirectStandardOutput = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            m_logger.LogInfo("Starting Service with EventName: " + eventName, LogCat.Initialize);
            m_serviceProcess.StartInfo = startInfo;
            
            bool startResult = false;
            try
            {
                // State moves to Started only on a successful start; a launch failure is logged
                // and returns false with the state unchanged.
                m_serviceOutput = new StringBuilder();
                m_serviceProcess.OutputDataReceived += OnServiceOutput;
                m_serviceProcess.ErrorDataReceived += OnServiceOutput;
                startResult = m_serviceProcess.Start();
                if (startResult)
                {
                    m_smState = ServiceMarshallerState.Started;
                    m_serviceProcess.BeginOutputReadLine();
                    m_serviceProcess.BeginErrorReadLine();
                }
            }
            catch (Win32Exception e)
            {
                m_logger.LogError(e,LogCat.Initialize);
            }

            return startResult;
        }

        /// <summary>
        /// Returns at once; the wait and any kill happen on a separate thread, and a second call
        /// while stopping or stopped is ignored.
        /// </summary>
        public void ShutDownService()
        {
            // Prevent intentional throwing away of state proactively
            if (ServiceMarshallerState.Stopping == m_smState || 
                ServiceMarshallerState.Stopped == m_smState)
            {
                m_logger.LogInfo("ShutDownServiceMarshaller Stop Requested, State: " 
                                 + m_smState, LogCat.Initialize);
                return;
            }

            m_smState = ServiceMarshallerState.Stopping;

            //create a thread to watch for the service to shut down
            m_smpmThread = new Thread(WatchForServiceShutDown);
            m_smpmThread.Start();

            m_logger.LogInfo("ShutDownServiceMarshaller Started with Timeout " 
                             + m_numberOfSecondsBeforeKill, LogCat.Initialize);
        }

      
        /// <summary>
        /// Whether the process exits, is killed, or the wait throws, the state always ends as
        /// Stopped, so a waiting StartService can move on.
        /// </summary>
        private void WatchForServiceShutDown()
        {
            try
            {
                //poll in a background thread until the specified time elapses or the service has stopped
                int count = 0;
                while (!m_serviceProcess.HasExited)
                {
                    //break out of the while loop if we've waited longer than allowed for the process to terminate
                    if (count > m_numberOfSecondsBeforeKill)
                    {
                        m_logger.LogWarning("Request to Stop Service, Process has not exited. Attempting to Kill.",LogCat.Initialize);
                        if (!m_serviceProcess.HasExited)
                        {
                            m_serviceProcess.Kill();
                            m_serviceProcess.WaitForExit(m_waitInterval*1000);
                        }
                        break;
                    }
                    
                    m_logger.LogInfo("Waiting for service to exit " + count, LogCat.Initialize);
                
                    //wait until the service has exited
                    m_serviceProcess.WaitForExit(m_waitInterval * 1000);
                    // The count only grows by the step size, so the kill check fires on the first
                    // pass where the count goes past the kill limit.
                    count += m_waitInterval;
                }

                m_logger.LogInfo("Service Output: ", LogCat.Initialize);
                // The wait with no limit returns once the output read while the helper ran has all come in.
                m_serviceProcess.WaitForExit();
                lock (m_serviceOutput)
                {
                    m_logger.LogInfo(Environment.NewLine + m_serviceOutput, LogCat.Initialize);
                }
                m_logger.LogInfo("ServiceStopped", LogCat.Initialize);
                m_smState = ServiceMarshallerState.Stopped;
            }
            catch (Exception e)
            {
                m_logger.LogError("Caught exception while trying to stop service. Setting state to Stopped. " + e.Message, LogCat.Initialize);
                m_logger.LogError(e,LogCat.Initialize);
                m_smState = ServiceMarshallerState.Stopped;
            }
            return;
        }

        private void OnServiceOutput(object sender, DataReceivedEventArgs e)
        {
            if (null != e.Data)
            {
                lock (m_serviceOutput)
                {
                    m_serviceOutput.AppendLine(e.Data);
                }
            }
        }
      
    }
}
