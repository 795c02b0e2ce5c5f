/*
 * Converts trees of TLV elements to Matter TLV bytes and back. Serialise walks the tree depth
 * first through EncodeElement. Each element gets its value width first, then a control octet that
 * combines the tag form and the element type, then the tag bytes, then its value. Containers
 * recurse into their children and close with the end-of-container byte 0x18. Deserialise reads the
 * same shape back through DecodeElement, which splits the control octet, reads the tag, and either
 * builds a scalar or passes the work to ReadContainer; ReadContainer keeps decoding children until
 * DecodeElement returns null. Multi-byte integers, lengths and tags are little-endian in both
 * directions.
 */
using System;
using System.IO;
using System.Text;

namespace Zenvatix.Matter.Core.Utilities.Serialisation.Tlv
{
    /// <summary>
    ///     Reference TLV serialiser / deserialiser following Matter spec NN-1.
    /// </summary>
    public static class TlvSerialiser
    {
        #region Serialisation

        /// <summary>
        ///     Serialises an element tree into a byte[] according to Matter TLV specification NN.1.
        /// </summary>
        /// <param name="element">Root element (usually an <see cref="ATlvContainer" /> such as Structure).</param>
        /// <returns>Serialised byte array.</returns>
        public static byte[] Serialise(ATlvElement element)
        {
            using (var ms = new MemoryStream())
            {
                EncodeElement(element, ms);
                return ms.ToArray();
            }
        }

        private static void EncodeElement(ATlvElement el, Stream stream)
        {
            // lenExp goes into the low two bits of the control octet and lenSize is the byte count
            // it stands for. Both stay 0 for types with no width, such as Null and the containers.
            // flag carries a boolean's value, which lives in the control octet rather than after
            // it.
            byte lenExp = 0, lenSize = 0;
            var flag = false;

            switch (el)
            {
                case TlvUnsignedInteger ui:
                    // Unsigned values take the narrowest of 1, 2, 4 or 8 bytes: 300 exceeds 0xFF,
                    // so exp is 1 and size is 2, giving type bits 0x04 | 1 = 0x05.
                    DeriveLength(ui.Value, out lenExp, out lenSize);
                    break;
                case TlvSignedInteger si:
                    // Signed values are sized by their two's complement range: -128 fits in one
                    // byte, while -129 needs two.
                    DeriveSignedLength(si.Value, out lenExp, out lenSize);
                    break;
                case TlvFloat _:
                    DeriveLength(8, out lenExp, out lenSize);
                    break;
                case TlvUtf8String u8:
                    // For strings the width describes the length prefix, not the data: a 300 byte
                    // string gets a two byte length and control bits 0x0C | 1 = 0x0D.
                    // WriteLengthPrefixed later derives the prefix width again from the same byte
                    // count, so the control octet and the prefix agree.
                    DeriveLength((ulong)Encoding.UTF8.GetByteCount(u8.Value), out lenExp, out lenSize);
                    break;
                case TlvOctetString os:
                    DeriveLength((ulong)os.Value.Length, out lenExp, out lenSize);
                    break;
                case TlvBoolean b:
                    flag = b.Value;
                    break;
            }

            // Control octet
            var co = EncodeControlOctet(el, lenExp, lenSize, flag, out var tagLen);
            // The control octet goes first because a reader needs the tag form and the type before
            // it can parse anything that follows.
            stream.WriteByte(co);

            // Tag-number
            WriteTag(el.Tag, tagLen, stream);

            // Value / length prefix
            switch (el)
            {
                // Booleans and Null match no case here, so nothing follows their tag.
                case TlvUnsignedInteger ui:
                    WriteUIntLE(ui.Value, lenSize, stream);
                    break;
                case TlvSignedInteger si:
                    // Casting to ulong keeps the two's complement bit pattern, and writing only
                    // the lenSize low bytes narrows it to the width chosen above: -1 with size 1
                    // becomes the single byte 0xFF.
                    WriteUIntLE((ulong)si.Value, lenSize, stream);
                    break;
                case TlvUtf8String u8:
                    var utfBytes = Encoding.UTF8.GetBytes(u8.Value ?? "");
                    WriteLengthPrefixed(utfBytes, stream);
                    break;
                case TlvOctetString os:
                    WriteLengthPrefixed(os.Value ?? Array.Empty<byte>(), stream);
                    break;
                case TlvFloat _:
                    throw new NotImplementedException("Float serialisation not implemented yet.");
                // Containers carry no length; their extent is the children that follow and the
                // 0x18 byte, which ReadContainer uses to stop.
                case ATlvContainer cont:
                    foreach (var child in cont.Children) EncodeElement(child, stream);
                    stream.WriteByte(0x18); // End-of-Container
                    break;
            }
        }

