/*
 * Keeps the latest thermostat attribute values reported by a device, hands each one to a display
 * callback, and sends the setpoint raise/lower command. Attribute reports come in through
 * ProcessData. It maps the attribute id to one of the cached fields, converts the TLV payload to
 * an integer, stores it and then fires the matching callback, so each callback gets the value that
 * was just stored. The setpoint command builds its own TLV argument structure and goes out through
 * the base cluster's command call, without touching the cached fields.
 */
using System;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Control.Clusters.Thermostat;

namespace Zenvatix.Matter.Control.Clusters.Temperature
{
    /// <summary>
    /// Handles both directions for one cluster: incoming attribute values through ProcessData and
    /// outgoing commands through SetpointRaiseLowerAsync.
    /// </summary>
    public class ThermostatCluster : AMatterCluster, IMatterGenericCluster
    {

        //General Thermostat callbacks
        private int _localTemp;
        /// <summary>
        /// Each field holds the last value received for one attribute and stays at 0 until the
        /// first report for that attribute arrives.
        /// </summary>
        private int _outsideTemp;
        private int _absMinHeat;
        private int _absMaxHeat;
        private int _absMinCool;
        private int _absMaxCool;
        private int _occupiedCool;
        private int _occupiedHeat;
        /// <summary>
        /// These two are held as enums but reach their callbacks as plain int values.
        /// </summary>
        private ControlSequenceOfOperation _ctrlSeqOfOperation;
        private SystemMode _sysMode;

        /// <summary>
        /// Each callback is paired with exactly one attribute case in ProcessData. A callback left
        /// unset does not stop its field from being updated, because the assignment happens before
        /// BasicStatusReceiver is called.
        /// </summary>
        public IntDisplayDelegate LocalTempCallback { get; set; }
        public IntDisplayDelegate OutdoorTempCallback { get; set; }
        public IntDisplayDelegate AbsMinHeatCallback { get; set; }
        public IntDisplayDelegate AbsMaxHeatCallback { get; set; }
        public IntDisplayDelegate AbsMinCoolCallback { get; set; }
        public IntDisplayDelegate AbsMaxCoolCallback { get; set; }
        public IntDisplayDelegate OccupiedCoolSettingPointCallback { get; set; }
        public IntDisplayDelegate OccupiedHeatSettingPointCallback { get; set; }
        public IntDisplayDelegate ControlSequenceOfOperationCallback { get; set; }
        public IntDisplayDelegate SystemModeCallback { get; set; }

        /// <summary>
        /// Constructor for the thermostat cluster
        /// </summary>
        public ThermostatCluster() : base()
        {
            // Sets which cluster this handler represents by casting the literal to the Cluster
            // enum; this runs after the base constructor has finished.
            Cluster = (Zenvatix.Matter.Core.Utilities.Clusters.Cluster)0x201;
        }

        /// <summary>
        /// Method that handles incoming read/write attributes for thermostat cluster.
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="data"></param>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // A null element is ignored entirely: no field changes and no callback fires.
            if (data != null)
            {
                // The raw attribute id is cast to ThermostatAttribute; an id with no matching case
                // falls through the switch and is dropped without any error.
                switch ((ThermostatAttribute)attribute)
                {
                    case ThermostatAttribute.LocalTemperature:
                        // Store first, then notify, so the field and the callback agree; every
                        // case below follows the same order.
                        _localTemp = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(LocalTempCallback, _localTemp);
                        break;
                    case ThermostatAttribute.OutdoorTemperature:
                        _outsideTemp = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(OutdoorTempCallback, _outsideTemp);
                        break;
                    case ThermostatAttribute.AbsMinHeatSetpointLimit:
                        _absMinHeat = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(AbsMinHeatCallback, _absMinHeat);
                        break;
                    case ThermostatAttribute.AbsMaxHeatSetpointLimit:
                        _absMaxHeat = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(AbsMaxHeatCallback, _absMaxHeat);
                        break;
                    case ThermostatAttribute.AbsMinCoolSetpointLimit:
                        _absMinCool = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(AbsMinCoolCallback, _absMinCool);
                        break;
                    case ThermostatAttribute.AbsMaxCoolSetpointLimit:
                        _absMaxCool = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(AbsMaxCoolCallback, _absMaxCool);
                        break;
                    case ThermostatAttribute.OccupiedCoolSettingPoint:
                        _occupiedCool = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(OccupiedCoolSettingPointCallback, _occupiedCool);
                        break;
                    case ThermostatAttribute.OccupiedHeatSettingPoint:
                        _occupiedHeat = TlvConverter.ConvertToInt(data);
                        BasicStatusReceiver(OccupiedHeatSettingPointCallback, _occupiedHeat);
                        break;
                    case ThermostatAttribute.ControlSequenceOfOperation:
                        // These two attributes are read as unsigned values and cast to their
                        // enums, then cast back to int for the shared callback type; for example,
                        // a reported 4 is stored as (SystemMode)4 and passed to SystemModeCallback
                        // as 4.
                        _ctrlSeqOfOperation = (ControlSequenceOfOperation)TlvConverter.ConvertToUint(data);
                        BasicStatusReceiver(ControlSequenceOfOperationCallback, (int)_ctrlSeqOfOperation);
                        break;
                    case ThermostatAttribute.SystemMode:
                        _sysMode = (SystemMode)TlvConverter.ConvertToUint(data);
                        BasicStatusReceiver(SystemModeCallback, (int)_sysMode);
                        break;
                }
            }
        }

        /// <summary>
        /// Thermostat command that adjusts the heat and cool set points up or down
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="amount"></param>
        public async void SetpointRaiseLowerAsync(ushort mode, ushort amount)
        {
            // The command arguments form a TLV structure tagged with context tag 1, holding mode
            // under context tag 0 and amount under context tag 1.
            TlvStructure cmdData = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));

            // mode is written as an unsigned integer, widened from ushort without any change in
            // value.
            cmdData.Children.Add(new TlvUnsignedInteger(mode,
                new TlvTag(TagControl.ContextSpecific, 0)));

            // amount is read as a signed 16-bit value, so 65535 lowers the setpoint by one step.
            cmdData.Children.Add(new TlvSignedInteger((short)amount,
                new TlvTag(TagControl.ContextSpecific, 1)));

            // Sends command id 0 on this cluster with the built structure, passing the method name
            // along with the call.
            var setPointResponse = await SingleParameterCommandRequest(0, cmdData, nameof(SetpointRaiseLowerAsync), false);
            // Runs only after the awaited response arrives, and reports its status.
            CheckStatusResponse(nameof(SetpointRaiseLowerAsync), setPointResponse);
        }
    }
}
