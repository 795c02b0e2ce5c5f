/*
 * Reports the outcome of an attribute write with the same status fields as an invoke result, but
 * with no response data.
 */
using Zenvatix.Matter.Core.Utilities;

namespace Zenvatix.Matter.Control.Control
{
	public class MatterWriteResult
	{
		public MatterInvokeStatus Status { get; set; }
		public StatusCode MatterStatus { get; set; }
		public byte? ClusterStatus { get; set; }
		public string Message { get; set; }

		/// <summary>
		/// Status is Success whatever matterStatus holds, so MatterStatus and ClusterStatus must be
		/// read separately. Unlike the invoke result's Ok, this one records the cluster status.
		/// </summary>
		internal static MatterWriteResult Ok(StatusCode matterStatus, byte? clusterStatus)
		{
			return new MatterWriteResult
			{
				Status = MatterInvokeStatus.Success,
				MatterStatus = matterStatus,
				ClusterStatus = clusterStatus
			};
		}

		internal static MatterWriteResult Fail(MatterInvokeStatus status, string message)
		{
			return new MatterWriteResult
			{
				Status = status,
				MatterStatus = StatusCode.Failure,
				Message = message
			};
		}
	}
}
