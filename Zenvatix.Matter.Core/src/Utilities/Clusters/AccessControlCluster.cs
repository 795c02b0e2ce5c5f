/*
 * Access control attribute and command ids. Only ACL is set explicitly, so inserting a member
 * renumbers everything after it.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

public enum AccessControlClusterAttribute : byte
{
    ACL = 0x00,
    Extension,
    SubjectsPerAcessControlEntry,
    TargetsPerAccessControlEntry,
    AccessControlEntriesPerFabric,
    CommissioningARL,
    ARL
}

public enum AccessControlClusterCommand : byte
{
    ReviewFabricRestrictions,
    ReviewFabricRestrictionsResponse
}