        /// <summary>
        /// Builds the control octet with the tag form in the top three bits and the element type in
        /// the low five. It reports through tagLen how many tag bytes WriteTag must emit.
        /// </summary>
        private static byte EncodeControlOctet(ATlvElement el, byte lenExp, byte lenSize, bool flag, out byte tagLen)
        {
            byte ctrl = 0;
            tagLen = 0;

            // The identifier's own size chooses between the short and long forms of the profile
            // tags: an identifier above 0xFFFF gives tagExp 2 and so the four byte form.
            DeriveLength(el.Tag.Identifier, out var tagExp, out tagLen);

            switch (el.Tag.Control)
            {
                case TagControl.Anonymous:
                    break;
                case TagControl.ContextSpecific:
                    // A context tag is a single byte, so identifiers above 255 are rejected rather
                    // than truncated.
                    if (el.Tag.Identifier > 0xFF)
                        throw new ArgumentOutOfRangeException("Context specific identifiers must be <= 255");
                    ctrl |= 0x20;
                    tagLen = 1;
                    break;
                case TagControl.CommonProfile:
                    ctrl |= (byte)(tagExp >= 2 ? 0x60 : 0x40);
                    tagLen = (byte)(tagExp >= 2 ? 4 : 2);
                    break;
                case TagControl.ImplicitProfile:
                    ctrl |= (byte)(tagExp >= 2 ? 0xA0 : 0x80);
                    tagLen = (byte)(tagExp >= 2 ? 4 : 2);
                    break;
                case TagControl.FullyQualified:
                    // Fully qualified tags use eight bytes only when the identifier needs all
                    // eight; otherwise they use six.
                    ctrl |= (byte)(tagExp == 3 ? 0xE0 : 0xC0);
                    tagLen = (byte)(tagExp == 3 ? 8 : 6);
                    break;
            }

            // Type codes sit in bits 0 to 4, and for sized types the low two bits hold lenExp. A
            // context tag (0x20) on a one byte unsigned integer (0x04 | 0) therefore gives 0x24.
            switch (el.Type)
            {
                case TlvType.SignedInt:
                    ctrl |= 0x00;
                    ctrl |= lenExp;
                    break;
                case TlvType.UnsignedInt:
                    ctrl |= 0x04;
                    ctrl |= lenExp;
                    break;
                case TlvType.Boolean:
                    ctrl |= 0x08;
                    // A boolean has no value bytes: false is 0x08 and true is 0x09.
                    ctrl |= (byte)(flag ? 1 : 0);
                    break;
                case TlvType.Float:
                    ctrl |= 0x08;
                    ctrl |= lenSize == 4 ? (byte)0x10 : (byte)0x11;
                    break;
                case TlvType.Utf8String:
                    ctrl |= 0x0C;
                    ctrl |= lenExp;
                    break;
                case TlvType.OctetString:
                    ctrl |= 0x10;
                    ctrl |= lenExp;
                    break;
                case TlvType.Null:
                    ctrl |= 0x14;
                    break;
                case TlvType.Structure:
                    ctrl |= 0x15;
                    break;
                case TlvType.Array:
                    ctrl |= 0x16;
                    break;
                case TlvType.List:
                    ctrl |= 0x17;
                    break;
                case TlvType.EndOfContainer:
                    ctrl |= 0x18;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(el.Type));
            }

            return ctrl;
        }

