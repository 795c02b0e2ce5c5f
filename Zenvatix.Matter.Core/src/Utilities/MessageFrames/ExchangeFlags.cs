/*
 * Bit flags for the exchange header byte. Each member is a single bit, so flags combine with |;
 * for example, a message that starts an exchange and asks for an acknowledgement carries I | R =
 * 0x05.
 */
using System;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames;

/// <summary>
/// Bits 0x20 to 0x80 have no member.
/// </summary>
[Flags]
public enum ExchangeFlags : byte
{
    /// <summary>
    /// No exchange flags (0x00)
    /// </summary>
    None = 0x00,
    
    /// <summary>
    /// I flag - Set when this message initiates a new exchange (Bit 0x01)
    /// </summary>
    I = 0x01,
    
    /// <summary>
    /// A flag - Set when this message acknowledges a previously received message (Bit 0x02)
    /// </summary>
    A = 0x02,
    
    /// <summary>
    /// R flag - Set when the sender requests an acknowledgement (Bit 0x04)
    /// </summary>
    R = 0x04,
    
    /// <summary>
    /// SX flag - Set when sender indicates it's operating in sender-exclusive mode (Bit 0x08)
    /// </summary>
    SX = 0x08,
    
    /// <summary>
    /// V flag - Set when sender provides Protocol Version field (Bit 0x10)
    /// </summary>
    V = 0x10
}
