/*
 * Result of merging endpoint lists: the kept endpoints, IDs dropped after their grace period, and
 * flags for any change or pending removal.
 */
using System.Collections.Generic;

namespace Zenvatix.Matter.Core.Commissioning
{
    public class TopologyChange
    {
        public bool Changed { get; set; }
        public bool PendingRemoval { get; set; }
        public List<EndpointInfo> Endpoints { get; set; } = new List<EndpointInfo>();
        public List<ushort> Removed { get; set; } = new List<ushort>();
    }
}
