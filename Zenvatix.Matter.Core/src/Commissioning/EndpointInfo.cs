/*
 * One endpoint of a device: its numeric ID, display name, device-type codes and clusters; the
 * cluster list starts empty rather than null.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using System.Collections.Generic;

namespace Zenvatix.Matter.Core.Commissioning
{
    public class EndpointInfo
    {
        public int EndpointId { get; set; }
        public string EndpointName { get; set; }
        public List<ushort> DeviceType { get; set; }
        public List<Cluster> Clusters { get; set; } = new List<Cluster>();
    }
}
