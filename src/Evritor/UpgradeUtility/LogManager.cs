using System;
using System.IO;

namespace Evritor.UpgradeUtility
{
    /// <summary>
    /// Appends timestamped lines to the tool's log file in its working folder. A write that fails is
    /// dropped, since callers log from inside their own catch blocks.
    /// </summary>
    public static class LogManager
    {
        private static readonly object logFileLock = new object();

        public static void WriteMessage(string message)
        {
            WriteLine(message);
        }

        public static void WriteErrorLog(string sourceFile, string method, Exception ex)
        {
            WriteLine("Error in " + sourceFile + ", " + method + ": " + ex.Message);
        }

        private static void WriteLine(string text)
        {
            try
            {
                string logFolder = EFMTPaths.GetEFMTWorkingFolder(@"Evritor\EvritorFirmwareManagementTool");
                lock (logFileLock)
                {
                    Directory.CreateDirectory(logFolder);
                    File.AppendAllText(Path.Combine(logFolder, "EFMTLog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
