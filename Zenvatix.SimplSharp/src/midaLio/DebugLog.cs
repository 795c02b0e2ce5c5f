using System;
using Crestron.SimplSharp;

namespace midaLio
{
    internal static class DebugLog
    {
        /// <summary>
        /// Prepares the text information to be logged.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static string PrepareArgs(string format, params object[] args)
        {
            if (args.Length > 0)
                format = string.Format(format, args);

            return format;
        }

        /// <summary>
        /// Log a message through the given writer
        /// </summary>
        /// <param name="writeMessage"></param>
        /// <param name="method"></param>
        /// <param name="subject"></param>
        /// <param name="text"></param>
        /// <param name="args"></param>
        public static void DebugLog2(Action<string> writeMessage, string method, string subject, string text, params object[] args)
        {
            string logMessage = PrepareArgs(text, args);
            writeMessage($"Zenvatix Debug:{method} - {subject}: {logMessage}");
        }

        /// <summary>
        /// Log a message to the processors error log when enabled
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="method"></param>
        /// <param name="subject"></param>
        /// <param name="text"></param>
        /// <param name="args"></param>
        public static void DebugLogIf(bool enable, string method, string subject, string text, params object[] args)
        {
            if (enable)
            {
                string logMessage = PrepareArgs(text, args);
                ErrorLog.Notice($"Zenvatix Debug:{method} - {subject}: {logMessage}");
            }
        }

        #region Log Levels

        public static void LogError(string component, string subject, string text, params object[] args)
        {
            string logMessage = PrepareArgs(text, args);
            ErrorLog.Error($"Zenvatix:{component} - {subject}: {logMessage}");
        }

        public static void LogWarn(string component, string subject, string text, params object[] args)
        {
            string logMessage = PrepareArgs(text, args);
            ErrorLog.Warn($"Zenvatix:{component} - {subject}: {logMessage}");
        }

        public static void LogNotice(string component, string subject, string text, params object[] args)
        {
            string logMessage = PrepareArgs(text, args);
            ErrorLog.Notice($"Zenvatix:{component} - {subject}: {logMessage}");
        }

        public static void LogTrace(string component, string subject, string text, params object[] args)
        {
        }
        #endregion
    }
}
