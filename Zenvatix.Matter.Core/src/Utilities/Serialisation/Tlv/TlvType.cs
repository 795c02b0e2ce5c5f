/*
 * TLV element types numbered 0 to 11; EndOfContainer closes a Structure, Array or List.
 */
using System;

namespace Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

public enum TlvType
{
    SignedInt = 0,
    UnsignedInt = 1,
    Boolean = 2,
    Float = 3,
    Utf8String = 4,
    OctetString = 5,
    Null = 6,
    Structure = 7,
    Array = 8,
    List = 9,
    EndOfContainer = 10,
    Reserved = 11
}
