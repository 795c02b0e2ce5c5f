/*
 * Immutable holder for one event record: its path, event number, priority and TLV data are set
 * once through the constructor.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames.InformationBlocks
{
    public class EventDataIb
    {
        public EventPathIB Path { get; private set; }
        public ulong EventNumber { get; private set; }
        public EventPriority Priority { get; private set; }
        public ATlvContainer Data { get; private set; }
        public EventDataIb(EventPathIB path, ulong eventNumber, EventPriority priority, ATlvContainer data)
        {
            Path = path;
            EventNumber = eventNumber;
            Priority = priority;
            Data = data;
        }
        public override string ToString()
        {
            // Prints one field per line and pretty-prints the data from indent 0; a null Path
            // throws here.
            return $"Path - {Path.ToString()}\n EventNumber {EventNumber}\n Priority {Priority}\n Data {TlvPrinter.PrettyPrint(Data, 0)}\n";
        }
    }
}
