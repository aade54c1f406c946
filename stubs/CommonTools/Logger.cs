// Replacement for IXVEVO.CommonTools.CSI (not in this repository): writes "time level category message" lines
// to the log file given to its constructor; safe to call from several threads.
using System;
using System.Globalization;
using System.IO;

namespace IXVEVO.CommonTools.CSI
{
    public class Logger : ILogger
    {
        private readonly string m_logFilePath;
        private readonly object m_lock = new object();

        public Logger(string logFilePath)
        {
            m_logFilePath = logFilePath;
        }

        public void LogInfo(string message, LogCat category)
        {
            Write("INFO", message, category);
        }

        public void LogWarning(string message, LogCat category)
        {
            Write("WARNING", message, category);
        }

        public void LogError(string message, LogCat category)
        {
            Write("ERROR", message, category);
        }

        public void LogError(Exception exception, LogCat category)
        {
            Write("ERROR", exception.ToString(), category);
        }

        private void Write(string level, string message, LogCat category)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + category + " " + message;

            lock (m_lock)
            {
                File.AppendAllText(m_logFilePath, line + Environment.NewLine);
            }
        }
    }
}
