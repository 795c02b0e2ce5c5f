/*
 * Callback delivering one message as a SimplSharpString for display.
 */
namespace Zenvatix.SimplSharp.Matter {
	using Crestron.SimplSharp;

	public delegate void StringDisplayDelegate(SimplSharpString message);
}
