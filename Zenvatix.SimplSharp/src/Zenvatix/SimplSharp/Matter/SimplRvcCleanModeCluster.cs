/*
 * Passes robot-vacuum clean-mode attributes and command results from the clean mode cluster to
 * display delegates. Most properties forward one integer or one string, but the modes display
 * takes two arguments, so its wrapper adapts a two-parameter base callback. Each setter stores its
 * delegate for the getter and installs or clears the matching base callback.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.RvcCleanMode;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplRvcCleanModeCluster : RvcCleanModeCluster
    {
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate currentModeDisplay;
        /// <summary>
        /// modesDisplay is the only field of ModeDisplayDelegate type, whose delegate is called
        /// with a SimplSharpString and a second value rather than a single one.
        /// </summary>
        ModeDisplayDelegate modesDisplay;
        IntDisplayDelegate onModeDisplay;
        IntDisplayDelegate startUpModeDisplay;

        public SimplRvcCleanModeCluster() : base()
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

        public IntDisplayDelegate CurrentModeDisplay
        {
            get { return currentModeDisplay; }
            set
            {
                currentModeDisplay = value;
                if (value == null)
                    base.CurrentModeCallback = null;
                else
                    base.CurrentModeCallback = v => value(v);
            }
        }

        public ModeDisplayDelegate ModesDisplay
        {
            get { return modesDisplay; }
            set
            {
                modesDisplay = value;
                if (value == null)
                    base.ModesCallback = null;
                else
                    base.ModesCallback = (s, v) => value((SimplSharpString)s, v);
            }
        }

        public IntDisplayDelegate OnModeDisplay
        {
            get { return onModeDisplay; }
            set
            {
                onModeDisplay = value;
                // Mode numbers such as the on mode are forwarded unchanged; this class keeps no
                // list of modes and checks no value against one.
                if (value == null)
                    base.OnModeCallback = null;
                else
                    base.OnModeCallback = v => value(v);
            }
        }

        public IntDisplayDelegate StartUpModeDisplay
        {
            get { return startUpModeDisplay; }
            set
            {
                startUpModeDisplay = value;
                if (value == null)
                    base.StartUpModeCallback = null;
                else
                    base.StartUpModeCallback = v => value(v);
            }
        }
    }
}
