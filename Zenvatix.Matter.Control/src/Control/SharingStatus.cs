/*
 * Lists the results an attempt to open sharing can end with.
 */
namespace Zenvatix.Matter.Control.Control
{
	public enum SharingStatus
	{
		Opened,
		NotReachable,
		NoRoomForAnotherApp,
		AlreadyOpen,
		Busy,
		Rejected,
		Failed
	}
}
