/*
 * Lists the outcomes a command invoke on a device can end with.
 */
namespace Zenvatix.Matter.Control.Control
{
	public enum MatterInvokeStatus
	{
		Success,
		Failed,
		DeviceNotFound,
		DeviceNotConnected,
		EndpointNotFound,
		ClusterNotSupported,
		Unlicenced,
		NoResponse
	}
}
