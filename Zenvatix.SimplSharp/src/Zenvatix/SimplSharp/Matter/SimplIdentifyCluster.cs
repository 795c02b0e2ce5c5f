/*
 * Adapts the identify cluster for the control program by subclassing it and adding one settable
 * display property per base callback. Each setter stores the given delegate in a private field,
 * which the getter returns, and puts a wrapper lambda on the base callback of the same name, or
 * clears that callback when given null. Values then flow from the base class through the wrapper
 * to the program's delegate. No call order is required, and any property may be reassigned at any
 * time.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.Identify;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplIdentifyCluster:IdentifyCluster
    {
        /// <summary>
        /// Each field only mirrors what its property setter last received; the base callback holds
        /// a separate wrapper, so assigning a base callback directly would leave these getters
        /// stale.
        /// </summary>
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate identifyTimeDisplay;
        IntDisplayDelegate identifyTypeDisplay;

        public SimplIdentifyCluster() : base()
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

        public IntDisplayDelegate IdentifyTimeDisplay
        {
            get { return identifyTimeDisplay; }
            set
            {
                identifyTimeDisplay = value;
                if (value == null)
                    base.IdentifyTimeCallback = null;
                else
                    base.IdentifyTimeCallback = v => value(v);
            }
        }

        public IntDisplayDelegate IdentifyTypeDisplay
        {
            get { return identifyTypeDisplay; }
            set
            {
                identifyTypeDisplay = value;
                if (value == null)
                    base.IdentifyTypeCallback = null;
                else
                    base.IdentifyTypeCallback = v => value(v);
            }
        }
    }
}
