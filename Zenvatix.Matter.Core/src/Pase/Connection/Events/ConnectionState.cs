/*
 * Connection lifecycle states; Error stands apart from the orderly connect and disconnect cycle.
 */
namespace Zenvatix.Matter.Core.Pase.Connection.Events;

public enum ConnectionState
{   
    Disconnected,  
    Connecting,   
    Connected,     
    Disconnecting, 
    Error  
}
