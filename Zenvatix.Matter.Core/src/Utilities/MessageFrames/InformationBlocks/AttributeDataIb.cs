/*
 * Immutable holder for one attribute value: endpoint, cluster and attribute id are set once
 * through the constructor, and the value is kept as an undecoded TLV element for the caller to
 * interpret.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using System;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames.InformationBlocks
{
    public class AttributeDataIb
    {
        public ushort Endpoint { get; private set; }
        public Cluster Cluster { get; private set; }
        public ushort Attribute { get; private set; }
        public ATlvElement Data { get; private set; }
        public AttributeDataIb(ushort endpoint, Cluster cluster, ushort attribute, ATlvElement data)
        {
            Endpoint = endpoint;
            Cluster = cluster;
            Attribute = attribute;
            Data = data;
        }
    }
}
