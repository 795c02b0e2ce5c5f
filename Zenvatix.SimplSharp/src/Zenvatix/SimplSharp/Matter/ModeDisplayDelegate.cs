/*
 * Callback reporting a mode name together with its ushort index.
 */
namespace Zenvatix.SimplSharp.Matter {
	using Crestron.SimplSharp;

	public delegate void ModeDisplayDelegate(SimplSharpString modeName, ushort index);
}
