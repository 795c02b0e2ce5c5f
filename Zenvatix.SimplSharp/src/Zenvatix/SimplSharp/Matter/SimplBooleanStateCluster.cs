/*
 * Lets controller logic receive boolean-state device updates. Each property stores a delegate of
 * this namespace's type and installs an adapter on the matching callback inherited from
 * BooleanStateCluster, so the library's updates reach the assigned handler.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control.Clusters.BooleanState;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplBooleanStateCluster : BooleanStateCluster
    {
        public SimplBooleanStateCluster() { }

        private IntDisplayDelegate _boolDisplay;
        public IntDisplayDelegate BoolDisplay
        {
            get { return _boolDisplay; }
            set
            {
                _boolDisplay = value;
                // The two IntDisplayDelegate types are distinct delegate types and do not convert
                // to each other, so the lambda adapts one to the other. Assigning null also clears
                // the library callback.
                BoolCallback = value == null ? null : f => value(f);
            }
        }

        private IntDisplayDelegate _commandEnumDisplay;
        public IntDisplayDelegate CommandEnumDisplay
        {
            get { return _commandEnumDisplay; }
            set
            {
                _commandEnumDisplay = value;
                // Command enum values are forwarded through the same kind of int adapter.
                CommandEnumCallback = value == null ? null : f => value(f);
            }
        }

        private StringDisplayDelegate _commandResultDisplay;
        public StringDisplayDelegate CommandResultDisplay
        {
            get { return _commandResultDisplay; }
            set
            {
                _commandResultDisplay = value;
                // Command result strings are adapted to the library's StringDisplayDelegate in the
                // same way.
                CommandResultCallback = value == null ? null : f => value(f);
            }
        }

        private EventDisplayDelegate _stateChangedEvent;
        public EventDisplayDelegate StateChangedEvent
        {
            get { return _stateChangedEvent; }
            set
            {
                _stateChangedEvent = value;
                // The same adapter pattern, for the parameterless state-changed event.
                StateChangedEventCallback = value == null ? null : () => value();
            }
        }
    }
}
