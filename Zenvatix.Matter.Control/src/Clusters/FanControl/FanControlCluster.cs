/*
 * Keeps the last reported fan-control attribute values and forwards each one, as an int, to its
 * display callback through BasicStatusReceiver. It also sends the Step command. Attribute reports arrive
 * through ProcessData, which decodes the TLV element to a ushort, stores it in the matching field
 * and then calls only that attribute's callback. The callbacks are plain properties with no
 * default value, so a caller sets the ones it wants before reports arrive. StepCommandAsync packs
 * its three arguments into a TLV structure, sends it through SingleParameterCommandRequest and passes
 * the response to CheckStatusResponse.
 */
using System;
using Zenvatix.Matter.Core.Connection;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Control.Logging;

namespace Zenvatix.Matter.Control.Clusters.FanControl
{
    public class FanControlCluster : AMatterCluster, ICluster
    {
        #region Private depending on class
        /// <summary>
        /// Each field holds the latest decoded value of one attribute and is overwritten on every
        /// report of that attribute; the mode and direction fields keep whatever number arrives,
        /// even one with no named enum member.
        /// </summary>
        private FanMode _fanMode;
        private FanModeSequence _fanModeSequence;
        private ushort _percentSetting;
        private ushort _percentCurrent;
        private ushort _speedMax;
        private ushort _speedSetting;
        private ushort _speedCurrent;
        private AirFlowDirection _airflowDirection;

        #endregion Private depending on class

        #region ctor

        public FanControlCluster()
        {
            // Sets the inherited Cluster property to FanControl; the constructor does nothing
            // else.
            this.Cluster = Cluster.FanControl;
        }

        #endregion ctor

        #region Callbacks

        /// <summary>
        /// Each callback receives the new value of one attribute; a callback left unset is still
        /// passed to BasicStatusReceiver, as null.
        /// </summary>
        private IntDisplayDelegate _fanModeCallback;
        public IntDisplayDelegate FanModeCallback
        {
            get { return _fanModeCallback; }
            set { _fanModeCallback = value; }
        }
        private IntDisplayDelegate _fanModeSequenceCallback;
        public IntDisplayDelegate FanModeSequenceCallback
        {
            get { return _fanModeSequenceCallback; }
            set { _fanModeSequenceCallback = value; }
        }
        private IntDisplayDelegate _percentSettingCallback;

        public IntDisplayDelegate PercentSettingCallback
        {
            get { return _percentSettingCallback; }
            set { _percentSettingCallback = value; }
        }
        private IntDisplayDelegate _percentCurrentCallback;

        public IntDisplayDelegate PercentCurrentCallback
        {
            get { return _percentCurrentCallback; }
            set { _percentCurrentCallback = value; }
        }
        private IntDisplayDelegate _speedMaxCallback;

        public IntDisplayDelegate SpeedMaxCallback
        {
            get { return _speedMaxCallback; }
            set { _speedMaxCallback = value; }
        }
        private IntDisplayDelegate _speedSettingCallback;

        public IntDisplayDelegate SpeedSettingCallback
        {
            get { return _speedSettingCallback; }
            set { _speedSettingCallback = value; }
        }
        private IntDisplayDelegate _speedCurrentCallback;

        public IntDisplayDelegate SpeedCurrentCallback
        {
            get { return _speedCurrentCallback; }
            set { _speedCurrentCallback = value; }
        }
        private IntDisplayDelegate _airflowDirectionCallback;

        public IntDisplayDelegate AirflowDirectionCallback
        {
            get { return _airflowDirectionCallback; }
            set { _airflowDirectionCallback = value; }
        }
        #endregion Callbacks



