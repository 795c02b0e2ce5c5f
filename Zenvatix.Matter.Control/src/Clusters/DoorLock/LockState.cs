/*
 * Lock states a device reports; DoorLockCluster caches them to choose the toggle direction.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.DoorLock
{
    public enum LockState : byte
    {
        NotFullyLocked = 0,
        Locked = 1,
        Unlocked = 2,
        Unlatched = 3,
    }
}
