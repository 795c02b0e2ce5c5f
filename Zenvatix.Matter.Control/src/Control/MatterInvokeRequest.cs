/*
 * Carries one command invocation's device, endpoint, cluster and command identifiers, TLV argument
 * fields, and a timed-interaction flag.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Control
{
	public class MatterInvokeRequest
	{

		public ushort DeviceId { get; set; }
		public ushort EndpointId { get; set; }
		public ushort ClusterId { get; set; }
		public byte CommandId { get; set; }
		public TlvStructure Fields { get; set; }
		public bool Timed { get; set; }
	}
}
