/*
 * Forwards battery and power-source readings, plus command outcomes, from the power source cluster
 * to display delegates supplied by the control program. It has the most properties of these
 * adapters, ten, yet each one works the same way: the setter saves the delegate for its getter and
 * places a lambda on the identically named base callback, or removes that callback on null. This
 * class replays nothing, so a display set after a report does not receive that earlier value from
 * here.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.PowerSource;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplPowerSourceCluster : PowerSourceCluster
    {
        /// <summary>
        /// Seven battery fields come first; each is read only by its own getter and written only by
        /// its own setter.
        /// </summary>
        IntDisplayDelegate batChargeLevelDisplay;
        IntDisplayDelegate batChargeStateDisplay;
        IntDisplayDelegate batChargingCurrentDisplay;
        IntDisplayDelegate batPercentRemainingDisplay;
        IntDisplayDelegate batPresentDisplay;
        IntDisplayDelegate batTimeRemainingDisplay;
        IntDisplayDelegate batTimeToFullChargeDisplay;
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate statusDisplay;

        public SimplPowerSourceCluster() : base()
        {
        }

        public IntDisplayDelegate BatChargeLevelDisplay
        {
            get { return batChargeLevelDisplay; }
            set
            {
                batChargeLevelDisplay = value;
                // Null detaches the charge level display by clearing the base callback rather than
                // leaving a wrapper that would call a null delegate.
                if (value == null)
                    base.BatChargeLevelCallback = null;
                else
                    base.BatChargeLevelCallback = v => value(v);
            }
        }

        public IntDisplayDelegate BatChargeStateDisplay
        {
            get { return batChargeStateDisplay; }
            set
            {
                batChargeStateDisplay = value;
                if (value == null)
                    base.BatChargeStateCallback = null;
                else
                    base.BatChargeStateCallback = v => value(v);
            }
        }

        public IntDisplayDelegate BatChargingCurrentDisplay
        {
            get { return batChargingCurrentDisplay; }
            set
            {
                batChargingCurrentDisplay = value;
                if (value == null)
                    base.BatChargingCurrentCallback = null;
                else
                    base.BatChargingCurrentCallback = v => value(v);
            }
        }

        public IntDisplayDelegate BatPercentRemainingDisplay
        {
            get { return batPercentRemainingDisplay; }
            set
            {
                batPercentRemainingDisplay = value;
                // The percentage passes through unchanged: whatever integer the base reports, such
                // as 87, is what the display receives, with no scaling here.
                if (value == null)
                    base.BatPercentRemainingCallback = null;
                else
                    base.BatPercentRemainingCallback = v => value(v);
            }
        }

        public IntDisplayDelegate BatPresentDisplay
        {
            get { return batPresentDisplay; }
            set
            {
                batPresentDisplay = value;
                if (value == null)
                    base.BatPresentCallback = null;
                else
                    base.BatPresentCallback = v => value(v);
            }
        }

        public IntDisplayDelegate BatTimeRemainingDisplay
        {
            get { return batTimeRemainingDisplay; }
            set
            {
                batTimeRemainingDisplay = value;
                // Time-remaining values are forwarded as integers exactly as received; this
                // wrapper converts no units.
                if (value == null)
                    base.BatTimeRemainingCallback = null;
                else
                    base.BatTimeRemainingCallback = v => value(v);
            }
        }

        public IntDisplayDelegate BatTimeToFullChargeDisplay
        {
            get { return batTimeToFullChargeDisplay; }
            set
            {
                batTimeToFullChargeDisplay = value;
                // Each property replaces its base callback rather than adding to it, so only the
                // most recent time-to-full-charge display is called.
                if (value == null)
                    base.BatTimeToFullChargeCallback = null;
                else
                    base.BatTimeToFullChargeCallback = v => value(v);
            }
        }

        public IntDisplayDelegate CommandEnumDisplay
        {
            get { return commandEnumDisplay; }
            set
            {
                commandEnumDisplay = value;
                if (value == null)
                    base.CommandEnumCallback = null;
                else
                    base.CommandEnumCallback = v => value(v);
            }
        }

        public StringDisplayDelegate CommandResultDisplay
        {
            get { return commandResultDisplay; }
            set
            {
                commandResultDisplay = value;
                // Command results are cast to SimplSharpString before the display is called, the
                // only explicit conversion any wrapper in this class performs.
                if (value == null)
                    base.CommandResultCallback = null;
                else
                    base.CommandResultCallback = s => value((SimplSharpString)s);
            }
        }

        public IntDisplayDelegate StatusDisplay
        {
            get { return statusDisplay; }
            set
            {
                statusDisplay = value;
                // Status follows the same rule as the rest: set a delegate to forward values, set
                // null to stop.
                if (value == null)
                    base.StatusCallback = null;
                else
                    base.StatusCallback = v => value(v);
            }
        }
    }
}
