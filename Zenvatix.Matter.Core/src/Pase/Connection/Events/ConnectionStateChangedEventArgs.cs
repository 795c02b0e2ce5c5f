/*
 * Carries a connection's previous and current state to subscribers, stamped in UTC when the
 * arguments are built.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Events
{
    /// <summary>
    /// Event arguments for connection state change events
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the previous state before the change
        /// </summary>
        public ConnectionState PreviousState { get; }
        
        /// <summary>
        /// Gets the current state after the change
        /// </summary>
        public ConnectionState CurrentState { get; }
        
        /// <summary>
        /// Gets the connection associated with this event
        /// </summary>
        public Transport.IConnection Connection { get; }
        
        /// <summary>
        /// Gets the time when the state change occurred
        /// </summary>
        public DateTime ChangedAt { get; }

        /// <summary>
        /// Initializes a new instance of the ConnectionStateChangedEventArgs class
        /// </summary>
        /// <param name="previousState">The previous state before the change</param>
        /// <param name="currentState">The current state after the change</param>
        /// <param name="connection">The connection associated with this event</param>
        public ConnectionStateChangedEventArgs(ConnectionState previousState, ConnectionState currentState, Transport.IConnection connection)
        {
            // The two states are not compared, so a change to the same state is accepted.
            PreviousState = previousState;
            CurrentState = currentState;
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            ChangedAt = DateTime.UtcNow;
        }
    }
}
