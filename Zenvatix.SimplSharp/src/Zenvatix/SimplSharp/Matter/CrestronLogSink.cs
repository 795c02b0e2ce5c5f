/*
 * Passes the device library's log calls to DebugLog, mapping Info to notice, Warning to warn,
 * Error to error and Debug to trace. Module, method id, format and arguments are passed on
 * unchanged.
 */
using Zenvatix.Matter.Shared;
using midaLio;
using Crestron.SimplSharp;

namespace Zenvatix.SimplSharp.Matter
{
    public class CrestronLogSink : ILogSink
    {
        public CrestronLogSink() { }

        public void Info(string module, string methodId, string fmt, params object[] args)
        {
            DebugLog.LogNotice(module, methodId, fmt, args);
        }
        public void Warning(string module, string methodId, string fmt, params object[] args)
        {
            DebugLog.LogWarn(module, methodId, fmt, args);
        }
        public void Error(string module, string methodId, string fmt, params object[] args)
        {

            DebugLog.LogError(module, methodId, fmt, args);
        }
        public void Debug(string module, string methodId, string fmt, params object[] args)
        {
            // Debug messages are sent at the trace level.
            DebugLog.LogTrace(module, methodId, fmt, args);
        }

        /// <summary>
        /// Prints straight to the controller console, with no module, method id or level attached.
        /// </summary>
        public void WriteLine(string message)
        {
            CrestronConsole.PrintLine(message);
        }
    }
}
