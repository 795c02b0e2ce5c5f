/*
 * Header bit flags for BLE transport frames; 0x10 and 0x80 have no member.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport.Btp;

[Flags]
internal enum BtpFlags : byte
{
    None = 0x00,
    Beginning = 0x01,
    Continuing = 0x02,
    Ending = 0x04,
    Acknowledgement = 0x08,
    Management = 0x20,
    Handshake = 0x40
}
