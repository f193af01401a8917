/*
 * Stand-in for the maker's InstInterface library: the installer's log, a text file in the temp
 * folder with one timestamped line a message.
 */
using System;
using System.IO;

namespace InstInterface
{
    public static class Logger
    {
        public enum MessageStatus
        {
            Info,
            Error
        }

        private static readonly object sync = new object();

        private static readonly string logPath = Path.Combine(Path.GetTempPath(), "InstHost.log");

        public static void Write(string message)
        {
            Write(message, MessageStatus.Info);
        }

        public static void Write(string message, Exception exception)
        {
            if (exception == null)
                Write(message, MessageStatus.Info);
            else
                Write(message + " " + exception, MessageStatus.Error);
        }

        public static void Write(string message, MessageStatus status)
        {
            try
            {
                lock (sync)
                {
                    File.AppendAllText(logPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{status}] {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
                // The log is best effort: a locked or missing temp folder does not stop the installer.
            }
        }
    }
}
