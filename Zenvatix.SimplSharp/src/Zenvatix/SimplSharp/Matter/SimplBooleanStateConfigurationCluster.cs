/*
 * Hands every value, command outcome and event reported by the inherited boolean state
 * configuration cluster to delegates supplied by the control program. Each property keeps the
 * program's delegate in a private field. In the same setter it installs, on the matching inherited
 * callback, a Zenvatix.Matter.Control wrapper that calls that field. Numbers travel as ushort, the
 * command result as a string, and the two events carry nothing. The properties share no state, so
 * they may be set in any order, repeatedly, or not at all.
 */
using Zenvatix.SimplSharp.Matter;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.DeviceSupport;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplBooleanStateConfigurationCluster : Zenvatix.Matter.Control.Clusters.BooleanStateConfiguration.BooleanStateConfigurationCluster
    {
        /// <summary>
        /// Each field is the only reference to the control program's handler. The wrappers read it
        /// when they run, and a null field is always paired with a null inherited callback.
        /// </summary>
        private IntDisplayDelegate _AlarmsActiveDisplay;
        private IntDisplayDelegate _AlarmsEnabledDisplay;
        private EventDisplayDelegate _AlarmsStateChangedEvent;
        private IntDisplayDelegate _AlarmsSupportedDisplay;
        private IntDisplayDelegate _AlarmsSuppressedDisplay;
        private IntDisplayDelegate _CommandEnumDisplay;
        private StringDisplayDelegate _CommandResultDisplay;
        private IntDisplayDelegate _CurrentSensitivityLevelDisplay;
        private IntDisplayDelegate _DefaultSensitivityLevelDisplay;
        private EventDisplayDelegate _SensorFaultEvent;
        private IntDisplayDelegate _SupportedSensitivityLevelsDisplay;

        /// <summary>
        /// Does no wiring: an inherited callback is assigned only when its property is set.
        /// </summary>
        public SimplBooleanStateConfigurationCluster()
        {
        }

        public IntDisplayDelegate AlarmsActiveDisplay
        {
            get
            {
                return _AlarmsActiveDisplay;
            }
            // Stores the delegate before building the wrapper, and the wrapper reads
            // _AlarmsActiveDisplay on every call. So when the base class invokes
            // AlarmsActiveCallback with 3, the control program receives _AlarmsActiveDisplay(3). A
            // wrapper is needed at all because two delegate types with matching signatures but
            // separate declarations do not convert to each other in C#.
            set
            {
                _AlarmsActiveDisplay = value;
                // A null value clears AlarmsActiveCallback rather than installing a wrapper that
                // would call a null field and throw NullReferenceException.
                AlarmsActiveCallback = _AlarmsActiveDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _AlarmsActive) => _AlarmsActiveDisplay(_AlarmsActive));
            }
        }

        public IntDisplayDelegate AlarmsEnabledDisplay
        {
            get
            {
                return _AlarmsEnabledDisplay;
            }
            set
            {
                _AlarmsEnabledDisplay = value;
                AlarmsEnabledCallback = _AlarmsEnabledDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _AlarmsEnabled) => _AlarmsEnabledDisplay(_AlarmsEnabled));
            }
        }

        public EventDisplayDelegate AlarmsStateChangedEvent
        {
            get
            {
                return _AlarmsStateChangedEvent;
            }
            // The same pattern with an argument-free wrapper: each time the base class raises the
            // callback, the control program's delegate runs once.
            set
            {
                _AlarmsStateChangedEvent = value;
                AlarmsStateChangedEventCallback = _AlarmsStateChangedEvent == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(() => _AlarmsStateChangedEvent());
            }
        }

        public IntDisplayDelegate AlarmsSupportedDisplay
        {
            get
            {
                return _AlarmsSupportedDisplay;
            }
            set
            {
                _AlarmsSupportedDisplay = value;
                AlarmsSupportedCallback = _AlarmsSupportedDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _AlarmsSupported) => _AlarmsSupportedDisplay(_AlarmsSupported));
            }
        }

        public IntDisplayDelegate AlarmsSuppressedDisplay
        {
            get
            {
                return _AlarmsSuppressedDisplay;
            }
            set
            {
                _AlarmsSuppressedDisplay = value;
                AlarmsSuppressedCallback = _AlarmsSuppressedDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _AlarmsSuppressed) => _AlarmsSuppressedDisplay(_AlarmsSuppressed));
            }
        }

        public IntDisplayDelegate CommandEnumDisplay
        {
            get
            {
                return _CommandEnumDisplay;
            }
            set
            {
                _CommandEnumDisplay = value;
                // Plain assignment, not +=, so a second set replaces the earlier wrapper and only
                // the newest handler is ever called.
                CommandEnumCallback = _CommandEnumDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _CommandEnum) => _CommandEnumDisplay(_CommandEnum));
            }
        }

        public StringDisplayDelegate CommandResultDisplay
        {
            get
            {
                return _CommandResultDisplay;
            }
            set
            {
                _CommandResultDisplay = value;
                // The result string is passed through untouched, so null or empty text from the
                // base class reaches the control program as it is.
                CommandResultCallback = _CommandResultDisplay == null ? null : new Zenvatix.Matter.Control.StringDisplayDelegate((string _CommandResult) => _CommandResultDisplay(_CommandResult));
            }
        }

        public IntDisplayDelegate CurrentSensitivityLevelDisplay
        {
            get
            {
                return _CurrentSensitivityLevelDisplay;
            }
            set
            {
                _CurrentSensitivityLevelDisplay = value;
                // No scaling or range check: any ushort from 0 to 65535 that the base class
                // reports reaches the display unaltered.
                CurrentSensitivityLevelCallback = _CurrentSensitivityLevelDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _CurrentSensitivityLevel) => _CurrentSensitivityLevelDisplay(_CurrentSensitivityLevel));
            }
        }

        public IntDisplayDelegate DefaultSensitivityLevelDisplay
        {
            get
            {
                return _DefaultSensitivityLevelDisplay;
            }
            set
            {
                _DefaultSensitivityLevelDisplay = value;
                DefaultSensitivityLevelCallback = _DefaultSensitivityLevelDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _DefaultSensitivityLevel) => _DefaultSensitivityLevelDisplay(_DefaultSensitivityLevel));
            }
        }

        public EventDisplayDelegate SensorFaultEvent
        {
            // Returns the control program's delegate, not the wrapper now held by
            // SensorFaultEventCallback.
            get
            {
                return _SensorFaultEvent;
            }
            set
            {
                _SensorFaultEvent = value;
                SensorFaultEventCallback = _SensorFaultEvent == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(() => _SensorFaultEvent());
            }
        }

        public IntDisplayDelegate SupportedSensitivityLevelsDisplay
        {
            get
            {
                return _SupportedSensitivityLevelsDisplay;
            }
            set
            {
                _SupportedSensitivityLevelsDisplay = value;
                // Like every other setter, touches only its own field and its own inherited
                // callback.
                SupportedSensitivityLevelsCallback = _SupportedSensitivityLevelsDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportedSensitivityLevels) => _SupportedSensitivityLevelsDisplay(_SupportedSensitivityLevels));
            }
        }
    }
}