        /// <summary>
        /// Writes the tag bytes that follow the control octet. Anonymous tags have none, and the
        /// others write the low tagLen bytes of the identifier little-endian, so this count must
        /// match the form EncodeControlOctet chose.
        /// </summary>
        private static void WriteTag(TlvTag tag, byte tagLen, Stream s)
        {
            switch (tag.Control)
            {
                case TagControl.Anonymous:
                    break;
                case TagControl.ContextSpecific:
                    s.WriteByte((byte)tag.Identifier);
                    break;
                case TagControl.CommonProfile:
                case TagControl.ImplicitProfile:
                case TagControl.FullyQualified:
                    WriteUIntLE(tag.Identifier, tagLen, s);
                    break;
            }
        }

        private static void WriteLengthPrefixed(byte[] data, Stream s)
        {
            // The prefix width is the smallest that holds the length, the same one EncodeElement
            // derived from the byte count for the control octet.
            WriteLength((ulong)data.Length, s);
            s.Write(data, 0, data.Length);
        }

        private static void WriteLength(ulong len, Stream s)
        {
            DeriveLength(len, out _, out var size);
            WriteUIntLE(len, size, s);
        }

        /// <summary>
        /// Maps a value to the smallest power of two byte width that holds it, as an exponent and a
        /// size. 0xFF gives 0 and 1, 0x100 gives 1 and 2, and anything above 0xFFFFFFFF gives 3 and
        /// 8. The exponent is what the control octet stores.
        /// </summary>
        private static void DeriveLength(ulong len, out byte exp, out byte size)
        {
            if (len <= 0xFF)
                exp = 0;
            else if (len <= 0xFFFF)
                exp = 1;
            else if (len <= 0xFFFFFFFF)
                exp = 2;
            else
                exp = 3;

            size = (byte)(1 << exp);
        }

        /// <summary>
        /// Same widths as DeriveLength, but chosen by signed range, so 200 needs two bytes here
        /// while it fits in one unsigned.
        /// </summary>
        private static void DeriveSignedLength(long value, out byte exp, out byte size)
        {
            if (value >= sbyte.MinValue && value <= sbyte.MaxValue)
                exp = 0;
            else if (value >= short.MinValue && value <= short.MaxValue)
                exp = 1;
            else if (value >= int.MinValue && value <= int.MaxValue)
                exp = 2;
            else
                exp = 3;

            size = (byte)(1 << exp);
        }

        /// <summary>
        /// Writes the low len bytes of val least significant first and drops any higher bytes, so
        /// callers pass a width derived from the value.
        /// </summary>
        private static void WriteUIntLE(ulong val, int len, Stream s)
        {
            for (var i = 0; i < len; i++)
            {
                s.WriteByte((byte)((val >> (8 * i)) & 0xFF));
            }
        }

        #endregion

        #region Deserialisation

        /// <summary>
        ///     Deserialises a byte[] into a single TLV element.
        /// </summary>
        public static ATlvElement Deserialise(byte[] data)
        {
            // The input array backs a seekable MemoryStream, which ReadContainer needs for its
            // peek and ReadLength needs for its remaining-byte check. An input that begins with
            // the end-of-container byte yields null.
            using (var ms = new MemoryStream(data))
            {
                return DecodeElement(ms);
            }
        }

        // Recursive per spec: "An element is either an individual TLV data element or a TLV data container"
        private static ATlvElement DecodeElement(Stream s)
        {
            var controlByte = s.ReadByte();
            if (controlByte < 0) throw new EndOfStreamException();

            // The control octet alone decides the element type with its width and the tag form
            // with its byte count, so it is split before any other byte is read.
            DecodeControlOctet((byte)controlByte, out var type, out var ctrl, out var tagLen, out var len, out var flag);

            // The tag always comes before the value, matching the order EncodeElement writes.
            var tag = ReadTag(ctrl, tagLen, s);

            switch (type)
            {
                case TlvType.UnsignedInt:
                    return new TlvUnsignedInteger(ReadUIntLE(s, len), tag);
                case TlvType.SignedInt:
                    return new TlvSignedInteger(ReadSignedIntLE(s, len), tag);
                case TlvType.Boolean:
                    return new TlvBoolean(flag, tag);
                case TlvType.Float:
                    return new TlvFloat(ReadFloat(s, len), tag);
                case TlvType.Utf8String:
                    return new TlvUtf8String(ReadUTF8String(s, len), tag);
                case TlvType.OctetString:
                    return new TlvOctetString(ReadByteString(s, len), tag);

                case TlvType.Structure:
                    return ReadContainer<TlvStructure>(tag, s);
                case TlvType.Array:
                    return ReadContainer<TlvArray>(tag, s);
                case TlvType.List:
                    return ReadContainer<TlvList>(tag, s);

                case TlvType.Null:
                    return new TlvNull(tag);

                case TlvType.EndOfContainer:
                    // Signal to caller that this container is closed
                    return null;

                default:
                    throw new InvalidDataException($"Unsupported TLV type {type}");
            }
        }

