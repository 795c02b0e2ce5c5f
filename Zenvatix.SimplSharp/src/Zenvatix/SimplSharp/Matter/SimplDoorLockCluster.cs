/*
 * Relays door lock state, configuration, capability flags and command results from the inherited
 * door lock cluster to delegates the control program assigns. Every property saves the program's
 * delegate in a private field. It then replaces the matching inherited callback with a
 * Zenvatix.Matter.Control wrapper that calls that field, or with null when null is assigned.
 * Numeric values pass as ushort and the command result as a string. The properties share nothing,
 * so each can be set, reset or cleared independently and in any order.
 */
using Zenvatix.SimplSharp.Matter;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.DeviceSupport;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplDoorLockCluster : Zenvatix.Matter.Control.Clusters.DoorLock.DoorLockCluster
    {
        /// <summary>
        /// The only references to the control program's lock handlers; wrappers fetch them at call
        /// time rather than capturing the delegate value.
        /// </summary>
        private IntDisplayDelegate _ActuatorEnabledDisplay;
        private IntDisplayDelegate _AutoRelockTimeDisplay;
        private IntDisplayDelegate _CommandEnumDisplay;
        private StringDisplayDelegate _CommandResultDisplay;
        private IntDisplayDelegate _DoorStateDisplay;
        private IntDisplayDelegate _LockStateDisplay;
        private IntDisplayDelegate _LockTypeDisplay;
        private IntDisplayDelegate _OpenPeriodDisplay;
        private IntDisplayDelegate _OperatingModeDisplay;
        private IntDisplayDelegate _SupportsNoRemoteLockUnlockDisplay;
        private IntDisplayDelegate _SupportsNormalOperatingModeDisplay;
        private IntDisplayDelegate _SupportsPassageDisplay;
        private IntDisplayDelegate _SupportsPrivacyOperatingModeDisplay;
        private IntDisplayDelegate _SupportsVacationOperatingModeDisplay;

        /// <summary>
        /// No setup happens here; the base class only reaches the control program once a property
        /// below is set.
        /// </summary>
        public SimplDoorLockCluster()
        {
        }

        public IntDisplayDelegate ActuatorEnabledDisplay
        {
            get
            {
                return _ActuatorEnabledDisplay;
            }
            // Field before wrapper: the wrapper reads _ActuatorEnabledDisplay on each call, so an
            // ActuatorEnabledCallback call with 1 becomes _ActuatorEnabledDisplay(1). Wrapping is
            // required because separately declared delegate types do not convert to each other in
            // C#, even with the same ushort signature.
            set
            {
                _ActuatorEnabledDisplay = value;
                // A null value sets ActuatorEnabledCallback to null so no wrapper ever calls
                // through a null field.
                ActuatorEnabledCallback = _ActuatorEnabledDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _ActuatorEnabled) => _ActuatorEnabledDisplay(_ActuatorEnabled));
            }
        }

        public IntDisplayDelegate AutoRelockTimeDisplay
        {
            get
            {
                return _AutoRelockTimeDisplay;
            }
            set
            {
                _AutoRelockTimeDisplay = value;
                // The relock time is forwarded as the reported ushort, so a value of 30 reaches
                // the display as 30 with no unit conversion.
                AutoRelockTimeCallback = _AutoRelockTimeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _AutoRelockTime) => _AutoRelockTimeDisplay(_AutoRelockTime));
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
                // Plain assignment replaces any earlier wrapper; repeated sets never stack
                // handlers.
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
                // The result string, including null or empty, reaches the control program exactly
                // as the base class passed it.
                CommandResultCallback = _CommandResultDisplay == null ? null : new Zenvatix.Matter.Control.StringDisplayDelegate((string _CommandResult) => _CommandResultDisplay(_CommandResult));
            }
        }

        public IntDisplayDelegate DoorStateDisplay
        {
            get
            {
                return _DoorStateDisplay;
            }
            set
            {
                _DoorStateDisplay = value;
                // Door state and lock state feed separate delegates, so a report of one never
                // triggers the display for the other.
                DoorStateCallback = _DoorStateDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _DoorState) => _DoorStateDisplay(_DoorState));
            }
        }

        public IntDisplayDelegate LockStateDisplay
        {
            get
            {
                return _LockStateDisplay;
            }
            set
            {
                _LockStateDisplay = value;
                LockStateCallback = _LockStateDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _LockState) => _LockStateDisplay(_LockState));
            }
        }

        public IntDisplayDelegate LockTypeDisplay
        {
            get
            {
                return _LockTypeDisplay;
            }
            set
            {
                _LockTypeDisplay = value;
                // Lock type is forwarded on its own delegate like every other value; nothing here
                // reads or interprets it.
                LockTypeCallback = _LockTypeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _LockType) => _LockTypeDisplay(_LockType));
            }
        }

        public IntDisplayDelegate OpenPeriodDisplay
        {
            get
            {
                return _OpenPeriodDisplay;
            }
            set
            {
                _OpenPeriodDisplay = value;
                // OpenPeriod is passed on as a bare ushort without range checks; any value from 0
                // to 65535 arrives intact.
                OpenPeriodCallback = _OpenPeriodDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _OpenPeriod) => _OpenPeriodDisplay(_OpenPeriod));
            }
        }

        public IntDisplayDelegate OperatingModeDisplay
        {
            get
            {
                return _OperatingModeDisplay;
            }
            set
            {
                _OperatingModeDisplay = value;
                // Operating mode and the operating mode and passage capability flags are delivered
                // separately. The control program must combine them itself if it needs to know
                // whether a mode is both current and supported.
                OperatingModeCallback = _OperatingModeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _OperatingMode) => _OperatingModeDisplay(_OperatingMode));
            }
        }

        public IntDisplayDelegate SupportsNoRemoteLockUnlockDisplay
        {
            get
            {
                return _SupportsNoRemoteLockUnlockDisplay;
            }
            set
            {
                _SupportsNoRemoteLockUnlockDisplay = value;
                // Each capability flag gets its own delegate and is forwarded as reported, one
                // ushort per call.
                SupportsNoRemoteLockUnlockCallback = _SupportsNoRemoteLockUnlockDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsNoRemoteLockUnlock) => _SupportsNoRemoteLockUnlockDisplay(_SupportsNoRemoteLockUnlock));
            }
        }

        public IntDisplayDelegate SupportsNormalOperatingModeDisplay
        {
            get
            {
                return _SupportsNormalOperatingModeDisplay;
            }
            set
            {
                _SupportsNormalOperatingModeDisplay = value;
                SupportsNormalOperatingModeCallback = _SupportsNormalOperatingModeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsNormalOperatingMode) => _SupportsNormalOperatingModeDisplay(_SupportsNormalOperatingMode));
            }
        }

        public IntDisplayDelegate SupportsPassageDisplay
        {
            // Returns the stored control program delegate rather than the wrapper in
            // SupportsPassageCallback.
            get
            {
                return _SupportsPassageDisplay;
            }
            set
            {
                _SupportsPassageDisplay = value;
                SupportsPassageCallback = _SupportsPassageDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsPassage) => _SupportsPassageDisplay(_SupportsPassage));
            }
        }

        public IntDisplayDelegate SupportsPrivacyOperatingModeDisplay
        {
            get
            {
                return _SupportsPrivacyOperatingModeDisplay;
            }
            set
            {
                _SupportsPrivacyOperatingModeDisplay = value;
                SupportsPrivacyOperatingModeCallback = _SupportsPrivacyOperatingModeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsPrivacyOperatingMode) => _SupportsPrivacyOperatingModeDisplay(_SupportsPrivacyOperatingMode));
            }
        }

        public IntDisplayDelegate SupportsVacationOperatingModeDisplay
        {
            get
            {
                return _SupportsVacationOperatingModeDisplay;
            }
            set
            {
                _SupportsVacationOperatingModeDisplay = value;
                // Last setter; like the others it changes only its own field and
                // SupportsVacationOperatingModeCallback.
                SupportsVacationOperatingModeCallback = _SupportsVacationOperatingModeDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _SupportsVacationOperatingMode) => _SupportsVacationOperatingModeDisplay(_SupportsVacationOperatingMode));
            }
        }
    }
}
