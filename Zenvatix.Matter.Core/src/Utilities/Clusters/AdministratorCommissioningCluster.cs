/*
 * Administrator commissioning attribute and command ids, numbered implicitly from zero; member
 * order fixes each wire value.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

public enum AdministratorCommissioningClusterAttribute : byte
{
    WindowStatus,
    AdminFabricIndex,
    AdminVendorId
}

public enum AdministratorCommissioningClusterCommand : byte
{
    OpenCommissioningWindow,
    OpenBasicCommissioningWindow,
    RevokeCommissioning
}
