/*
 * Low bits of the message header flag byte; they combine with |, for example S | DSIZ8 = 0x05.
 */
using System;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames;

[Flags]
public enum MessageFlags : byte
{
    None = 0x00,
   
    DSIZ8 = 0x01,
   
    DSIZ2 = 0x02,
   
    S = 0x04
}