        /// <summary>
        /// Reverses EncodeControlOctet: bits 2 to 4 choose the type family, bits 0 to 1 the width
        /// or subtype, and bits 5 to 7 the tag form. For 0x24, (0x24 &gt;&gt; 2) &amp; 7 is 1, an
        /// unsigned integer; its width is 1 &lt;&lt; 0 = 1 byte, and tag bits 1 make it a one byte
        /// context tag.
        /// </summary>
        private static void DecodeControlOctet(byte co, out TlvType type, out TagControl ctrl,
            out int tagLen, out int len, out bool flag)
        {
            tagLen = 0;
            len = 0;
            flag = false;

            type = TlvType.Reserved;
            ctrl = TagControl.Anonymous;

            var typeNibble = (co >> 2) & 0x7;
            switch (typeNibble)
            {
                case 0:
                    type = TlvType.SignedInt;
                    len = 1 << (co & 0x03);
                    break;
                case 1:
                    type = TlvType.UnsignedInt;
                    len = 1 << (co & 0x03);
                    break;
                case 2:
                    // Bit 1 separates booleans (0x08, 0x09) from floats (0x0A for four bytes, 0x0B
                    // for eight).
                    if ((co & 0x02) == 0)
                    {
                        type = TlvType.Boolean;
                        flag = (co & 0x01) == 1;
                    }
                    else
                    {
                        type = TlvType.Float;
                        len = 1 << ((co & 0x01) + 2);
                    }

                    break;
                case 3:
                    type = TlvType.Utf8String;
                    // For strings len is the width of the length prefix; the string's own length
                    // is read after the tag.
                    len = 1 << (co & 0x03);
                    break;
                case 4:
                    type = TlvType.OctetString;
                    len = 1 << (co & 0x03);
                    break;
                case 5:
                    switch (co & 0x03)
                    {
                        case 0:
                            type = TlvType.Null;
                            break;
                        case 1:
                            type = TlvType.Structure;
                            break;
                        case 2:
                            type = TlvType.Array;
                            break;
                        case 3:
                            type = TlvType.List;
                            break;
                    }

                    break;
                // 0x18 >> 2 is 6, so the end-of-container byte lands here. Family 7 falls through
                // to Reserved, which DecodeElement rejects.
                case 6:
                    type = TlvType.EndOfContainer;
                    break;
                default:
                    type = TlvType.Reserved;
                    break;
            }

            // The profile tag forms come in pairs that share a meaning and differ in width; the
            // odd values from 3 to 7 select the longer form.
            var tagNibble = (co >> 5) & 0x7;
            switch (tagNibble)
            {
                case 0:
                    ctrl = TagControl.Anonymous;
                    break;
                case 1:
                    ctrl = TagControl.ContextSpecific;
                    tagLen = 1;
                    break;
                case 2:
                    ctrl = TagControl.CommonProfile;
                    tagLen = 2;
                    break;
                case 3:
                    ctrl = TagControl.CommonProfile;
                    tagLen = 4;
                    break;
                case 4:
                    ctrl = TagControl.ImplicitProfile;
                    tagLen = 2;
                    break;
                case 5:
                    ctrl = TagControl.ImplicitProfile;
                    tagLen = 4;
                    break;
                case 6:
                    ctrl = TagControl.FullyQualified;
                    tagLen = 6;
                    break;
                case 7:
                    ctrl = TagControl.FullyQualified;
                    tagLen = 8;
                    break;
            }
        }

