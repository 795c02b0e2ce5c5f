using Zenvatix.Matter.Control.Common.Interfaces.DeviceToControl;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.BooleanState
{
    /// <summary>
    /// <para>This cluster provides an interface to a boolean state called StateValue, where a value of false indicates
    /// the OFF or NO state, and a value of true indicates the ON or YES state.</para>
    /// <para><b>Attribute Callbacks</b> Those are available <paramref name="BooleanStateCluster.BoolCallback"/>.</para>
    /// <para><b>Event Callback</b> <seealso href="https://docs.silabs.com/matter/2.1.0/group-boolstate-cluster#event-statechanged"/> </para>
    /// <para>Receipt of this event SHALL cause the StateValue attribute to be updated.</para>
    /// </summary>
    public class BooleanStateCluster : AMatterCluster, IMatterDeviceAttribute, IMatterDeviceEvent
    {

        private bool _booleanSate;

        private IntDisplayDelegate _boolCallback;

        private EventDisplayDelegate _stateChangedEventCallback;

        public BooleanStateCluster()
        {
            Cluster = Cluster.BooleanState;
        }

        public IntDisplayDelegate BoolCallback { get => _boolCallback; set => _boolCallback = value; }
        public EventDisplayDelegate StateChangedEventCallback { get => _stateChangedEventCallback; set => _stateChangedEventCallback = value; }

        public void ProcessData(ushort attribute, ATlvElement data)
        {
            if (data == null)
            {
                return;
            }

            if (attribute == (ushort)BooleanAttribute.StateValue)
            {
                _booleanSate = TlvConverter.ConvertToBool(data);
                BasicStatusReceiver(BoolCallback, _booleanSate);
            }
        }

        public void ProcessEvent(uint eventId, ATlvContainer data)
        {
            if (data == null || eventId != (uint)BooleanEvent.StateChanged)
            {
                return;
            }

            // Extract the information.
            if (data is ATlvContainer eventReportDataStructure)
            {
                if (eventReportDataStructure.TryGetTlvElement(0, out ATlvElement stateChangedValue))
                {
                    StateChangedEventCallback?.Invoke();

                    _booleanSate = TlvConverter.ConvertToBool(stateChangedValue);
                    BasicStatusReceiver(BoolCallback, _booleanSate);
                }
            }
        }
    }

    public enum BooleanAttribute : ushort { StateValue = 0x00 }

    public enum BooleanEvent : uint { StateChanged = 0x00 }
}
