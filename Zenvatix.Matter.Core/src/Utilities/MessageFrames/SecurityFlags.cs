/*
 * Security flag bits. Unicast is zero, so HasFlag(Unicast) is true for every value; test Group
 * instead.
 */
using System;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames;

[Flags]
public enum SecurityFlags : byte
{
    Unicast = 0x00,
   
    Group = 0x01,
    
    P = 0x80,
   
    C = 0x40,
   
    MX = 0x20
}
