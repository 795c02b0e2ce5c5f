/*
 * Keeps a local copy of a device's On/Off cluster attributes and sends that cluster's commands.
 * Incoming attribute data arrives through ProcessData, which picks a converter by attribute id,
 * stores the result in a field and passes it to the matching callback. Each command method sends
 * one request through the base class helpers. Only when the returned status checks as Success does
 * it update the cached on/off value and call OnOffCallback, so the local state follows confirmed
 * commands rather than sent ones.
 */
using System;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Control.Clusters.OnOff
{
    /// <summary>
    /// Acts both as a command sender and as the receiver of attribute data for the same cluster, so
    /// both paths write the same cached fields.
    /// </summary>
    public class OnOffCluster : AMatterCluster, IClusterDataProcessor
    {
        /// <summary>
        /// Cached on/off state, written by attribute reports and by successful commands;
        /// ToggleCommandAsync computes its new value from this field.
        /// </summary>
        private bool _onOff;
        private bool _globalSceneControl;
        private ushort _onTime;
        private ushort _offWaitTime;
        /// <summary>
        /// Start-up behaviour is stored as the enum but is reported to its callback as a ushort.
        /// </summary>
        private StartUpOnOff _startUpSetting;

        private IntDisplayDelegate _startUpOnOffCallback;

        private IntDisplayDelegate _onOffCallback;
        private IntDisplayDelegate _globalSceneControlCallback;
        private IntDisplayDelegate _onTimeCallback;
        private IntDisplayDelegate _offWaitTimeCallback;

        public OnOffCluster() : base()
        {
            Cluster = Cluster.OnOff;
        }

        #region Delegates
        /// <summary>
        /// Gets or sets the callback that will be called when the attribute has a value
        /// </summary>
        public IntDisplayDelegate StartUpOnOffCallback { get => _startUpOnOffCallback; set => _startUpOnOffCallback = value; }
        /// <summary>
        /// Gets or sets the callback that will be called when the attribute has a value
        /// </summary>
        public IntDisplayDelegate OnOffCallback { get => _onOffCallback; set => _onOffCallback = value; }
        /// <summary>
        /// Gets or sets the callback that will be called when the attribute has a value
        /// </summary>
        public IntDisplayDelegate GlobalSceneControlCallback { get => _globalSceneControlCallback; set => _globalSceneControlCallback = value; }
        /// <summary>
        /// Gets or sets the callback that will be called when the attribute has a value
        /// </summary>
        public IntDisplayDelegate OnTimeCallback { get => _onTimeCallback; set => _onTimeCallback = value; }
        /// <summary>
        /// Gets or sets the callback that will be called when the attribute has a value
        /// </summary>
        public IntDisplayDelegate OffWaitTimeCallback { get => _offWaitTimeCallback; set => _offWaitTimeCallback = value; }
        #endregion

        #region Attribute Update Handler

        /// <summary>
        /// Process the attribute data into variable
        /// </summary>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // The id is cast before the null check, and ids that match no case fall through the
            // switch, leaving state and callbacks untouched.
            var attr = (OnOffAttribute)attribute;
            // Empty data is ignored, so no field changes and no callback fires.
            if (data == null)
            {
                return;
            }

            switch (attr)
            {
                case OnOffAttribute.OnOff:
                    _onOff = TlvConverter.ConvertToBool(data);
                    BasicStatusReceiver(_onOffCallback, _onOff);
                    break;
                case OnOffAttribute.GlobalScenesControl:
                    _globalSceneControl = TlvConverter.ConvertToBool(data);
                    BasicStatusReceiver(_globalSceneControlCallback, _globalSceneControl);
                    break;
                case OnOffAttribute.OnTime:
                    _onTime = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(_onTimeCallback, _onTime);
                    break;
                case OnOffAttribute.OffWaitTime:
                    _offWaitTime = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(_offWaitTimeCallback, _offWaitTime);
                    break;
                case OnOffAttribute.StartUpOnOff:
                    // The value is read as a ushort and cast to the enum, then cast back to ushort
                    // so the callback gets the same number that arrived.
                    _startUpSetting = (StartUpOnOff)TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(_startUpOnOffCallback, (ushort)_startUpSetting);
                    break;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Being async void, callers cannot await this or see failures; the outcome is visible only
        /// through OnOffCallback.
        /// </summary>
        public async void OnCommandAsync()
        {
            var status = await SingleParameterCommandRequest((byte)OnOffCommand.On, null, "On", false);

            // The cached state and callback change only on Success; for any other status the
            // previous value stays.
            if (CheckStatusResponse("On", status) == StatusCode.Success)
            {
                _onOff = true;

                BasicStatusReceiver(_onOffCallback, _onOff);
            }
        }

        public async void OffCommandAsync()
        {
            var status = await SingleParameterCommandRequest((byte)OnOffCommand.Off, null, "Off", false);

            if (CheckStatusResponse("Off", status) == StatusCode.Success)
            {
                _onOff = false;

                BasicStatusReceiver(_onOffCallback, _onOff);
            }
        }

        public async void OffWithEffectCommandAsync(ushort effectIdentifier, ushort effectVariant)
        {
            // The command fields go in a structure with context-specific tag 1, with each field
            // tagged by its position.
            TlvStructure tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
                               
            // The identifier is cast to byte before encoding, so only its low 8 bits are sent; for
            // example 0x0102 goes out as 0x02.
            tlv.Children.Add(new TlvUnsignedInteger((byte)effectIdentifier, new TlvTag(TagControl.ContextSpecific, 0)));
            tlv.Children.Add(new TlvUnsignedInteger(effectVariant, new TlvTag(TagControl.ContextSpecific, 1)));

            // This is the only command here besides OnWithTimedOff that sends a payload; the
            // others pass null.
            var status = await SingleParameterCommandRequest((byte)OnOffCommand.OffWithEffect, tlv, "OffWithEffect", false);

            if (CheckStatusResponse("OffWithEffect", status) == StatusCode.Success)
            {
                _onOff = false;

                BasicStatusReceiver(_onOffCallback, _onOff);
            }
        }

        public async void ToggleCommandAsync()
        {
            // After successfully receiving a response with the StatusSuccess status code, a client should update its view of the 
            // state of the OnOff attribute it holds to correctly ret ect the actual OnOff state on the server.
            var status = await SingleParameterCommandRequest((byte)OnOffCommand.Toggle, null, "Toggle", false);

            if (CheckStatusResponse("Toggle", status) == StatusCode.Success)
            {
                // The new value is the inverse of the cache rather than a value read back from the
                // device, so it is right only if the cache was current; from the default false, a
                // successful toggle reports true.
                _onOff = !_onOff;

                BasicStatusReceiver(_onOffCallback, _onOff);
            }
        }

        public async void OnWithRecallGlobalSceneCommandAsync()
        {
            var status = await SingleParameterCommandRequest((byte)OnOffCommand.OnWithRecallGlobalScene, null, "OnWithRecallGlobalScene", false);

            if (CheckStatusResponse("OnWithRecallGlobalScene", status) == StatusCode.Success)
            {
                _onOff = true;

                BasicStatusReceiver(_onOffCallback, _onOff);
            }
        }

        public async void OnWithTimedOffCommandAsync(ushort onTime, ushort offWaitTime)
        {
            // This command has three fields, tagged 0, 1 and 2 in the order they are added.
            TlvStructure tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));

            // The first field is always sent as 0; only onTime and offWaitTime come from the
            // caller.
            tlv.Children.Add(new TlvUnsignedInteger(0, new TlvTag(TagControl.ContextSpecific, 0)));
            tlv.Children.Add(new TlvUnsignedInteger(onTime, new TlvTag(TagControl.ContextSpecific, 1)));
            tlv.Children.Add(new TlvUnsignedInteger(offWaitTime, new TlvTag(TagControl.ContextSpecific, 2)));

            var status = await SingleParameterCommandRequest((byte)OnOffCommand.OnWithTimedOff, tlv, "OnWithTimedOff", false);

            if (CheckStatusResponse("OnWithTimedOff", status) == StatusCode.Success)
            {
                // Success marks the device as on. onTime and offWaitTime are not copied into their
                // cached fields here, so those change only when attribute data arrives.
                _onOff = true;

                BasicStatusReceiver(_onOffCallback, _onOff);
            }
        }
        #endregion
    }
}
