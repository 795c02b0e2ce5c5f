/*
 * 16-bit protocol identifiers, contiguous from 0x0000 to 0x0003.
 */
namespace Zenvatix.Matter.Core.Pase.Protocol;

public enum ProtocolType : ushort
{
    SecureChannel = 0x0000,           
    InteractionModel = 0x0001,       
    BDX = 0x0002,                     
    UserDirectedCommissioning = 0x0003,
}
