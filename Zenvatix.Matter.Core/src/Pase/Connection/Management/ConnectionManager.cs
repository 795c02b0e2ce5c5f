/*
 * Builds UDP connections to devices and resolves device names to addresses. CreateConnection gives
 * a link-local IPv6 address without a scope ID the one of the first active interface that has one,
 * creates the UdpConnection, hooks its error event to logging and connects its socket.
 * GetIpFromMdnsName looks names up in the result of an mDNS browse that it runs on each call and
 * keeps in a static list. The file also holds event argument types for connection and session
 * creation and removal, and a session statistics record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Discovery.Clients;
using Zenvatix.Matter.Core.Discovery.Models;
using Zenvatix.Matter.Core.Pase.Connection.Events;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Pase.Connection.Management
{
    /// <summary>
    /// Static manager for Matter UDP connections
    /// Handles connection creation and event subscription
    /// </summary>
    public static class ConnectionManager
    {
        private const string MOD = "Matter/ConnectionManager";
        
        /// <summary>
        /// Filled anew by each GetIpFromMdnsName call, so a device added or moved since the last
        /// lookup is found where it is now.
        /// </summary>
        static List<DiscoveredDevice> _discoveredDevices = new List<DiscoveredDevice>();

        /// <summary>
        /// Event raised when a connection is created
        /// </summary>
        public static event EventHandler<ConnectionCreatedEventArgs> ConnectionCreated;

        /// <summary>
        /// Event raised when a connection is removed
        /// </summary>
        public static event EventHandler<ConnectionRemovedEventArgs> ConnectionRemoved;        

        /// <summary>
        /// Creates a new UDP connection to target device
        /// </summary>
        /// <param name="ipAddress">Target IP address of the Matter device</param>
        /// <param name="port">Target port (typically MatterTransportConstants.MatterPort)</param>
        /// <returns>Connected UdpConnection instance</returns>
        public static Transport.IConnection CreateConnection(IPAddress ipAddress, int port)
        {
            if (ipAddress == null) throw new ArgumentNullException(nameof(ipAddress));

            try
            {
                Logger.Debug(MOD, nameof(CreateConnection), $"ConnectionManager: Creating new connection to at {ipAddress}:{port}");

                // Link-local IPv6 addresses need a scope ID
                var targetAddress = ipAddress;                

                // Link-local IPv6 addresses need a scope ID to pick an interface; other addresses
                // pass through unchanged.
                // An address that already names its interface keeps it.
                if (targetAddress.AddressFamily == AddressFamily.InterNetworkV6 && targetAddress.IsIPv6LinkLocal && targetAddress.ScopeId == 0)
                {
                    // Throws InvalidOperationException if no interface qualifies; the catch below
                    // logs it and rethrows.
                    var appropriateScopeId = GetLinkLocalScopeId();
                    // A copy takes the scope ID, so the caller's address is left as it was.
                    targetAddress = new IPAddress(targetAddress.GetAddressBytes(), appropriateScopeId);
                    Logger.Debug(MOD ,nameof(CreateConnection), $"Applied ScopeId {appropriateScopeId} to IPv6 {targetAddress}");
                }                

                var endpoint = new IPEndPoint(targetAddress, port);
                // ConnectAsync binds and connects the socket before it returns, so a failure to do
                // so reaches the catch below.
                var connection = new UdpConnection(endpoint);

                // Subscribe to events
                SubscribeToConnectionEvents(connection);

                // Open the connection

                connection.ConnectAsync();

                var connectionKey = GetConnectionKey(targetAddress, port);

                Logger.Debug(MOD, nameof(CreateConnection), $"ConnectionManager: Successfully connected to {targetAddress}:{port}");
                 
                return connection;
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, nameof(CreateConnection), $"ConnectionManager: Failed to create connection to {ipAddress}:{port} : {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Browses on every call; the first device whose DeviceName equals mdnsName exactly,
        /// case-sensitive, wins, and null is returned if none does.
        /// </summary>
        public static async Task<IPAddress> GetIpFromMdnsName(MdnsClient mdnsClient, string mdnsName)
        {
            _discoveredDevices = (await mdnsClient.BrowseAllMatterServicesAsync()).ToList();

            var match = _discoveredDevices.FirstOrDefault(d => d.DeviceName == mdnsName);
            return match?.IpAddress;
        }


        /// <summary>
        /// Subscribes to events from a connection
        /// </summary>
        /// <param name="connection">The connection to subscribe to</param>
        private static void SubscribeToConnectionEvents(IConnection connection)
        {
            // Only the error event is hooked, and its handler just logs.
            if (connection == null) return;

            connection.ConnectionError += OnConnectionError;
        }

        /// <summary>
        /// Handles connection error events
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Connection error event arguments</param>
        private static void OnConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            Logger.Error(MOD, nameof(OnConnectionError), $"ConnectionManager: Connection error - " + e.Error.Message);
        }

        /// <summary>
        /// Generates a unique key for a connection based on remote endpoint
        /// </summary>
        /// <param name="ipAddress">Remote IP address</param>
        /// <param name="port">Remote port</param>
        /// <returns>Unique connection key</returns>
        private static string GetConnectionKey(IPAddress ipAddress, int port)
        {
            return $"{ipAddress}:{port}";
        }

        /// <summary>
        /// Finds the appropriate scope ID for link-local IPv6 communication
        /// </summary>
        /// <returns>Scope ID of the first active link-local interface</returns>
        /// <exception cref="InvalidOperationException">No active IPv6 link-local interface was found</exception>
        private static long GetLinkLocalScopeId()
        {
            // Interfaces are taken in the order the platform returns them; the first Up interface
            // with any link-local IPv6 unicast address sets the scope ID, whichever interface
            // actually reaches the target.
            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    var ipProperties = networkInterface.GetIPProperties();

                    foreach (var unicastAddress in ipProperties.UnicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6 &&
                            unicastAddress.Address.IsIPv6LinkLocal)
                        {
                            // Found active IPv6 link-local interface
                            return unicastAddress.Address.ScopeId;
                        }
                    }
                }
            }

            throw new InvalidOperationException("No active IPv6 link-local interface found");
        }        
    }

    /// <summary>
    /// Event arguments for connection created event
    /// </summary>
    public class ConnectionCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the created connection
        /// </summary>
        public IConnection Connection { get; }
        
        /// <summary>
        /// Gets the IP address of the connection
        /// </summary>
        public IPAddress IPAddress { get; }
        
        /// <summary>
        /// Gets the port of the connection
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Initializes a new instance of the ConnectionCreatedEventArgs class
        /// </summary>
        /// <param name="connection">The created connection</param>
        /// <param name="ipAddress">The IP address of the connection</param>
        /// <param name="port">The port of the connection</param>
        public ConnectionCreatedEventArgs(IConnection connection, IPAddress ipAddress, int port)
        {
            // Connection and address are required; the port is not range-checked.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            IPAddress = ipAddress ?? throw new ArgumentNullException(nameof(ipAddress));
            Port = port;
        }
    }

    /// <summary>
    /// Event arguments for connection removed event
    /// </summary>
    public class ConnectionRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the removed connection
        /// </summary>
        public IConnection Connection { get; }

        /// <summary>
        /// Initializes a new instance of the ConnectionRemovedEventArgs class
        /// </summary>
        /// <param name="connection">The removed connection</param>
        public ConnectionRemovedEventArgs(IConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }
    }

    /// <summary>
    /// Event arguments for session created event
    /// </summary>
    public class SessionCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the created session
        /// </summary>
        public Session.SessionContext Session { get; }

        /// <summary>
        /// Initializes a new instance of the SessionCreatedEventArgs class
        /// </summary>
        /// <param name="session">The created session</param>
        public SessionCreatedEventArgs(Session.SessionContext session)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
        }
    }

    /// <summary>
    /// Event arguments for session removed event
    /// </summary>
    public class SessionRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the removed session
        /// </summary>
        public Session.SessionContext Session { get; }

        /// <summary>
        /// Initializes a new instance of the SessionRemovedEventArgs class
        /// </summary>
        /// <param name="session">The removed session</param>
        public SessionRemovedEventArgs(Session.SessionContext session)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
        }
    }

    /// <summary>
    /// Statistics information for session management
    /// </summary>
    public class SessionManagerStatistics
    {
        /// <summary>
        /// Gets or sets the total number of sessions
        /// </summary>
        public int TotalSessions { get; set; }
        
        /// <summary>
        /// Gets or sets the number of active sessions
        /// </summary>
        public int ActiveSessions { get; set; }
        
        /// <summary>
        /// Gets or sets the number of secure sessions
        /// </summary>
        public int SecureSessions { get; set; }
        
        /// <summary>
        /// Gets or sets the number of idle sessions
        /// </summary>
        public int IdleSessions { get; set; }
        
        /// <summary>
        /// Gets or sets the number of sessions near expiration
        /// </summary>
        public int NearExpirationSessions { get; set; }
        
        /// <summary>
        /// Gets or sets the number of configured session parameters
        /// </summary>
        public int ConfiguredSessionParameters { get; set; }

        /// <summary>
        /// Returns a string representation of these statistics
        /// </summary>
        public override string ToString()
        {
            // Formats all six counters on one line.
            return $"Sessions[Total: {TotalSessions}, Active: {ActiveSessions}, Secure: {SecureSessions}, " +
                   $"Idle: {IdleSessions}, Near Expiration: {NearExpirationSessions}, " +
                   $"Configured Parameters: {ConfiguredSessionParameters}]";
        }
    }
}
