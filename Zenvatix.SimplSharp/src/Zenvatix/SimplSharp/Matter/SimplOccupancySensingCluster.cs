/*
 * Hands occupancy-sensor values and command results from the occupancy sensing cluster to
 * delegates set by the control program. Each property keeps its delegate in a field for the getter
 * and installs, or clears on null, a forwarding lambda on the base callback with the matching
 * name.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.OccupancySensing;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplOccupancySensingCluster : OccupancySensingCluster
    {
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate holdTimeDisplay;
        IntDisplayDelegate occupiedDisplay;
        /// <summary>
        /// typeDisplay backs TypeDisplay; like the other fields, it is written only by its own
        /// setter.
        /// </summary>
        IntDisplayDelegate typeDisplay;

        public SimplOccupancySensingCluster() : base()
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

        public IntDisplayDelegate HoldTimeDisplay
        {
            get { return holdTimeDisplay; }
            set
            {
                holdTimeDisplay = value;
                if (value == null)
                    base.HoldTimeCallback = null;
                else
                    base.HoldTimeCallback = v => value(v);
            }
        }

        public IntDisplayDelegate OccupiedDisplay
        {
            get { return occupiedDisplay; }
            set
            {
                occupiedDisplay = value;
                if (value == null)
                    base.OccupiedCallback = null;
                else
                    base.OccupiedCallback = v => value(v);
            }
        }

        public IntDisplayDelegate TypeDisplay
        {
            get { return typeDisplay; }
            set
            {
                typeDisplay = value;
                // Clearing one display leaves the other displays' base callbacks untouched; each
                // property manages only its own callback.
                if (value == null)
                    base.TypeCallback = null;
                else
                    base.TypeCallback = v => value(v);
            }
        }
    }
}
