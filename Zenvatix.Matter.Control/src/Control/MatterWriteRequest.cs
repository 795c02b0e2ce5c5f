/*
 * Carries one attribute write's device, endpoint, cluster and attribute identifiers, its TLV
 * value, and a timed-interaction flag.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Control
{
	public class MatterWriteRequest
	{
		public ushort DeviceId { get; set; }
		public ushort EndpointId { get; set; }
		public ushort ClusterId { get; set; }
		public uint AttributeId { get; set; }
		public ATlvElement Value { get; set; }
		public bool Timed { get; set; }
	}
}
