/*
 * Transport-neutral contract for a link to a device. Callers send whole byte arrays with SendAsync
 * and get incoming bytes pushed through the DataReceived event rather than by polling. State
 * changes and errors come through their own events, so a consumer usually subscribes to all three
 * before connecting. MaxTransmissionUnit and the two endpoints describe the link itself.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Pase.Connection.Events;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport;

/// <summary>
/// Interface for a connection to a Matter device
/// </summary>
public interface IConnection : IDisposable
{   
    /// <summary>
    /// Endpoint of the device at the other end, the counterpart of LocalEndPoint. It is typed as
    /// the abstract EndPoint, so an implementation is not limited to IPEndPoint.
    /// </summary>
    EndPoint RemoteEndPoint { get; }
    /// <summary>
    /// Maximum transmission unit (MTU) size
    /// </summary>
    int MaxTransmissionUnit { get; }
    
    /// <summary>
    /// Gets the local endpoint of the connection
    /// </summary>
    EndPoint LocalEndPoint { get; }
    
    /// <summary>
    /// Gets whether the connection is currently established
    /// </summary>
    bool Connected { get; }
    
    /// <summary>
    /// Event raised when data is received
    /// </summary>
    event EventHandler<DataReceivedEventArgs>? DataReceived;
    
    /// <summary>
    /// Event raised when the connection state changes
    /// </summary>
    event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;
    
    /// <summary>
    /// Event raised when a connection error occurs
    /// </summary>
    event EventHandler<ConnectionErrorEventArgs>? ConnectionError;
    
    /// <summary>
    /// Sends data to the remote endpoint
    /// </summary>
    /// <param name="data">Data to send</param>
    /// <returns>Task that completes when data has been sent</returns>
    Task SendAsync(byte[] data);
    
    void ConnectAsync();
    void ClearExchangePackets();
    /// <summary>
    /// Closes the connection
    /// </summary>
    /// <returns>Task that completes when the connection is closed</returns>
    Task DisconnectAsync();
}
