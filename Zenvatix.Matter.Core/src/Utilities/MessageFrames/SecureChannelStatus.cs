/*
 * 16-bit secure channel status codes whose values 0 to 4 match PaseStatusCode numerically.
 */
namespace Zenvatix.Matter.Core.Utilities.MessageFrames;

public enum SecureChannelStatus : ushort
{
    SessionEstablishmentSuccess = 0x0000,
    NoSharedTrustRoots = 0x0001,
    InvalidParameter = 0x0002,
    CloseSession = 0x0003,
    Busy = 0x0004
}
