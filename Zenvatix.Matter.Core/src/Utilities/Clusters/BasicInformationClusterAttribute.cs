/*
 * Attribute ids for the basic information cluster, used to identify a device's vendor, product and
 * versions.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

public enum BasicInformationClusterAttribute : byte
{
    DataModelRevision = 0x00,

    VendorName,

    VendorId,

    ProductName,

    ProductId,

    NodeLabel,

    Location,

    HardwareVersion,

    HardwareVersionString,

    SoftwareVersion,

    SoftwareVersionString,

    ManufacturingDate,

    PartNumber,

    ProductUrl,

    ProductLabel,

    SerialNumber,

    LocalConfigDisabled,

    Reachable,

    UniqueId,

    CapabilityMinima,

    ProductAppearance,

    SpecificationVersion,

    /// <summary>
    /// Resolves to 0x16, because each member counts up by one from DataModelRevision at 0x00.
    /// </summary>
    MaxPathsPerInvoke
}
