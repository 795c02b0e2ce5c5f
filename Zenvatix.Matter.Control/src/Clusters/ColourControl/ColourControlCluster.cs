/*
 * Drives a colour light and turns its attribute reports into display callbacks. Each public
 * command method lists its ushort arguments in field order and hands them to one private sender.
 * That sender builds a context-tagged TLV structure, appends two zero option fields and sends it
 * through the base class's command request. Reports arrive through ProcessData, which converts the
 * TLV value and calls the matching callback. The capabilities bitmap fans out to four boolean
 * callbacks.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.ColourControl
{
    /// <summary>
    /// ProcessData casts the incoming id to this enum, so an id not listed here matches no case and
    /// is ignored.
    /// </summary>
    public enum ColourControlAttribute : ushort
    {
        CurrentHue = 0x0000,
        CurrentSaturation = 0x0001,
        RemainingTime = 0x0002,
        CurrentX = 0x0003,
        CurrentY = 0x0004,
        DriftCompensation = 0x0005,
        CompensationText = 0x0006,
        ColourTemperatureMireds = 0x0007,
        ColourMode = 0x0008,
        Options = 0x000F,
        NumberOfPrimaries = 0x0010,
        Primary1X = 0x0011,
        Primary1Y = 0x0012,
        Primary1Intensity = 0x0013,
        Primary2X = 0x0015,
        Primary2Y = 0x0016,
        Primary2Intensity = 0x0017,
        Primary3X = 0x0019,
        Primary3Y = 0x001A,
        Primary3Intensity = 0x001B,
        Primary4X = 0x0020,
        Primary4Y = 0x0021,
        Primary4Intensity = 0x0022,
        Primary5X = 0x0024,
        Primary5Y = 0x0025,
        Primary5Intensity = 0x0026,
        Primary6X = 0x0028,
        Primary6Y = 0x0029,
        Primary6Intensity = 0x002A,
        WhitePointX = 0x0030,
        WhitePointY = 0x0031,
        ColourPointRx = 0x0032,
        ColourPointRy = 0x0033,
        ColourPointRIntensity = 0x0034,
        ColourPointGx = 0x0036,
        ColourPointGy = 0x0037,
        ColourPointGIntensity = 0x0038,
        ColourPointBx = 0x003A,
        ColourPointBy = 0x003B,
        ColourPointBIntensity = 0x003C,
        EnhancedCurrentHue = 0x4000,
        EnhancedColourMode = 0x4001,
        ColourLoopActivate = 0x4002,
        ColourLoopDirection = 0x4003,
        ColourLoopTime = 0x4004,
        ColourLoopStartEnhancedHue = 0x4005,
        ColourLoopStoredEnhancedHue = 0x4006,
        ColourCapabilities = 0x400A,
        ColourTempPhysicalMinMireds = 0x400B,
        ColourTempPhysicalMaxMireds = 0x400C,
        CoupleColourTempToLevelMinMireds = 0x400D,
        StartUpColourTemperatureMireds = 0x4010,
    }

    /// <summary>
    /// SendAsync casts the member to byte for the request and uses its name as the message label.
    /// </summary>
    public enum ColourControlCommand : byte
    {
        MoveToHue = 0x00,
        MoveHue = 0x01,
        StepHue = 0x02,
        MoveToSaturation = 0x03,
        MoveSaturation = 0x04,
        StepSaturation = 0x05,
        MoveToHueAndSaturation = 0x06,
        MoveToColour = 0x07,
        MoveColour = 0x08,
        StepColour = 0x09,
        MoveToColourTemperature = 0x0A,
        EnhancedMoveToHue = 0x40,
        EnhancedMoveHue = 0x41,
        EnhancedStepHue = 0x42,
        EnhancedMoveToHueAndSaturation = 0x43,
        ColourLoopSet = 0x44,
        StopMoveStep = 0x47,
        MoveColourTemperature = 0x4B,
        StepColourTemperature = 0x4C,
    }

    /// <summary>
    /// These are the values a device reports for ColourMode; ProcessData passes them on as a plain
    /// number rather than as this enum.
    /// </summary>
    public enum ColourMode : byte
    {
        CurrentHueAndCurrentSaturation = 0,
        CurrentXAndCurrentY = 1,
        ColourTemperatureMireds = 2,
    }

    public enum DriftCompensation : byte
    {
        None = 0,
        OtherOrUnknown = 1,
        TemperatureMonitoring = 2,
        OpticalLuminanceMonitoringAndFeedback = 3,
        OpticalColourMonitoringAndFeedback = 4,
    }

    /// <summary>
    /// The move and step commands send this mode as their first field; the helpers cast it to
    /// ushort so it travels like any other field.
    /// </summary>
    public enum MoveMode : byte
    {
        Stop = 0x00,
        Up = 0x01,
        Down = 0x03,
    }

    /// <summary>
    /// Colour Control cluster (0x0300): hue, saturation and colour temperature commands and their attributes.
    /// </summary>
    public class ColourControlCluster : AMatterCluster, IClusterDataProcessor
    {
        /// <summary>
        /// Display code sets these callbacks before reports arrive. ProcessData passes each one to
        /// BasicStatusReceiver with the converted value, and the four Supports callbacks are fed
        /// only from the ColourCapabilities bitmap.
        /// </summary>
        public IntDisplayDelegate ColourModeCallback { get; set; }
        public IntDisplayDelegate ColourTemperatureMiredsCallback { get; set; }
        public IntDisplayDelegate CurrentHueCallback { get; set; }
        public IntDisplayDelegate CurrentSaturationCallback { get; set; }
        public IntDisplayDelegate MaxColourTemperatureMiredsCallback { get; set; }
        public IntDisplayDelegate MinColourTemperatureMiredsCallback { get; set; }
        public IntDisplayDelegate RemainingTimeCallback { get; set; }
        public IntDisplayDelegate SupportsColourLoopCallback { get; set; }
        public IntDisplayDelegate SupportsColourTemperatureCallback { get; set; }
        public IntDisplayDelegate SupportsEnhancedHueCallback { get; set; }
        public IntDisplayDelegate SupportsHueSaturationCallback { get; set; }

        /// <summary>
        /// ClusterSubscription.AddCluster uses this cluster id as its dictionary key, so it has to
        /// be set before the object is registered.
        /// </summary>
        public ColourControlCluster()
        {
            Cluster = Cluster.ColourControl;
        }

        /// <summary>
        /// The attribute id picks the callback, and the TLV value is read as a ushort for every
        /// case except the bitmap split.
        /// </summary>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // A report without a value is dropped before any conversion, so no callback fires.
            if (data == null)
            {
                return;
            }

            switch ((ColourControlAttribute)attribute)
            {
                case ColourControlAttribute.CurrentHue:
                    BasicStatusReceiver(CurrentHueCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case ColourControlAttribute.CurrentSaturation:
                    BasicStatusReceiver(CurrentSaturationCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case ColourControlAttribute.RemainingTime:
                    BasicStatusReceiver(RemainingTimeCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case ColourControlAttribute.ColourTemperatureMireds:
                    BasicStatusReceiver(ColourTemperatureMiredsCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case ColourControlAttribute.ColourMode:
                    BasicStatusReceiver(ColourModeCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case ColourControlAttribute.ColourTempPhysicalMinMireds:
                    BasicStatusReceiver(MinColourTemperatureMiredsCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case ColourControlAttribute.ColourTempPhysicalMaxMireds:
                    BasicStatusReceiver(MaxColourTemperatureMiredsCallback, TlvConverter.ConvertToUshort(data));
                    break;
                // Splits the capabilities bitmap into flags. Example: 0x15 (binary 10101) gives
                // hue and saturation true, enhanced hue false, colour loop true and colour
                // temperature true. Bit 3 (0x08) is passed to no callback.
                case ColourControlAttribute.ColourCapabilities:
                    ushort capabilities = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(SupportsHueSaturationCallback, (capabilities & 0x01) != 0);
                    BasicStatusReceiver(SupportsEnhancedHueCallback, (capabilities & 0x02) != 0);
                    BasicStatusReceiver(SupportsColourLoopCallback, (capabilities & 0x04) != 0);
                    BasicStatusReceiver(SupportsColourTemperatureCallback, (capabilities & 0x10) != 0);
                    break;
            }
        }

        /// <summary>
        /// Each public method calls an async void sender and returns at once, so a caller can
        /// neither await completion nor see the status.
        /// </summary>
        public void MoveToHueAsync(ushort hue, ushort direction, ushort transitionTime) => SendAsync(ColourControlCommand.MoveToHue, hue, direction, transitionTime);

        /// <summary>
        /// Moves the hue continuously upward at the given rate. StopHueAsync sends the same command
        /// with the Stop mode to end the movement.
        /// </summary>
        public void CycleHueUpAsync(ushort rate) => SendAsync(ColourControlCommand.MoveHue, (ushort)MoveMode.Up, rate);

        public void CycleHueDownAsync(ushort rate) => SendAsync(ColourControlCommand.MoveHue, (ushort)MoveMode.Down, rate);

        public void StopHueAsync(ushort rate) => SendAsync(ColourControlCommand.MoveHue, (ushort)MoveMode.Stop, rate);

        /// <summary>
        /// Takes one step of stepSize over transitionTime; DecrementHueAsync differs only in
        /// sending the Down mode value.
        /// </summary>
        public void IncrementHueAsync(ushort stepSize, ushort transitionTime) => SendAsync(ColourControlCommand.StepHue, (ushort)MoveMode.Up, stepSize, transitionTime);

        public void DecrementHueAsync(ushort stepSize, ushort transitionTime) => SendAsync(ColourControlCommand.StepHue, (ushort)MoveMode.Down, stepSize, transitionTime);

        public void MoveToSaturationAsync(ushort saturation, ushort transitionTime) => SendAsync(ColourControlCommand.MoveToSaturation, saturation, transitionTime);

        public void MoveSaturationUpAsync(ushort rate) => SendAsync(ColourControlCommand.MoveSaturation, (ushort)MoveMode.Up, rate);

        public void MoveSaturationDownAsync(ushort rate) => SendAsync(ColourControlCommand.MoveSaturation, (ushort)MoveMode.Down, rate);

        public void StopSaturationAsync(ushort rate) => SendAsync(ColourControlCommand.MoveSaturation, (ushort)MoveMode.Stop, rate);

        public void IncrementSaturationAsync(ushort stepSize, ushort transitionTime) => SendAsync(ColourControlCommand.StepSaturation, (ushort)MoveMode.Up, stepSize, transitionTime);

        public void DecrementSaturationAsync(ushort stepSize, ushort transitionTime) => SendAsync(ColourControlCommand.StepSaturation, (ushort)MoveMode.Down, stepSize, transitionTime);

        /// <summary>
        /// Sends hue, saturation and time as tags 0, 1 and 2, then the two option zeros at tags 3
        /// and 4.
        /// </summary>
        public void MoveToHueAndSaturationAsync(ushort hue, ushort saturation, ushort transitionTime) => SendAsync(ColourControlCommand.MoveToHueAndSaturation, hue, saturation, transitionTime);

        public void MoveToColourTemperatureAsync(ushort mireds, ushort transitionTime) => SendAsync(ColourControlCommand.MoveToColourTemperature, mireds, transitionTime);

        /// <summary>
        /// The field order is mode, rate, minimum, maximum. With the option zeros added, the
        /// structure has six children at tags 0 to 5.
        /// </summary>
        public void MoveColourTemperatureUpAsync(ushort rate, ushort min, ushort max) => SendAsync(ColourControlCommand.MoveColourTemperature, (ushort)MoveMode.Up, rate, min, max);

        public void MoveColourTemperatureDownAsync(ushort rate, ushort min, ushort max) => SendAsync(ColourControlCommand.MoveColourTemperature, (ushort)MoveMode.Down, rate, min, max);

        public void StopColourTemperatureAsync(ushort rate, ushort min, ushort max) => SendAsync(ColourControlCommand.MoveColourTemperature, (ushort)MoveMode.Stop, rate, min, max);

        /// <summary>
        /// Step colour temperature carries five fields, so the option zeros land at tags 5 and 6.
        /// </summary>
        public void IncrementColourTemperatureAsync(ushort stepSize, ushort transitionTime, ushort min, ushort max) => SendAsync(ColourControlCommand.StepColourTemperature, (ushort)MoveMode.Up, stepSize, transitionTime, min, max);

        public void DecrementColourTemperatureAsync(ushort stepSize, ushort transitionTime, ushort min, ushort max) => SendAsync(ColourControlCommand.StepColourTemperature, (ushort)MoveMode.Down, stepSize, transitionTime, min, max);

        /// <summary>
        /// Sends the fields in tag order 0.., then OptionsMask and OptionsOverride (0).
        /// </summary>
        private async void SendAsync(ColourControlCommand command, params ushort[] fields)
        {
            // The outer structure is tagged context 1, which is the same tag the door-lock builder
            // uses for its command fields.
            var tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
            // The loop runs two past the supplied fields, so the last two children are zero.
            // Example: MoveToSaturationAsync(200, 10) yields tag 0 = 200, tag 1 = 10, tag 2 = 0
            // and tag 3 = 0.
            for (int i = 0; i < fields.Length + 2; i++)
            {
                // Tags follow position, so every public method's argument order must match the
                // command's field order.
                tlv.Children.Add(new TlvUnsignedInteger(i < fields.Length ? fields[i] : 0u, new TlvTag(TagControl.ContextSpecific, (ulong)i)));
            }

            // This sender passes false as the last argument, where the door-lock sender (whose
            // commands its summary calls timed) passes true. The status returned by
            // CheckStatusResponse is discarded here.
            CheckStatusResponse(command.ToString(), await SingleParameterCommandRequest((byte)command, tlv, command.ToString(), false));
        }
    }
}
