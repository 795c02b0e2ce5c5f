/*
 * Callback reporting an area's name along with its ushort index and id.
 */
namespace Zenvatix.SimplSharp.Matter {
	using Crestron.SimplSharp;

	public delegate void AreaDisplayDelegate(SimplSharpString name, ushort index, ushort id);
}
