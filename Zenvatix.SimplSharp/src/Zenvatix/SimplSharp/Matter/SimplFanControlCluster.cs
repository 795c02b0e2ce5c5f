/*
 * Passes fan state, settings, limits and command results reported by the inherited fan control
 * cluster to delegates set by the control program. Each property keeps the program's delegate in a
 * field. It points the matching inherited callback at a Zenvatix.Matter.Control wrapper that calls
 * that field, or at null when cleared. All numbers arrive as ushort and the command result as a
 * string, and no property depends on another.
 */
using Zenvatix.SimplSharp.Matter;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.DeviceSupport;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplFanControlCluster : Zenvatix.Matter.Control.Clusters.FanControl.FanControlCluster
    {
        /// <summary>
        /// Handlers supplied by the control program; each wrapper reads its field when called, so
        /// only the latest assignment is used.
        /// </summary>
        private IntDisplayDelegate _AirflowDirectionDisplay;
        private IntDisplayDelegate _CommandEnumDisplay;
        private StringDisplayDelegate _CommandResultDisplay;
        private IntDisplayDelegate _FanModeDisplay;
        private IntDisplayDelegate _FanModeSequenceDisplay;
        private IntDisplayDelegate _PercentCurrentDisplay;
        private IntDisplayDelegate _PercentSettingDisplay;
        private IntDisplayDelegate _SpeedCurrentDisplay;
        private IntDisplayDelegate _SpeedMaxDisplay;
        private IntDisplayDelegate _SpeedSettingDisplay;

        /// <summary>
        /// Does no wiring; inherited callbacks change only through the property setters.
        /// </summary>
        public SimplFanControlCluster()
        {
        }

        public IntDisplayDelegate AirflowDirectionDisplay
        {
            get
            {
                return _AirflowDirectionDisplay;
            }
            // Stores before wrapping, and the wrapper reads _AirflowDirectionDisplay at call time,
            // so AirflowDirectionCallback(1) from the base class becomes
            // _AirflowDirectionDisplay(1). The wrapper bridges two separately declared delegate
            // types, which C# will not convert between.
            set
            {
                _AirflowDirectionDisplay = value;
                // A null value clears the inherited callback instead of wrapping a null field that
                // would throw when called.
                AirflowDirectionCallback = _AirflowDirectionDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _AirflowDirection) => _AirflowDirectionDisplay(_AirflowDirection));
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
                // Command result strings pass through unchanged, null and empty ones included.
                CommandResultCallback = _CommandResultDisplay == null ? null : new Zenvatix.Matter.Control.StringDisplayDelegate((string _CommandResult) => _CommandResultDisplay(_CommandResult));
            }
        }

        public IntDisplayDelegate FanModeDisplay
        {
            get
            {
                return _FanModeDisplay;
            }
            set
            {
                _FanModeDisplay = value;
                // Mode and mode sequence go to separate delegates; the sequence is not used to
                // check or limit the mode here.
                FanModeCallback = _FanModeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _FanMode) => _FanModeDisplay(_FanMode));
            }
        }

        public IntDisplayDelegate FanModeSequenceDisplay
        {
            get
            {
                return _FanModeSequenceDisplay;
            }
            set
            {
                _FanModeSequenceDisplay = value;
                FanModeSequenceCallback = _FanModeSequenceDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _FanModeSequence) => _FanModeSequenceDisplay(_FanModeSequence));
            }
        }

        public IntDisplayDelegate PercentCurrentDisplay
        {
            get
            {
                return _PercentCurrentDisplay;
            }
            set
            {
                _PercentCurrentDisplay = value;
                // Current and setting percentages are forwarded independently. A setting of 50
                // with a current of 30 calls _PercentSettingDisplay(50) and
                // _PercentCurrentDisplay(30) on separate callbacks, in whatever order the base
                // class reports them.
                PercentCurrentCallback = _PercentCurrentDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _PercentCurrent) => _PercentCurrentDisplay(_PercentCurrent));
            }
        }

        public IntDisplayDelegate PercentSettingDisplay
        {
            get
            {
                return _PercentSettingDisplay;
            }
            set
            {
                _PercentSettingDisplay = value;
                PercentSettingCallback = _PercentSettingDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _PercentSetting) => _PercentSettingDisplay(_PercentSetting));
            }
        }

        public IntDisplayDelegate SpeedCurrentDisplay
        {
            get
            {
                return _SpeedCurrentDisplay;
            }
            set
            {
                _SpeedCurrentDisplay = value;
                SpeedCurrentCallback = _SpeedCurrentDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SpeedCurrent) => _SpeedCurrentDisplay(_SpeedCurrent));
            }
        }

        public IntDisplayDelegate SpeedMaxDisplay
        {
            get
            {
                return _SpeedMaxDisplay;
            }
            set
            {
                _SpeedMaxDisplay = value;
                // SpeedMax is forwarded as reported and never used to bound SpeedCurrent or
                // SpeedSetting.
                SpeedMaxCallback = _SpeedMaxDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SpeedMax) => _SpeedMaxDisplay(_SpeedMax));
            }
        }

        public IntDisplayDelegate SpeedSettingDisplay
        {
            get
            {
                return _SpeedSettingDisplay;
            }
            set
            {
                _SpeedSettingDisplay = value;
                // Assignment replaces the previous wrapper, so setting this property again leaves
                // only the newest handler connected.
                SpeedSettingCallback = _SpeedSettingDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SpeedSetting) => _SpeedSettingDisplay(_SpeedSetting));
            }
        }
    }
}
