using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    /// <summary>
    /// One attribute value to write: its path, the value, and whether it is appended to a list.
    /// </summary>
    public class AttributeWrite
    {
        public ushort EndpointId { get; }
        public uint ClusterId { get; }
        public uint AttributeId { get; }
        public ATlvElement Value { get; }
        public bool IsListAppend { get; }
        public AttributeWrite(ushort endpointId, uint clusterId, uint attributeId, ATlvElement value, bool isListAppend)
        {
            EndpointId = endpointId;
            ClusterId = clusterId;
            AttributeId = attributeId;
            Value = value;
            IsListAppend = isListAppend;
        }
    }
}
