/*
 * The library's log. Each call goes to the host's sink when one is set, else to the console, and
 * gives back the formatted message.
 */
using System;

namespace Zenvatix.Matter.Shared;

public static class Logger
{
    public static ILogSink Sink { get; set; }

    public static string Debug(string module, string methodId, string fmt, params object[] args)
    {
        if (Sink != null) Sink.Debug(module, methodId, fmt, args);
        return Write("DEBUG", module, methodId, fmt, args);
    }

    public static string Info(string module, string methodId, string fmt, params object[] args)
    {
        if (Sink != null) Sink.Info(module, methodId, fmt, args);
        return Write("INFO", module, methodId, fmt, args);
    }

    public static string Warning(string module, string methodId, string fmt, params object[] args)
    {
        if (Sink != null) Sink.Warning(module, methodId, fmt, args);
        return Write("WARN", module, methodId, fmt, args);
    }

    public static string Error(string module, string methodId, string fmt, params object[] args)
    {
        if (Sink != null) Sink.Error(module, methodId, fmt, args);
        return Write("ERROR", module, methodId, fmt, args);
    }

    /// <summary>
    /// Starts a new section of the log under the given label.
    /// </summary>
    public static void ClearLog(string label)
    {
        string line = $"---------- {label} ----------";
        if (Sink != null) Sink.WriteLine(line);
        else Console.WriteLine(line);
    }

    private static string Write(string level, string module, string methodId, string fmt, params object[] args)
    {
        string message = args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
        message = $"[{level}] {module}.{methodId}: {message}";
        if (Sink == null) Console.WriteLine(message);
        return message;
    }
}
