/*
 * Forwards the measured humidity value, its reported limits and tolerance, and command results
 * from the inherited humidity cluster to delegates set by the control program. Each property
 * stores the program's delegate and installs a Zenvatix.Matter.Control wrapper that calls it, or
 * null when cleared.
 */
using Zenvatix.SimplSharp.Matter;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.DeviceSupport;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplHumidityCluster : Zenvatix.Matter.Control.Clusters.RelativeHumidityMeasurement.HumidityCluster
    {
        private IntDisplayDelegate _CommandEnumDisplay;
        private StringDisplayDelegate _CommandResultDisplay;
        private IntDisplayDelegate _MaxMeasuredDisplay;
        private IntDisplayDelegate _MeasuredDisplay;
        private IntDisplayDelegate _MinMeasuredDisplay;
        private IntDisplayDelegate _ToleranceDisplay;

        /// <summary>
        /// Takes no arguments; callbacks stay unassigned by this class until their properties are
        /// set.
        /// </summary>
        public SimplHumidityCluster() 
        {
        }


        public IntDisplayDelegate CommandEnumDisplay
        {
            get
            {
                return _CommandEnumDisplay;
            }
            // The field is set before the wrapper, which reads it on each call, so
            // CommandEnumCallback(2) from the base class becomes _CommandEnumDisplay(2). A null
            // value clears the callback instead.
            set
            {
                _CommandEnumDisplay = value;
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
                // The result string is forwarded as given, null or empty included.
                CommandResultCallback = _CommandResultDisplay == null ? null : new Zenvatix.Matter.Control.StringDisplayDelegate((string _CommandResult) => _CommandResultDisplay(_CommandResult));
            }
        }

        public IntDisplayDelegate MaxMeasuredDisplay
        {
            get
            {
                return _MaxMeasuredDisplay;
            }
            set
            {
                _MaxMeasuredDisplay = value;
                MaxMeasuredCallback = _MaxMeasuredDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _MaxMeasured) => _MaxMeasuredDisplay(_MaxMeasured));
            }
        }

        public IntDisplayDelegate MeasuredDisplay
        {
            get
            {
                return _MeasuredDisplay;
            }
            set
            {
                _MeasuredDisplay = value;
                // The reading goes out as the raw ushort the base class supplies, with no scaling;
                // a reported 4500 reaches _MeasuredDisplay as 4500.
                MeasuredCallback = _MeasuredDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _Measured) => _MeasuredDisplay(_Measured));
            }
        }

        public IntDisplayDelegate MinMeasuredDisplay
        {
            get
            {
                return _MinMeasuredDisplay;
            }
            set
            {
                _MinMeasuredDisplay = value;
                // Min and max limits go to their own delegates and are never compared with the
                // measured value here.
                MinMeasuredCallback = _MinMeasuredDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _MinMeasured) => _MinMeasuredDisplay(_MinMeasured));
            }
        }

        public IntDisplayDelegate ToleranceDisplay
        {
            get
            {
                return _ToleranceDisplay;
            }
            set
            {
                _ToleranceDisplay = value;
                // Last setter; it changes only _ToleranceDisplay and ToleranceCallback.
                ToleranceCallback = _ToleranceDisplay == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate((ushort _Tolerance) => _ToleranceDisplay(_Tolerance));
            }
        }
    }
}
