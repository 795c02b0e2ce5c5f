/*
 * Carries received bytes and the receiving connection to subscribers, with an optional raw form
 * and a UTC receive time.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Events
{
    /// <summary>
    /// Event arguments for data received events
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the received data
        /// </summary>
        public byte[] Data { get; }
        
        /// <summary>
        /// Gets the connection that received the data
        /// </summary>
        public Transport.IConnection Connection { get; }
        
        /// <summary>
        /// Gets the raw data (unprocessed)
        /// </summary>
        public byte[] RawData { get; }
        
        /// <summary>
        /// Gets the time when the data was received
        /// </summary>
        public DateTime ReceivedAt { get; }

        /// <summary>
        /// Initializes a new instance of the DataReceivedEventArgs class
        /// </summary>
        /// <param name="data">The received data</param>
        /// <param name="connection">The connection that received the data</param>
        /// <param name="rawData">The raw data (optional)</param>
        public DataReceivedEventArgs(byte[] data, Transport.IConnection connection, byte[] rawData = null)
        {
            // Data and connection are required, but RawData may be null; the arrays are stored as
            // given, not copied.
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            RawData = rawData;
            ReceivedAt = DateTime.UtcNow;
        }
    }
}
