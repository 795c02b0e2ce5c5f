/*
 * Callback delivering a single unsigned 16-bit value for display.
 */
namespace Zenvatix.SimplSharp.Matter {
	using Crestron.SimplSharp.CrestronIO;
	using Crestron.SimplSharp;

	public delegate void IntDisplayDelegate(ushort value);
}
