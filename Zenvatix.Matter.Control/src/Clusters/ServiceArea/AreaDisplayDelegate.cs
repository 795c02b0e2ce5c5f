/*
 * Callback that receives a service area's name, index and id.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.ServiceArea
{
    public delegate void AreaDisplayDelegate(string name, ushort index, ushort id);
}
