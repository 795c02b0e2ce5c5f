namespace Zenvatix.Matter.Core.Ble;

/// <summary>
/// Parser for Matter BLE advertisement data per Matter spec section 5.4.2.
/// </summary>
public class MatterBleAdvertisement
{
    // Offsets within the 8-byte service data
    private const int OPCODE_OFFSET             = 0;
    private const int DISCRIMINATOR_OFFSET      = 1;
    private const int VENDOR_ID_OFFSET          = 3;
    private const int PRODUCT_ID_OFFSET         = 5;
    private const int FLAGS_OFFSET              = 7;

    // Bit masks and shifts
    private const ushort DISCRIMINATOR_MASK     = 0x0FFF;
    private const int ADVERTISEMENT_VERSION_SHIFT = 12;
    private const int DISCRIMINATOR_SHORT_SHIFT = 8;
    private const ushort SHORT_DISCRIMINATOR_MASK = 0x0F;
    private const byte ADDITIONAL_DATA_FLAG     = 0x01;

    /// <summary>Operator code (0x00 = commissionable device)</summary>
    public byte OpCode { get; }

    /// <summary>12-bit discriminator</summary>
    public ushort Discriminator { get; }

    /// <summary>4-bit advertisement version</summary>
    public byte AdvertisementVersion { get; }

    /// <summary>16-bit vendor ID</summary>
    public ushort VendorId { get; }

    /// <summary>16-bit product ID</summary>
    public ushort ProductId { get; }

    /// <summary>Whether additional data is available via GATT</summary>
    public bool HasAdditionalData { get; }

    /// <summary>Whether this is a commissionable device (opcode = 0x00)</summary>
    public bool IsCommissionable => OpCode == BleConstants.OPCODE_COMMISSIONABLE;

    /// <summary>Short discriminator: upper 4 bits of discriminator</summary>
    public byte ShortDiscriminator => (byte)((Discriminator >> DISCRIMINATOR_SHORT_SHIFT) & SHORT_DISCRIMINATOR_MASK);

    /// <summary>
    /// Private constructor for parsing advertisement data.
    /// </summary>
    private MatterBleAdvertisement(
        byte opCode,
        ushort discriminator,
        byte advertisementVersion,
        ushort vendorId,
        ushort productId,
        bool hasAdditionalData)
    {
        OpCode = opCode;
        Discriminator = discriminator;
        AdvertisementVersion = advertisementVersion;
        VendorId = vendorId;
        ProductId = productId;
        HasAdditionalData = hasAdditionalData;
    }

    /// <summary>
    /// Try to parse Matter BLE advertisement data.
    /// </summary>
    /// <param name="serviceData">Service data from BLE advertisement</param>
    /// <param name="advertisement">Parsed advertisement if successful</param>
    /// <returns>True if parsing succeeded</returns>
    public static bool TryParse(byte[] serviceData, out MatterBleAdvertisement? advertisement)
    {
        advertisement = null;

        if (serviceData == null || serviceData.Length < BleConstants.ADVERTISEMENT_SERVICE_DATA_LENGTH)
            return false;

        // Extract fields
        var opCode = serviceData[OPCODE_OFFSET];
        var discriminatorWithVersion = ReadLittleEndian16Bit(serviceData, DISCRIMINATOR_OFFSET);
        var discriminator = (ushort)(discriminatorWithVersion & DISCRIMINATOR_MASK);
        var advertisementVersion = (byte)(discriminatorWithVersion >> ADVERTISEMENT_VERSION_SHIFT);
        var vendorId = ReadLittleEndian16Bit(serviceData, VENDOR_ID_OFFSET);
        var productId = ReadLittleEndian16Bit(serviceData, PRODUCT_ID_OFFSET);
        var hasAdditionalData = (serviceData[FLAGS_OFFSET] & ADDITIONAL_DATA_FLAG) == ADDITIONAL_DATA_FLAG;

        advertisement = new MatterBleAdvertisement(
            opCode,
            discriminator,
            advertisementVersion,
            vendorId,
            productId,
            hasAdditionalData);

        return true;
    }

    /// <summary>
    /// Check if this advertisement matches a specific short discriminator.
    /// </summary>
    /// <param name="shortDiscriminator">4-bit short discriminator to match</param>
    /// <returns>True if matches</returns>
    public bool MatchesShortDiscriminator(byte shortDiscriminator)
    {
        return ShortDiscriminator == shortDiscriminator;
    }

    /// <summary>
    /// Read 16-bit value in little-endian format.
    /// </summary>
    private static ushort ReadLittleEndian16Bit(byte[] data, int offset)
    {
        return (ushort)(data[offset] | (data[offset + 1] << 8));
    }

    /// <summary>
    /// Get string representation for debugging.
    /// </summary>
    public override string ToString()
    {
        return $"Discriminator: 0x{Discriminator:X3} (short {ShortDiscriminator}), " +
               $"VendorId: 0x{VendorId:X4}, ProductId: 0x{ProductId:X4}, " +
               $"AdvVersion: {AdvertisementVersion}, Commissionable: {IsCommissionable}, " +
               $"AdditionalData: {HasAdditionalData}";
    }
}
