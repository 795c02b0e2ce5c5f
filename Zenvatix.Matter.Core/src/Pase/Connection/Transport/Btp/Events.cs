/*
 * Defines the exception type for BTP failures and the two event payloads BtpSession raises: a
 * reassembled message, and a session error with a flag for whether the close was expected.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport.Btp
{
    /// <summary>
    /// Exception describing a BTP protocol or session failure.
    /// </summary>
    public class BtpException : Exception
    {
        public BtpException(string message) : base(message) { }
        public BtpException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A complete Matter message has been reassembled and is ready for the secure layer.</summary>
    internal class BtpMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the array passed in, not a copy.
        /// </summary>
        internal byte[] Message { get; }

        internal BtpMessageReceivedEventArgs(byte[] message)
        {
            Message = message;
        }
    }

    /// <summary>Raised when the BTP session fails and must be treated as dead.</summary>
    internal class BtpSessionErrorEventArgs : EventArgs
    {
        internal Exception Error { get; }

        /// <summary>True when the close was requested locally rather than caused by a fault.</summary>
        internal bool Expected { get; }

        internal BtpSessionErrorEventArgs(Exception error, bool expected)
        {
            Error = error;
            // FailSession always passes false; a peripheral disconnect passes on the peripheral's
            // own flag.
            Expected = expected;
        }
    }
}
