using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames.InformationBlocks
{
    /// <summary>
    /// The path of one event: endpoint, cluster and event id, and whether the event is urgent.
    /// </summary>
    public class EventPathIB
    {
        public ushort Endpoint { get; private set; }
        public Cluster Cluster { get; private set; }
        public uint Event { get; private set; }
        public bool IsUrgent { get; private set; }
        public EventPathIB(ushort endpoint, Cluster cluster, uint eventId, bool isUrgent)
        {
            Endpoint = endpoint;
            Cluster = cluster;
            Event = eventId;
            IsUrgent = isUrgent;
        }
        public override string ToString()
        {
            return $"Endpoint {Endpoint} Cluster {Cluster} Event {Event} Urgent {IsUrgent}";
        }
    }
}
