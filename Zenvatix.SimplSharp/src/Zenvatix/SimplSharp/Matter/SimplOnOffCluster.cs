/*
 * Routes on/off switch attributes and command results from the on/off cluster to the control
 * program's display delegates. Seven properties share one shape: store the delegate, then attach a
 * forwarding lambda to the base callback of the same name, or clear it when the delegate is null.
 * Because each wrapper captures the delegate given at set time, the field and the base callback
 * stay in step only while all assignments go through these properties.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.OnOff;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplOnOffCluster : OnOffCluster
    {
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate globalSceneControlDisplay;
        IntDisplayDelegate offWaitTimeDisplay;
        IntDisplayDelegate onOffDisplay;
        IntDisplayDelegate onTimeDisplay;
        IntDisplayDelegate startUpOnOffDisplay;

        /// <summary>
        /// Builds the cluster with none of the display fields set; set the display properties
        /// afterward to begin forwarding.
        /// </summary>
        public SimplOnOffCluster() : base()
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
                // A null command result display detaches only the result callback; the enum
                // callback keeps its own setting.
                if (value == null)
                    base.CommandResultCallback = null;
                else
                    base.CommandResultCallback = s => value((SimplSharpString)s);
            }
        }

        public IntDisplayDelegate GlobalSceneControlDisplay
        {
            get { return globalSceneControlDisplay; }
            set
            {
                globalSceneControlDisplay = value;
                if (value == null)
                    base.GlobalSceneControlCallback = null;
                else
                    base.GlobalSceneControlCallback = v => value(v);
            }
        }

        public IntDisplayDelegate OffWaitTimeDisplay
        {
            get { return offWaitTimeDisplay; }
            set
            {
                offWaitTimeDisplay = value;
                if (value == null)
                    base.OffWaitTimeCallback = null;
                else
                    base.OffWaitTimeCallback = v => value(v);
            }
        }

        public IntDisplayDelegate OnOffDisplay
        {
            get { return onOffDisplay; }
            set
            {
                onOffDisplay = value;
                if (value == null)
                    base.OnOffCallback = null;
                else
                    base.OnOffCallback = v => value(v);
            }
        }

        public IntDisplayDelegate OnTimeDisplay
        {
            get { return onTimeDisplay; }
            set
            {
                onTimeDisplay = value;
                if (value == null)
                    base.OnTimeCallback = null;
                else
                    base.OnTimeCallback = v => value(v);
            }
        }

        public IntDisplayDelegate StartUpOnOffDisplay
        {
            get { return startUpOnOffDisplay; }
            set
            {
                startUpOnOffDisplay = value;
                if (value == null)
                    base.StartUpOnOffCallback = null;
                else
                    base.StartUpOnOffCallback = v => value(v);
            }
        }
    }
}
