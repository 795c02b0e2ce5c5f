/*
 * Stands in for the Crestron SDK's SSH client (Crestron.SimplSharp.Ssh). It reaches the processor's
 * own console, which is this host: each command is shown on the console and kept in
 * CommandsReceived; the result and error are empty and the exit status is 0.
 */
using System;
using System.Collections.Concurrent;

namespace Crestron.SimplSharp.Ssh
{
    public abstract class AuthenticationMethod
    {
    }

    public class PasswordAuthenticationMethod : AuthenticationMethod
    {
        public PasswordAuthenticationMethod(string username, byte[] password) { }
    }

    public class ConnectionInfo
    {
        public ConnectionInfo(string host, string username, params AuthenticationMethod[] authenticationMethods) { }
    }

    public class SshCommand
    {
        public string Result => string.Empty;

        public int ExitStatus => 0;

        public string Error => string.Empty;
    }

    public class SshClient : IDisposable
    {
        /// <summary>Every command the console received, in order.</summary>
        public static readonly ConcurrentQueue<string> CommandsReceived = new ConcurrentQueue<string>();

        public SshClient(ConnectionInfo connectionInfo) { }

        public void Connect() { }

        public SshCommand RunCommand(string commandText)
        {
            CrestronConsole.PrintLine("SSH console: " + commandText);
            CommandsReceived.Enqueue(commandText);
            return new SshCommand();
        }

        public void Dispose() { }
    }
}
