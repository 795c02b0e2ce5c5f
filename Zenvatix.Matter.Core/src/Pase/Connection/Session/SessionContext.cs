/*
 * Holds per-session state for a UDP exchange with a device: the connection, local and remote
 * session IDs, the secure flag, type, node IDs and timestamps. SessionContext does no I/O itself;
 * it reads liveness and endpoints from the connection. SessionKeys separately holds the three key
 * arrays from session establishment, and its Clear method zeroes them in place.
 */
using System;
using System.Net;
using System.Security.Cryptography;

namespace Zenvatix.Matter.Core.Pase.Connection.Session
{
    /// <summary>
    /// Context information for a UDP session with a Matter device
    /// Sessions can be either unsecured (before authentication) or secure (after authentication)
    /// </summary>
    public class SessionContext
    {
        /// <summary>
        /// Remote session ID used while a PASE session is still unsecured.
        /// </summary>
        private const ushort UNSECURED_SESSION_ID = 0x0000;

        /// <summary>
        /// The UDP connection for this session
        /// </summary>
        public Transport.IConnection Connection { get; }
                
        /// <summary>
        /// Local session identifier
        /// </summary>
        public ushort LocalSessionId { get; set; }
        
        /// <summary>
        /// Remote session identifier
        /// </summary>
        public ushort RemoteSessionId { get; set; }

        /// <summary>
        /// Indicates if this is a secure session (after PASE is complete)
        /// </summary>
        public bool IsSecure { get; set; }
                
        public SessionType Type { get; set; }
        
        public DateTime CreatedAt { get; }
        public DateTime LastUsedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// MinValue means PaseSuccess has not been called.
        /// </summary>
        public DateTime PaseSuccessAt { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The constructor rejects a null connection, so this reflects the connection's own
        /// Connected flag.
        /// </summary>
        public bool IsActive => Connection?.Connected ?? false;
        
        public ulong SourceNodeId { get; set; } = 0;
        public ulong ResponderNodeId { get; set; } = 0;
        public bool Initiator { get; set; } = false;

        /// <summary>
        /// Stored as passed and not checked against the connection's endpoint.
        /// </summary>
        public IPAddress IPAddress { get; set; }
        public int Port { get; set; }

        public SessionContext(  IPAddress iPAddress,
                                int port,
                                Transport.IConnection connection, 
                                ushort localSessionId, 
                                SessionType type, 
                                ulong sourceNodeId)
        {
            IPAddress = iPAddress;
            Port = port;
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            LocalSessionId = localSessionId;
            Type = type;
            SourceNodeId = sourceNodeId;
            CreatedAt = DateTime.UtcNow;
            LastUsedAt = DateTime.UtcNow;

            // For other session types IsSecure and RemoteSessionId keep their defaults, false and
            // 0.
            if (type == SessionType.Pase)
            {
                // Operational session starts as unsecured until PASE completes
                IsSecure = false;
                RemoteSessionId = UNSECURED_SESSION_ID;
            }
        }

        /// <summary>
        /// Updates the last used timestamp
        /// </summary>
        public void Touch()
        {
            LastUsedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Records a PASE success
        /// </summary>
        public void PaseSuccess()
        {
            PaseSuccessAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the remote endpoint for this session
        /// </summary>
        public EndPoint GetRemoteEndPoint() => Connection?.RemoteEndPoint;

        /// <summary>
        /// Gets the local endpoint for this session
        /// </summary>
        public EndPoint GetLocalEndPoint() => Connection?.LocalEndPoint;

        /// <summary>
        /// Returns a string representation of this session
        /// </summary>
        public override string ToString()
        {
            // Builds a one-line summary; IsActive is read live from the connection each time.
            string secureLabel = IsSecure ? "Secure" : "Unsecured";
            return $"Session[Local: {LocalSessionId}, Remote: {RemoteSessionId}, Type: {Type}, " +
                   $"{secureLabel}, Active: {IsActive}]";
        }   
    }

    /// <summary>
    /// Session key material established by PASE or CASE. The shape is fixed by PASE
    /// (SPAKE2+, Section 4.14.2.4.1: I2rKey, R2iKey and an AttestationChallenge).
    /// </summary>
    public class SessionKeys
    {
        public byte[] I2rKey { get; set; } = null;
        public byte[] R2iKey { get; set; } = null;
        public byte[] AttestationChallenge { get; set; } = null;

        /// <summary>
        /// The arrays are kept by reference, so Clear also zeroes the caller's arrays.
        /// </summary>
        public SessionKeys(byte[] I2rKey, byte[] r2iKey, byte[] attestationChallenge)
        {
            this.I2rKey = I2rKey ?? throw new ArgumentNullException(nameof(I2rKey));
            this.R2iKey = r2iKey ?? throw new ArgumentNullException(nameof(r2iKey));
            this.AttestationChallenge = attestationChallenge ?? throw new ArgumentNullException(nameof(attestationChallenge));
        }

        /// <summary>
        /// Clears the sensitive key matrials from the session context
        /// </summary>
        public void Clear()
        {
            // Zeroes each array in place and keeps the references, so the properties then return
            // zero-filled arrays of the same length.
            if (I2rKey != null)
            {
                Array.Clear(I2rKey, 0, I2rKey.Length);
            }
            if (R2iKey != null)
            {
                Array.Clear(R2iKey, 0, R2iKey.Length);
            }
            if (AttestationChallenge != null)
            {
                Array.Clear(AttestationChallenge, 0, AttestationChallenge.Length);
            }
        }
    }
}
