using System;
using System.IO;

namespace Calranex.Utility
{
    /// <summary>
    /// writes time-stamped lines to the application's log file and to the console; [debug] lines go to the log file only
    /// </summary>
    public static class Logger
    {
        private static readonly object LogLock = new object();

        //the audit component that stored procedure calls send
        public static string ApplicationName { get; } = "MessageArchiver";

        /// <summary>
        /// the log file sits beside the executable as MessageArchiver.log
        /// </summary>
        private static readonly string LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ApplicationName + ".log");

        /// <summary>
        /// the third, fifth, sixth and seventh flags mark the kind of line at the callers and change nothing here
        /// </summary>
        public static void Log(string pText, bool pLogToFile = true, bool pLogToConsole = true, bool pQueryLine = false, bool pDebugLine = false,
                               bool pAlertLine = false, bool pUnused6 = false, bool pUnused7 = false)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, pText);
            // keeps lines from concurrent threads from interleaving and their file appends from
            // colliding
            lock (LogLock)
            {
                if (pLogToFile)
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                // debug lines never reach the console, even with pLogToConsole set
                if (pLogToConsole && !pDebugLine)
                {
                    Console.WriteLine(line);
                }
            }
        }
    }
}
