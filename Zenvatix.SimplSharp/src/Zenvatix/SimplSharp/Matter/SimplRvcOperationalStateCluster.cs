/*
 * Reports robot-vacuum operational values and command results from the operational state cluster
 * to display delegates. Two properties, command result and current phase, are string-typed, and
 * their wrappers cast the base argument to SimplSharpString; the rest forward integers unchanged.
 * Every setter saves its delegate and installs or clears the same-named base callback.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.RvcOperationalState;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplRvcOperationalStateCluster : RvcOperationalStateCluster
    {
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate countdownTimeDisplay;
        /// <summary>
        /// currentPhaseDisplay is a string display, unlike the integer countdown and state fields
        /// around it.
        /// </summary>
        StringDisplayDelegate currentPhaseDisplay;
        IntDisplayDelegate operationalErrorDisplay;
        IntDisplayDelegate operationalStateDisplay;

        public SimplRvcOperationalStateCluster() : base()
        {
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
                if (value == null)
                    base.CommandResultCallback = null;
                else
                    base.CommandResultCallback = s => value((SimplSharpString)s);
            }
        }

        public IntDisplayDelegate CountdownTimeDisplay
        {
            get { return countdownTimeDisplay; }
            set
            {
                // A countdown of 120 from the base reaches the display as 120; the wrapper neither
                // counts down nor caches the value.
                countdownTimeDisplay = value;
                if (value == null)
                    base.CountdownTimeCallback = null;
                else
                    base.CountdownTimeCallback = v => value(v);
            }
        }

        public StringDisplayDelegate CurrentPhaseDisplay
        {
            get { return currentPhaseDisplay; }
            set
            {
                currentPhaseDisplay = value;
                // The phase goes through the same SimplSharpString cast as command results before
                // the display is called.
                if (value == null)
                    base.CurrentPhaseCallback = null;
                else
                    base.CurrentPhaseCallback = s => value((SimplSharpString)s);
            }
        }

        public IntDisplayDelegate OperationalErrorDisplay
        {
            get { return operationalErrorDisplay; }
            set
            {
                operationalErrorDisplay = value;
                // Error and state displays are independent: clearing one leaves the other's base
                // callback in place.
                if (value == null)
                    base.OperationalErrorCallback = null;
                else
                    base.OperationalErrorCallback = v => value(v);
            }
        }

        public IntDisplayDelegate OperationalStateDisplay
        {
            get { return operationalStateDisplay; }
            set
            {
                operationalStateDisplay = value;
                // The last setter follows the same null-first rule, so assigning null here never
                // leaves a wrapper that would call a missing delegate.
                if (value == null)
                    base.OperationalStateCallback = null;
                else
                    base.OperationalStateCallback = v => value(v);
            }
        }
    }
}
