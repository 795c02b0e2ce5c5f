/*
 * Forwards what the inherited colour control cluster reports to delegates set by the control
 * program: mode, hue, saturation, colour temperature values, remaining time, capability flags and
 * command results. Each property stores the program's delegate in its own field. In the same
 * setter it points the corresponding inherited callback at a Zenvatix.Matter.Control wrapper that
 * calls that field. All numeric values are ushort and the command result is a string. Properties
 * are independent and can be set in any order or left unset.
 */
using Zenvatix.SimplSharp.Matter;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.DeviceSupport;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplColourControlCluster : Zenvatix.Matter.Control.Clusters.ColourControl.ColourControlCluster
    {
        /// <summary>
        /// Fields hold the control program's handlers. The wrappers look them up on every call, so
        /// whatever a field holds at that moment is what runs.
        /// </summary>
        private IntDisplayDelegate _ColourModeDisplay;
        private IntDisplayDelegate _ColourTemperatureMiredsDisplay;
        private IntDisplayDelegate _CommandEnumDisplay;
        private StringDisplayDelegate _CommandResultDisplay;
        private IntDisplayDelegate _CurrentHueDisplay;
        private IntDisplayDelegate _CurrentSaturationDisplay;
        private IntDisplayDelegate _MaxColourTemperatureMiredsDisplay;
        private IntDisplayDelegate _MinColourTemperatureMiredsDisplay;
        private IntDisplayDelegate _RemainingTimeDisplay;
        private IntDisplayDelegate _SupportsColourLoopDisplay;
        private IntDisplayDelegate _SupportsColourTemperatureDisplay;
        private IntDisplayDelegate _SupportsEnhancedHueDisplay;
        private IntDisplayDelegate _SupportsHueSaturationDisplay;

        /// <summary>
        /// Leaves every inherited callback untouched until the matching property is assigned.
        /// </summary>
        public SimplColourControlCluster()
        {
        }

        public IntDisplayDelegate ColourModeDisplay
        {
            get
            {
                return _ColourModeDisplay;
            }
            // Sets the field first and then installs the wrapper. Since the wrapper reads
            // _ColourModeDisplay when invoked, a ColourModeCallback call with 1 from the base
            // class becomes _ColourModeDisplay(1). The wrapper exists because distinct delegate
            // declarations with the same signature cannot be assigned to each other in C#.
            set
            {
                _ColourModeDisplay = value;
                // Null in, null out: clearing the property also clears ColourModeCallback, so the
                // base class is never handed a wrapper around a null field.
                ColourModeCallback = _ColourModeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _ColourMode) => _ColourModeDisplay(_ColourMode));
            }
        }

        public IntDisplayDelegate ColourTemperatureMiredsDisplay
        {
            get
            {
                return _ColourTemperatureMiredsDisplay;
            }
            set
            {
                _ColourTemperatureMiredsDisplay = value;
                // The colour temperature arrives as a ushort and is passed on without conversion
                // or bounds checks.
                ColourTemperatureMiredsCallback = _ColourTemperatureMiredsDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _ColourTemperatureMireds) => _ColourTemperatureMiredsDisplay(_ColourTemperatureMireds));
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
                // Assignment replaces any earlier wrapper, so setting the property twice leaves
                // only the second handler connected.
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
                // The result text is forwarded as the same string reference, including null or
                // empty strings.
                CommandResultCallback = _CommandResultDisplay == null ? null : new Zenvatix.Matter.Control.StringDisplayDelegate((string _CommandResult) => _CommandResultDisplay(_CommandResult));
            }
        }

        public IntDisplayDelegate CurrentHueDisplay
        {
            get
            {
                return _CurrentHueDisplay;
            }
            set
            {
                _CurrentHueDisplay = value;
                // Hue and saturation go to separate delegates, so each reported change reaches
                // only the display for that one value. For example, a hue of 200 calls
                // _CurrentHueDisplay(200) and leaves the saturation display alone.
                CurrentHueCallback = _CurrentHueDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _CurrentHue) => _CurrentHueDisplay(_CurrentHue));
            }
        }

        public IntDisplayDelegate CurrentSaturationDisplay
        {
            get
            {
                return _CurrentSaturationDisplay;
            }
            set
            {
                _CurrentSaturationDisplay = value;
                CurrentSaturationCallback = _CurrentSaturationDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _CurrentSaturation) => _CurrentSaturationDisplay(_CurrentSaturation));
            }
        }

        public IntDisplayDelegate MaxColourTemperatureMiredsDisplay
        {
            get
            {
                return _MaxColourTemperatureMiredsDisplay;
            }
            set
            {
                _MaxColourTemperatureMiredsDisplay = value;
                // Each bound goes to its own delegate as reported; the two are never compared with
                // each other or with ColourTemperatureMireds here.
                MaxColourTemperatureMiredsCallback = _MaxColourTemperatureMiredsDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _MaxColourTemperatureMireds) => _MaxColourTemperatureMiredsDisplay(_MaxColourTemperatureMireds));
            }
        }

        public IntDisplayDelegate MinColourTemperatureMiredsDisplay
        {
            get
            {
                return _MinColourTemperatureMiredsDisplay;
            }
            set
            {
                _MinColourTemperatureMiredsDisplay = value;
                MinColourTemperatureMiredsCallback = _MinColourTemperatureMiredsDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _MinColourTemperatureMireds) => _MinColourTemperatureMiredsDisplay(_MinColourTemperatureMireds));
            }
        }

        public IntDisplayDelegate RemainingTimeDisplay
        {
            get
            {
                return _RemainingTimeDisplay;
            }
            set
            {
                _RemainingTimeDisplay = value;
                // Forwarded as the bare ushort the base class supplies, with no conversion to
                // another unit.
                RemainingTimeCallback = _RemainingTimeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _RemainingTime) => _RemainingTimeDisplay(_RemainingTime));
            }
        }

        public IntDisplayDelegate SupportsColourLoopDisplay
        {
            get
            {
                return _SupportsColourLoopDisplay;
            }
            set
            {
                _SupportsColourLoopDisplay = value;
                // Each of the four Supports properties forwards one ushort on its own, so the
                // control program sees every capability on a separate delegate rather than as one
                // combined value.
                SupportsColourLoopCallback = _SupportsColourLoopDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsColourLoop) => _SupportsColourLoopDisplay(_SupportsColourLoop));
            }
        }

        public IntDisplayDelegate SupportsColourTemperatureDisplay
        {
            get
            {
                return _SupportsColourTemperatureDisplay;
            }
            set
            {
                _SupportsColourTemperatureDisplay = value;
                SupportsColourTemperatureCallback = _SupportsColourTemperatureDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsColourTemperature) => _SupportsColourTemperatureDisplay(_SupportsColourTemperature));
            }
        }

        public IntDisplayDelegate SupportsEnhancedHueDisplay
        {
            get
            {
                return _SupportsEnhancedHueDisplay;
            }
            set
            {
                _SupportsEnhancedHueDisplay = value;
                SupportsEnhancedHueCallback = _SupportsEnhancedHueDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsEnhancedHue) => _SupportsEnhancedHueDisplay(_SupportsEnhancedHue));
            }
        }

        public IntDisplayDelegate SupportsHueSaturationDisplay
        {
            // Returns the stored delegate, not the wrapper, so reading the property back gives
            // exactly what was assigned.
            get
            {
                return _SupportsHueSaturationDisplay;
            }
            set
            {
                _SupportsHueSaturationDisplay = value;
                // Last setter; as with the rest, it affects nothing but its own field and
                // SupportsHueSaturationCallback.
                SupportsHueSaturationCallback = _SupportsHueSaturationDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsHueSaturation) => _SupportsHueSaturationDisplay(_SupportsHueSaturation));
            }
        }
    }
}
