/*
 * Connects the level-control cluster to display delegates so that level readings and command
 * outcomes reach the control program. A setter stores its delegate, then either wraps it in a
 * lambda on the same-named base callback or clears that callback for null. Getters return the
 * stored delegate, never the base callback.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.LevelControl;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplLevelControlCluster : LevelControlCluster
    {
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate currentLevelDisplay;
        IntDisplayDelegate maxLevelDisplay;
        IntDisplayDelegate minLevelDisplay;
        IntDisplayDelegate remainingTimeDisplay;

        public SimplLevelControlCluster() : base()
        {
        }

        public IntDisplayDelegate CommandEnumDisplay
        {
            get { return commandEnumDisplay; }
            set
            {
                commandEnumDisplay = value;
                // Setting null detaches the display: the base callback is cleared, so this class
                // no longer forwards command enum values.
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

        public IntDisplayDelegate CurrentLevelDisplay
        {
            get { return currentLevelDisplay; }
            set
            {
                // Reassigning with a new delegate replaces the base wrapper outright; delegates
                // are not combined, so only the latest display receives updates.
                currentLevelDisplay = value;
                if (value == null)
                    base.CurrentLevelCallback = null;
                else
                    base.CurrentLevelCallback = v => value(v);
            }
        }

        public IntDisplayDelegate MaxLevelDisplay
        {
            get { return maxLevelDisplay; }
            set
            {
                maxLevelDisplay = value;
                if (value == null)
                    base.MaxLevelCallback = null;
                else
                    base.MaxLevelCallback = v => value(v);
            }
        }

        public IntDisplayDelegate MinLevelDisplay
        {
            get { return minLevelDisplay; }
            set
            {
                minLevelDisplay = value;
                if (value == null)
                    base.MinLevelCallback = null;
                else
                    base.MinLevelCallback = v => value(v);
            }
        }

        public IntDisplayDelegate RemainingTimeDisplay
        {
            get { return remainingTimeDisplay; }
            set
            {
                remainingTimeDisplay = value;
                if (value == null)
                    base.RemainingTimeCallback = null;
                else
                    base.RemainingTimeCallback = v => value(v);
            }
        }
    }
}