        /// <summary>
        /// Reports with null data are dropped, and an attribute number with no matching case falls
        /// through the switch and is ignored, so all fields and callbacks stay untouched.
        /// </summary>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            if (data != null)
            {
                // The raw ushort attribute number is cast to FanControlAttribute without a range
                // check, so only numbers equal to a named member reach a case.
                switch ((FanControlAttribute)attribute)
                {
                    case FanControlAttribute.FanMode:
                        {
                            // This enum cast has no range check either: a value of 9 with no
                            // FanMode member is stored and sent to the callback as 9.
                            _fanMode = (FanMode)TlvConverter.ConvertToUshort(data);
                            BasicStatusReceiver(FanModeCallback, (int)_fanMode);
                        }
                        return;

                    case FanControlAttribute.FanModeSequence:
                        {
                            _fanModeSequence = (FanModeSequence)TlvConverter.ConvertToUshort(data);
                            BasicStatusReceiver(FanModeSequenceCallback, (int)_fanModeSequence);
                        }
                        return;

                    case FanControlAttribute.PercentSetting:
                        {
                            // Caps the percent at 100; the Math.Max with zero changes nothing
                            // because a ushort is never negative, so a reported 150 becomes 100
                            // and 40 stays 40.
                            _percentSetting = Math.Min(Math.Max((ushort)0, TlvConverter.ConvertToUshort(data)), (ushort)100);
                            BasicStatusReceiver(PercentSettingCallback, _percentSetting);
                        }
                        return;

                    case FanControlAttribute.PercentCurrent:
                        {
                            _percentCurrent = Math.Min(Math.Max((ushort)0, TlvConverter.ConvertToUshort(data)), (ushort)100);
                            BasicStatusReceiver(PercentCurrentCallback, _percentCurrent);
                        }
                        return;

                    case FanControlAttribute.SpeedMax:
                        {
                            // Speeds are stored as reported, with no cap against _speedMax, so a
                            // SpeedSetting above SpeedMax is kept as it is.
                            _speedMax = TlvConverter.ConvertToUshort(data);
                            BasicStatusReceiver(SpeedMaxCallback, _speedMax);
                        }
                        return;

                    case FanControlAttribute.SpeedSetting:
                        {
                            _speedSetting = TlvConverter.ConvertToUshort(data);
                            BasicStatusReceiver(SpeedSettingCallback, _speedSetting);
                        }
                        return;

                    case FanControlAttribute.SpeedCurrent:
                        {
                            _speedCurrent = TlvConverter.ConvertToUshort(data);
                            BasicStatusReceiver(SpeedCurrentCallback, _speedCurrent);
                        }
                        return;

                    case FanControlAttribute.AirflowDirection:
                        {
                            _airflowDirection = (AirFlowDirection)TlvConverter.ConvertToUshort(data);
                            BasicStatusReceiver(AirflowDirectionCallback, (int)_airflowDirection);
                        }
                        return;
                }
            }
        }

        /// <summary>
        /// Being async void, the method cannot be awaited and its exceptions cannot be caught by
        /// the caller; control returns to the caller at the first await.
        /// </summary>
        public async void StepCommandAsync(ushort direction, ushort wrapValue, ushort lowestOffValue)
        {
            // Only exactly 1 counts as true; 0, 2 or any other value gives false.
            bool wrap = wrapValue == 1;
            bool lowestOff = lowestOffValue == 1;
            // The fields are tagged 0 for direction, 1 for wrap and 2 for lowest-off, inside a
            // structure that carries context-specific tag 1.
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) { Children = { new TlvUnsignedInteger(direction, new TlvTag(TagControl.ContextSpecific, 0)), new TlvBoolean(wrap, new TlvTag(TagControl.ContextSpecific, 1)), new TlvBoolean(lowestOff, new TlvTag(TagControl.ContextSpecific, 2)) } };

            var response = await SingleParameterCommandRequest((byte)FanControlCommand.Step, fields, "StepCommandAsync", false);
            // The status result is discarded, so a failing status changes nothing in this class.
            CheckStatusResponse("StepCommandAsync", response);
        }
    }
}
