/*
 * Keeps the latest reported sensitivity and alarm attribute values of a boolean state
 * configuration cluster, hands each new value to its display callback, relays the cluster's two
 * events and sends its two alarm commands. Attribute reports enter through ProcessData, which
 * decodes the TLV element, stores it in the matching field and passes that field to
 * BasicStatusReceiver together with only that attribute's callback. Event reports enter through
 * ProcessEvent, which calls the matching event callback with no arguments. Each command method
 * wraps its one argument in a TLV structure, sends it through SingleParameterCommandRequest and
 * hands the reply to CheckStatusResponse.
 */
using Zenvatix.Matter.Control.Common.Interfaces.DeviceToControl;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.BooleanStateConfiguration
{
    public class BooleanStateConfigurationCluster : AMatterCluster, IMatterDeviceAttribute, IMatterDeviceEvent
    {
        #region Private Fields

        // Attributes
        private byte _currentSensitivityLevel;

        /// <summary>
        /// The three sensitivity fields are bytes and the four alarm fields are ushorts; each keeps
        /// its default of zero until the first report of its attribute arrives.
        /// </summary>
        private byte _supportedSensitivityLevels;
        private byte _defaultSensitivityLevel;
        private ushort _alarmsActive;
        private ushort _alarmsSuppressed;
        private ushort _alarmsEnabled;
        private ushort _alarmsSupported;

        #endregion Private Fields

        #region Private Delegates

        // Attribute
        private IntDisplayDelegate _currentSensitivityLevelCallback;

        /// <summary>
        /// Every callback starts as null and is read through its property when a report arrives, so
        /// a replacement takes effect from the next report on.
        /// </summary>
        private IntDisplayDelegate _supportedSensitivityLevelsCallback;
        private IntDisplayDelegate _defaultSensitivityLevelCallback;
        private IntDisplayDelegate _alarmsActiveCallback;
        private IntDisplayDelegate _alarmsSuppressedCallback;
        private IntDisplayDelegate _alarmsEnabledCallback;
        private IntDisplayDelegate _alarmsSupportedCallback;

        // Event Callbacks
        private EventDisplayDelegate _alarmsStateChangedEventCallback;

        /// <summary>
        /// Event callbacks take no arguments, so no part of an event's payload reaches them.
        /// </summary>
        private EventDisplayDelegate _sensorFaultEventCallback;

        #endregion Private Delegates

        #region Public Constructors

        public BooleanStateConfigurationCluster()
        {
            // The constructor only sets the inherited Cluster property; all fields and callbacks
            // keep their default values.
            Cluster = Cluster.BooleanStateConfiguration;
        }

        #endregion Public Constructors

        #region Public Properties

        public IntDisplayDelegate CurrentSensitivityLevelCallback { get => _currentSensitivityLevelCallback; set => _currentSensitivityLevelCallback = value; }
        public IntDisplayDelegate SupportedSensitivityLevelsCallback { get => _supportedSensitivityLevelsCallback; set => _supportedSensitivityLevelsCallback = value; }
        public IntDisplayDelegate DefaultSensitivityLevelCallback { get => _defaultSensitivityLevelCallback; set => _defaultSensitivityLevelCallback = value; }
        public IntDisplayDelegate AlarmsActiveCallback { get => _alarmsActiveCallback; set => _alarmsActiveCallback = value; }
        public IntDisplayDelegate AlarmsSuppressedCallback { get => _alarmsSuppressedCallback; set => _alarmsSuppressedCallback = value; }
        public IntDisplayDelegate AlarmsEnabledCallback { get => _alarmsEnabledCallback; set => _alarmsEnabledCallback = value; }
        public IntDisplayDelegate AlarmsSupportedCallback { get => _alarmsSupportedCallback; set => _alarmsSupportedCallback = value; }
        public EventDisplayDelegate AlarmsStateChangedEventCallback { get => _alarmsStateChangedEventCallback; set => _alarmsStateChangedEventCallback = value; }
        public EventDisplayDelegate SensorFaultEventCallback { get => _sensorFaultEventCallback; set => _sensorFaultEventCallback = value; }

        #endregion Public Properties

        #region Public Event Handlers

        /// <summary>
        /// Handle all of the Attribute Change information coming on the wire.
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="data"></param>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // Returning before the switch means a null report leaves every stored value and
            // callback untouched rather than resetting a field to zero.
            if (data == null)
            {
                return;
            }
            // The attribute number is cast to the enum with no range check, so a number that
            // equals no named member matches no case and is ignored.
            switch ((BooleanConfigAttribute)attribute)
            {
                case BooleanConfigAttribute.CurrentSensitivityLevel:
                    // Sensitivity attributes go through the ushort converter and are narrowed to
                    // the byte field, and the callback receives that stored byte.
                    _currentSensitivityLevel = (byte)TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(CurrentSensitivityLevelCallback, _currentSensitivityLevel);
                    break;
                case BooleanConfigAttribute.SupportedSensitivityLevels: // byte
                    _supportedSensitivityLevels = (byte)TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(SupportedSensitivityLevelsCallback, _supportedSensitivityLevels);
                    break;
                case BooleanConfigAttribute.DefaultSensitivityLevel:
                    _defaultSensitivityLevel = (byte)TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(DefaultSensitivityLevelCallback, _defaultSensitivityLevel);
                    break;
                case BooleanConfigAttribute.AlarmsActive:
                    // The alarm attributes are stored as full ushorts with no narrowing, so all 16
                    // bits of the decoded value reach the callback.
                    _alarmsActive = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(AlarmsActiveCallback, _alarmsActive);
                    break;
                case BooleanConfigAttribute.AlarmsSuppressed:
                    _alarmsSuppressed = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(AlarmsSuppressedCallback, _alarmsSuppressed);
                    break;
                case BooleanConfigAttribute.AlarmsEnabled:
                    _alarmsEnabled = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(AlarmsEnabledCallback, _alarmsEnabled);
                    break;
                case BooleanConfigAttribute.AlarmsSupported: // Bitmap16
                    _alarmsSupported = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(AlarmsSupportedCallback, _alarmsSupported);
                    break;
            }
        }

        /// <summary>
        /// Handle the events of this cluster.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="data"></param>
        public void ProcessEvent(uint eventId, ATlvContainer data)
        {
            // The data container is never read; only the event number picks the callback, and a
            // number with no matching case runs none.
            switch ((BooleanConfigEvent)eventId)
            {
                case BooleanConfigEvent.AlarmsStateChanged:
                    // The null-conditional call turns an unset event callback into a silent no-op.
                    AlarmsStateChangedEventCallback?.Invoke();
                    break;

                case BooleanConfigEvent.SensorFault:
                    SensorFaultEventCallback?.Invoke();
                    break;
            }
        }

        #endregion Public Event Handlers

        #region Public Methods

        /// <summary>
        /// As an async void method it gives the caller nothing to await, and control returns to the
        /// caller at the first await, before any reply is handled.
        /// </summary>
        public async void SuppressAlarmCommandAsync(ushort alarmsToSuppress)
        {
            // The argument is narrowed to a byte and placed under context tag 0 inside a structure
            // tagged context-specific 1.
            TlvStructure myCommandData = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
            {
                Children =
                {
                    new TlvUnsignedInteger((byte)alarmsToSuppress,new TlvTag(TagControl.ContextSpecific,0))
                }
            };

            // The method name passed here is the same label later given to CheckStatusResponse, so
            // both calls report under one name.
            MessageFrame commandRequestResp = await SingleParameterCommandRequest((byte)BooleanConfigCommand.SuppressAlarm, myCommandData, "SuppressAlarmCommandAsync()", false);

            // The status check's result is discarded, so a failing status changes nothing in this
            // class.
            CheckStatusResponse("SuppressAlarmCommandAsync()", commandRequestResp);
        }

        /// <summary>
        /// Follows the same steps as SuppressAlarmCommandAsync but sends the EnableDisableAlarm
        /// command id, and it likewise cannot be awaited.
        /// </summary>
        public async void EnableDisableAlarmCommandAsync(ushort alarmsToEnableDisable)
        {
            TlvStructure myCommandData = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
            {
                Children =
                {
                    new TlvUnsignedInteger((byte)alarmsToEnableDisable,new TlvTag(TagControl.ContextSpecific,0))
                }
            };

            MessageFrame commandRequestResp = await SingleParameterCommandRequest((byte)BooleanConfigCommand.EnableDisableAlarm, myCommandData, "EnableDisableAlarmCommandAsync()", false);
            CheckStatusResponse("EnableDisableAlarmCommandAsync()", commandRequestResp);
        }

        #endregion Public Methods
    }
}
