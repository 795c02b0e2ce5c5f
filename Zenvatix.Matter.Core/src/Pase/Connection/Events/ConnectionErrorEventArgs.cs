/*
 * Carries an error raised by a connection to its subscribers, together with the connection, the
 * UTC time the arguments were built and whether the raiser marked the error recoverable.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Events
{
    /// <summary>
    /// Event arguments for connection error events
    /// </summary>
    public class ConnectionErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the exception that occurred
        /// </summary>
        public Exception Error { get; }
        
        /// <summary>
        /// Gets the connection associated with this event
        /// </summary>
        public Transport.IConnection Connection { get; }
        
        /// <summary>
        /// Gets the time when this event occurred
        /// </summary>
        public DateTime ErrorAt { get; }
        
        /// <summary>
        /// Gets whether this error is recoverable
        /// </summary>
        public bool IsRecoverable { get; }

        /// <summary>
        /// Initializes a new instance of the ConnectionErrorEventArgs class
        /// </summary>
        /// <param name="error">The exception that occurred</param>
        /// <param name="connection">The connection associated with this event</param>
        /// <param name="isRecoverable">Whether this error is recoverable</param>
        public ConnectionErrorEventArgs(Exception error, Transport.IConnection connection, bool isRecoverable = false)
        {
            // Both error and connection are required; isRecoverable defaults to false, so errors
            // count as unrecoverable unless the raiser says otherwise.
            Error = error ?? throw new ArgumentNullException(nameof(error));
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            IsRecoverable = isRecoverable;
            ErrorAt = DateTime.UtcNow;
        }
    }
}
