/*
 * Relays light-sensor attribute changes and command results from the illuminance measurement
 * cluster to display delegates. Every property follows one pattern: the setter keeps the delegate
 * for its getter and puts a forwarding lambda on the base callback of the same name, or nulls that
 * callback. The base class decides when each callback fires; this subclass only chooses who
 * receives it.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.IlluminanceMeasurement;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplIlluminanceMeasurementCluster : IlluminanceMeasurementCluster
    {
        IntDisplayDelegate commandEnumDisplay;
        StringDisplayDelegate commandResultDisplay;
        IntDisplayDelegate lightSensorTypeDisplay;
        IntDisplayDelegate maxMeasuredValueDisplay;
        IntDisplayDelegate measuredValueDisplay;
        IntDisplayDelegate minMeasuredValueDisplay;
        IntDisplayDelegate toleranceDisplay;

        /// <summary>
        /// Does nothing beyond the base constructor, so no base callback is touched here; each
        /// stays as the base leaves it until its display property is set.
        /// </summary>
        public SimplIlluminanceMeasurementCluster() : base()
        {
        }

        public IntDisplayDelegate CommandEnumDisplay
        {
            get { return commandEnumDisplay; }
            set
            {
                commandEnumDisplay = value;
                // Null is checked first so a wrapper around a null delegate is never installed;
                // calling such a wrapper would throw a NullReferenceException when the base raised
                // the callback.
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

        public IntDisplayDelegate LightSensorTypeDisplay
        {
            get { return lightSensorTypeDisplay; }
            set
            {
                lightSensorTypeDisplay = value;
                if (value == null)
                    base.LightSensorTypeCallback = null;
                else
                    base.LightSensorTypeCallback = v => value(v);
            }
        }

        public IntDisplayDelegate MaxMeasuredValueDisplay
        {
            get { return maxMeasuredValueDisplay; }
            set
            {
                maxMeasuredValueDisplay = value;
                if (value == null)
                    base.MaxMeasuredValueCallback = null;
                else
                    base.MaxMeasuredValueCallback = v => value(v);
            }
        }

        public IntDisplayDelegate MeasuredValueDisplay
        {
            get { return measuredValueDisplay; }
            set
            {
                measuredValueDisplay = value;
                if (value == null)
                    base.MeasuredValueCallback = null;
                else
                    base.MeasuredValueCallback = v => value(v);
            }
        }

        public IntDisplayDelegate MinMeasuredValueDisplay
        {
            get { return minMeasuredValueDisplay; }
            set
            {
                minMeasuredValueDisplay = value;
                if (value == null)
                    base.MinMeasuredValueCallback = null;
                else
                    base.MinMeasuredValueCallback = v => value(v);
            }
        }

        public IntDisplayDelegate ToleranceDisplay
        {
            get { return toleranceDisplay; }
            set
            {
                toleranceDisplay = value;
                if (value == null)
                    base.ToleranceCallback = null;
                else
                    base.ToleranceCallback = v => value(v);
            }
        }
    }
}
