using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Logging
{
    /// <summary>
    /// Trace lines, written to the log at debug level.
    /// </summary>
    internal static class Tracer
    {
        internal static void EarlyTrace(string message) => Logger.Debug("Control.Tracer", "EarlyTrace", message);
    }
}