        /// <summary>
        /// Decodes children until DecodeElement returns null for the end marker or the stream runs
        /// out. When the stream runs out, the children read so far are returned without an error.
        /// </summary>
        private static T ReadContainer<T>(TlvTag tag, Stream s) where T : ATlvContainer, new()
        {
            var cont = new T { Tag = tag };
            while (true)
            {
                // Peeking one byte and seeking back only detects the end of the stream, leaving
                // the control octet in place for DecodeElement.
                var p = s.Position;
                var peek = s.ReadByte();
                if (peek < 0) break;
                s.Position = p;

                var child = DecodeElement(s);
                if (child == null) break; // EndOfContainer
                cont.Children.Add(child);
            }

            return cont;
        }

        private static ulong ReadUIntLE(Stream s, int len)
        {
            ulong val = 0;
            for (var i = 0; i < len; i++)
            {
                var b = s.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                val |= (ulong)b << (8 * i);
            }

            return val;
        }

        private static long ReadSignedIntLE(Stream s, int len)
        {
            var raw = ReadUIntLE(s, len);
            if (len >= 8) return (long)raw;

            // Two's complement: extend the sign bit of the encoded width
            var shift = 64 - 8 * len;
            // Shifting the raw value to the top of 64 bits and back arithmetically copies the sign
            // bit down: one byte 0xFF gives shift 56, then -1, while 0x7F stays 127.
            return (long)(raw << shift) >> shift;
        }

        private static double ReadFloat(Stream s, int len)
        {
            if (len != 4 && len != 8)
                throw new ArgumentOutOfRangeException("Float length must be 4 or 8 bytes.");

            // The stream bytes are little-endian and are reversed only on a big-endian host, so
            // BitConverter reads them in machine order.
            var bytes = new byte[len];
            var read = s.Read(bytes, 0, len);
            if (read < len) throw new EndOfStreamException();

            // Little-endian per Matter
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);

            return len == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
        }


        private static string ReadUTF8String(Stream s, int len)
        {
            // Reads a length prefix of len bytes first, then exactly that many UTF-8 data bytes.
            var strLen = ReadLength(s, len);
            var buf = ReadExact(s, (int)strLen);
            return Encoding.UTF8.GetString(buf);
        }

        private static byte[] ReadByteString(Stream s, int len)
        {
            var blen = ReadLength(s, len);
            return ReadExact(s, (int)blen);
        }

        private static ulong ReadLength(Stream s, int size)
        {
            if (size != 1 && size != 2 && size != 4 && size != 8)
                throw new ArgumentOutOfRangeException("Length size must be 1,2,4 or 8 bytes.");
            var length = ReadUIntLE(s, size);
            // The length is checked against the bytes left before any buffer is allocated. A
            // corrupt length therefore fails as EndOfStreamException instead of sizing an array
            // from it. This check needs a stream that reports Length and Position.
            if (length > (ulong)Math.Max(0L, s.Length - s.Position)) throw new EndOfStreamException();
            return length;
        }

        private static byte[] ReadExact(Stream s, int count)
        {
            var buf = new byte[count];
            var read = s.Read(buf, 0, count);
            // A single Read is taken as the whole transfer, and a short read counts as truncated
            // input.
            if (read < count) throw new EndOfStreamException();
            return buf;
        }

        /// <summary>
        /// Reads as many tag bytes as the control octet announced; anonymous tags read nothing and
        /// get identifier 0.
        /// </summary>
        private static TlvTag ReadTag(TagControl control, int tagLen, Stream s)
        {
            switch (control)
            {
                case TagControl.Anonymous:
                    return new TlvTag(control, 0);
                case TagControl.ContextSpecific:
                    return new TlvTag(control, (ulong)s.ReadByte());
                case TagControl.CommonProfile:
                case TagControl.ImplicitProfile:
                case TagControl.FullyQualified:
                    return new TlvTag(control, ReadUIntLE(s, tagLen));
                default:
                    throw new InvalidDataException("Invalid tag control type");
            }
        }

        #endregion
    }
}
