/*
 * Reports the outcome of a command invocation: a local status, the Matter status code, an optional
 * cluster-specific status, message text, the received frame and any TLV response fields.
 */
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Control
{
	public class MatterInvokeResult
	{
		public MatterInvokeStatus Status { get; set; }

		public StatusCode MatterStatus { get; set; }
		
		public byte? ClusterStatus { get; set; }
		
		public string Message { get; set; }

		internal MessageFrame OriginalMessageFrame { get; set; }
		
		public ATlvContainer ResponseFields { get; set; }

		/// <summary>
		/// Status becomes Success whatever matterStatus holds, so callers must check MatterStatus
		/// separately. ClusterStatus and Message stay null.
		/// </summary>
		internal static MatterInvokeResult Ok(StatusCode matterStatus, MessageFrame originalMessageFrame, ATlvContainer responseFields)
		{
			var result = new MatterInvokeResult
			{
				Status = MatterInvokeStatus.Success,
				MatterStatus = matterStatus,
				OriginalMessageFrame = originalMessageFrame,
				ResponseFields = responseFields
			};
			return result;
		}

		/// <summary>
		/// MatterStatus is always Failure here. The frame and ResponseFields stay null, so only
		/// Status and Message describe the failure.
		/// </summary>
		internal static MatterInvokeResult Fail(MatterInvokeStatus status, string message)
		{
			return new MatterInvokeResult
			{
				Status = status,
				MatterStatus = StatusCode.Failure,
				Message = message
			};
		}
	}
}
