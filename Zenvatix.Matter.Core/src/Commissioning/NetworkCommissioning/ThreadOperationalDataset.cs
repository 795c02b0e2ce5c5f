/*
 * Decodes a Thread operational dataset made of type/length/value records, and decodes hex text
 * into those bytes. TryParse walks the records and hands each value to ReadValue. ReadValue checks
 * the length for the types it knows, copies out the value, and accepts any other type unchanged.
 * Parsing succeeds only if every record fits inside the buffer and an Extended PAN ID was found.
 * TryParseHex chains TryDecodeHex and TryParse.
 */
using System;
using System.Text;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// Decoded Thread operational dataset, for validation and display only.
  /// </summary>
  public class ThreadOperationalDataset
  {
    /// <summary>
    /// Extended PAN ID, network key, channel and PAN ID records must have exactly these lengths,
    /// while the network name may be up to 16 bytes.
    /// </summary>
    private const int EXTENDED_PAN_ID_LENGTH = 8;
    private const int NETWORK_KEY_LENGTH = 16;
    private const int CHANNEL_LENGTH = 3;
    private const int PAN_ID_LENGTH = 2;
    private const int MAX_NETWORK_NAME_LENGTH = 16;

    public byte[] ExtendedPanId { get; private set; }
    public byte[] NetworkKey { get; private set; }
    public string NetworkName { get; private set; }
    public ushort PanId { get; private set; }
    public ushort Channel { get; private set; }
    /// <summary>
    /// These flags tell an absent PAN ID or channel apart from a real value of 0.
    /// </summary>
    public bool HasChannel { get; private set; }
    public bool HasPanId { get; private set; }

    /// <summary>
    /// Parses the dataset's one-octet-type / one-octet-length / value sequence, ignoring any type it does not
    /// need.
    /// </summary>
    public static bool TryParse( byte[] dataset, out ThreadOperationalDataset parsed )
    {
      parsed = null;
      // Fewer than 2 bytes cannot hold even one type and length header.
      if (dataset == null || dataset.Length < 2)
      {
        return false;
      }

      var result = new ThreadOperationalDataset();
      var offset = 0;
      while (offset < dataset.Length)
      {
        // A buffer that ends partway through a header fails the parse; for example, a trailing
        // single byte after a complete record.
        if (offset + 2 > dataset.Length)
        {
          return false;
        }
        var type = dataset[offset];
        var length = dataset[offset + 1];
        offset += 2;
        // Example: in a 5-byte buffer whose first record declares length 4, the value starts at
        // offset 2, and 2 + 4 > 5, so the parse fails.
        if (offset + length > dataset.Length)
        {
          return false;
        }
        // If the same type appears twice, the later record overwrites the earlier value.
        if (!result.ReadValue((ThreadDatasetTlv)type, dataset, offset, length))
        {
          return false;
        }
        offset += length;
      }

      // On any failure, parsed stays null, and a dataset without an Extended PAN ID counts as a
      // failure.
      if (result.ExtendedPanId == null)
      {
        return false;
      }
      parsed = result;
      return true;
    }

    /// <summary>
    /// Tolerates spaces/dashes/colons between the hex digits.
    /// </summary>
    public static bool TryParseHex( string hex, out ThreadOperationalDataset parsed )
    {
      parsed = null;
      byte[] bytes;
      // Short-circuits, so TryParse runs only when the hex decodes.
      return TryDecodeHex(hex, out bytes) && TryParse(bytes, out parsed);
    }

    public static bool TryDecodeHex( string hex, out byte[] bytes )
    {
      bytes = null;
      if (String.IsNullOrEmpty(hex))
      {
        return false;
      }
      // Only dashes, spaces and colons are removed. Any other character, such as a tab between
      // digits, later fails the digit check. For example, "0e:08-00" becomes "0e0800", which is 3
      // bytes.
      var clean = hex.Replace("-", "").Replace(" ", "").Replace(":", "").Trim();
      // An odd digit count such as "abc" cannot form whole bytes and is rejected.
      if (clean.Length == 0 || clean.Length % 2 != 0)
      {
        return false;
      }
      var result = new byte[clean.Length / 2];
      for (var i = 0; i < result.Length; i++)
      {
        byte value;
        if (!TryParseHexByte(clean[i * 2], clean[i * 2 + 1], out value))
        {
          return false;
        }
        result[i] = value;
      }
      bytes = result;
      return true;
    }

    private bool ReadValue( ThreadDatasetTlv type, byte[] dataset, int offset, byte length )
    {
      switch (type)
      {
        case ThreadDatasetTlv.ExtendedPanId:
          if (length != EXTENDED_PAN_ID_LENGTH) return false;
          ExtendedPanId = Slice(dataset, offset, length);
          return true;

        case ThreadDatasetTlv.NetworkKey:
          if (length != NETWORK_KEY_LENGTH) return false;
          NetworkKey = Slice(dataset, offset, length);
          return true;

        case ThreadDatasetTlv.NetworkName:
          if (length > MAX_NETWORK_NAME_LENGTH) return false;
          // A zero-length name decodes to an empty string, not null.
          NetworkName = Encoding.UTF8.GetString(dataset, offset, length);
          return true;

        case ThreadDatasetTlv.PanId:
          if (length != PAN_ID_LENGTH) return false;
          // Big-endian: bytes 0x12 0x34 give PanId 0x1234.
          PanId = (ushort)((dataset[offset] << 8) | dataset[offset + 1]);
          HasPanId = true;
          return true;

        case ThreadDatasetTlv.Channel:
          // Channel page then channel.
          if (length != CHANNEL_LENGTH) return false;
          // The first byte (the channel page) is skipped; bytes 00 00 0F give Channel 15.
          Channel = (ushort)((dataset[offset + 1] << 8) | dataset[offset + 2]);
          HasChannel = true;
          return true;

        default:
          // Types this class never needs to read back are ignored rather than rejected.
          return true;
      }
    }

    private static byte[] Slice( byte[] source, int offset, int length )
    {
      // Returns a new array, so later changes to the input buffer do not alter the parsed values.
      var result = new byte[length];
      System.Array.Copy(source, offset, result, 0, length);
      return result;
    }

    private static bool TryParseHexByte( char high, char low, out byte value )
    {
      value = 0;
      var h = HexDigit(high);
      var l = HexDigit(low);
      if (h < 0 || l < 0)
      {
        return false;
      }
      // Example: 'a' and 'F' give (10 << 4) | 15 = 0xAF.
      value = (byte)((h << 4) | l);
      return true;
    }

    private static int HexDigit( char c )
    {
      // Returns -1 for any non-hex character, which makes TryParseHexByte fail. Upper and lower
      // case are both accepted.
      if (c >= '0' && c <= '9') return c - '0';
      if (c >= 'a' && c <= 'f') return c - 'a' + 10;
      if (c >= 'A' && c <= 'F') return c - 'A' + 10;
      return -1;
    }

    public override string ToString()
    {
      // The network key is reported only as present or absent and is never printed.
      return $"NetworkName: {NetworkName ?? "(none)"}, ExtendedPanId: {(ExtendedPanId != null ? BitConverter.ToString(ExtendedPanId).Replace("-", "") : "(none)")}, PanId: {(HasPanId ? PanId.ToString("X4") : "(none)")}, Channel: {(HasChannel ? Channel.ToString() : "(none)")}, NetworkKey: {(NetworkKey != null ? "present" : "(none)")}";
    }
  }
}
