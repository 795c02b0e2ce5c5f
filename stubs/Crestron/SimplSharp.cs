/*
 * Stands in for the Crestron SDK's Crestron.SimplSharp namespace (and the MD5 of its Cryptography
 * namespace): strings, locks, the processor's console and error log, here written to the console.
 */
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    /// <summary>A string handed between SIMPL# and SIMPL+.</summary>
    public class SimplSharpString
    {
        private readonly string text;

        public SimplSharpString(string text) { this.text = text; }

        public static implicit operator SimplSharpString(string s) => new SimplSharpString(s);

        public static implicit operator string(SimplSharpString s) => s?.text;

        public override string ToString() => text ?? string.Empty;
    }

    public class CCriticalSection
    {
    }

    /// <summary>An auto-reset event, not signalled at first.</summary>
    public class CEvent
    {
        private readonly AutoResetEvent handle = new AutoResetEvent(false);

        public void Close() => handle.Dispose();

        public bool Reset() => handle.Reset();

        public bool Set() => handle.Set();

        public bool Wait(int timeOutInMs) => handle.WaitOne(timeOutInMs);
    }

    public class CMutex
    {
        private readonly Mutex mutex = new Mutex(false);

        public void Close() => mutex.Dispose();

        public void ReleaseMutex() => mutex.ReleaseMutex();

        public bool WaitForMutex() => mutex.WaitOne();
    }

    /// <summary>The processor's console: this process's standard output.</summary>
    public static class CrestronConsole
    {
        public static void PrintLine(string message, params object[] args)
        {
            Console.WriteLine(args.Length > 0 ? string.Format(message, args) : message);
        }
    }

    /// <summary>The processor's error log, written to the console with its level.</summary>
    public static class ErrorLog
    {
        public static void Notice(string message, params object[] args) => CrestronConsole.PrintLine("Notice: " + message, args);

        public static void Warn(string message, params object[] args) => CrestronConsole.PrintLine("Warning: " + message, args);

        public static void Error(string message, params object[] args) => CrestronConsole.PrintLine("Error: " + message, args);
    }
}

namespace Crestron.SimplSharp.Cryptography
{
    /// <summary>Hands on to .NET's MD5.</summary>
    public sealed class MD5
    {
        public static MD5 Create() => new MD5();

        public byte[] ComputeHash(byte[] buffer) => System.Security.Cryptography.MD5.HashData(buffer);
    }
}
