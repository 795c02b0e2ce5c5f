/*
 * One-byte tags that identify each record in a Thread dataset. The values are not contiguous, so a
 * tag between them has no member.
 */
namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
    public enum ThreadDatasetTlv : byte
    {
        Channel = 0x00,

        PanId = 0x01,

        ExtendedPanId = 0x02,

        NetworkName = 0x03,

        Pskc = 0x04,

        NetworkKey = 0x05,

        MeshLocalPrefix = 0x07,

        SecurityPolicy = 0x0C,

        ActiveTimestamp = 0x0E,

        PendingTimestamp = 0x33,

        DelayTimer = 0x34,

        ChannelMask = 0x35
    }
}
