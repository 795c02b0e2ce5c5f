/*
 * Parameterless callback signalling an event that carries no data.
 */
namespace Zenvatix.SimplSharp.Matter {
	public delegate void EventDisplayDelegate();
}
