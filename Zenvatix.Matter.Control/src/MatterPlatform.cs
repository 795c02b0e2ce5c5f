/*
 * Callback types that cluster classes use to hand values and messages to display code.
 */
namespace Zenvatix.Matter.Control
{
    public delegate void EventDisplayDelegate();

    public delegate void IntDisplayDelegate(ushort value);

    public delegate void StringDisplayDelegate(string message);
}
