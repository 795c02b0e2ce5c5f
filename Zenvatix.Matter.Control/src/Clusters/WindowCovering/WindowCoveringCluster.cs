/*
 * Keeps a client-side copy of a Window Covering cluster's attributes and sends its movement
 * commands. Attribute reports come in through ProcessData, which decodes the TLV value to a
 * ushort, stores it in the matching field and hands it to the caller-supplied IntDisplayDelegate
 * through the base class's BasicStatusReceiver. The Mode and SafetyStatus bitmaps are also split
 * into single bits, each sent to its own callback. The command methods build an optional TLV
 * payload, send it through SingleParameterCommandRequest and check the reply; the GoTo commands
 * also update the cached field and fire its callback when the reply is Success.
 */
using System;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.WindowCovering
{
    /// <summary>
    /// Window Covering cluster.
    /// </summary>
    public class WindowCoveringCluster : AMatterCluster, IWindowCoveringCluster
    {
        /// <summary>
        /// Type feature.
        /// </summary>
        private WindowCoveringType typeFeature;
        /// <summary>
        /// CurrentPositionLift feature.
        /// </summary>
        private ushort currentPositionLiftFeature;
        /// <summary>
        /// CurrentPositionTilt feature.
        /// </summary>
        private ushort currentPositionTiltFeature;
        /// <summary>
        /// CurrentPositionLiftPercentage feature.
        /// </summary>
        private ushort currentPositionLiftPercentageFeature;
        /// <summary>
        /// CurrentPositionTiltPercentage feature.
        /// </summary>
        private ushort currentPositionTiltPercentageFeature;
        /// <summary>
        /// OperationalStatus feature.
        /// </summary>
        private ushort operationalStatusFeature;
        /// <summary>
        /// TargetPositionLiftPercent100ths feature.
        /// </summary>
        private ushort targetPositionLiftPercent100thsFeature;
        /// <summary>
        /// TargetPositionTiltPercent100ths feature.
        /// </summary>
        private ushort targetPositionTiltPercent100thsFeature;
        /// <summary>
        /// EndProductType feature.
        /// </summary>
        private EndProductType endProductTypeFeature;
        /// <summary>
        /// CurrentPositionLiftPercent100ths feature.
        /// </summary>
        private ushort currentPositionLiftPercent100thsFeature;
        /// <summary>
        /// CurrentPositionTiltPercent100ths feature.
        /// </summary>
        private ushort currentPositionTiltPercent100thsFeature;
        /// <summary>
        /// Mode feature.
        /// </summary>
        private ushort modeFeature;
        /// <summary>
        /// SafetyStatus feature.
        /// </summary>
        private ushort safetyStatusFeature;
        /// <summary>
        /// TypeCallback delegate.
        /// </summary>
        private IntDisplayDelegate typeCallback;
        /// <summary>
        /// CurrentPositionLiftCallback delegate.
        /// </summary>
        private IntDisplayDelegate currentPositionLiftCallback;
        /// <summary>
        /// CurrentPositionTiltCallback delegate.
        /// </summary>
        private IntDisplayDelegate currentPositionTiltCallback;
        /// <summary>
        /// CurrentPositionLiftPercentageCallback delegate.
        /// </summary>
        private IntDisplayDelegate currentPositionLiftPercentageCallback;
        /// <summary>
        /// CurrentPositionTiltPercentageCallback delegate.
        /// </summary>
        private IntDisplayDelegate currentPositionTiltPercentageCallback;
        /// <summary>
        /// OperationalStatusCallback delegate.
        /// </summary>
        private IntDisplayDelegate operationalStatusCallback;
        /// <summary>
        /// TargetPositionLiftPercent100thsCallback delegate.
        /// </summary>
        private IntDisplayDelegate targetPositionLiftPercent100thsCallback;
        /// <summary>
        /// TargetPositionTiltPercent100thsCallback delegate.
        /// </summary>
        private IntDisplayDelegate targetPositionTiltPercent100thsCallback;
        /// <summary>
        /// EndProductTypeCallback delegate.
        /// </summary>
        private IntDisplayDelegate endProductTypeCallback;
        /// <summary>
        /// CurrentPositionLiftPercent100thsCallback delegate.
        /// </summary>
        private IntDisplayDelegate currentPositionLiftPercent100thsCallback;
        /// <summary>
        /// CurrentPositionTiltPercent100thsCallback delegate.
        /// </summary>
        private IntDisplayDelegate currentPositionTiltPercent100thsCallback;
        /// <summary>
        /// ModeCallback delegate.
        /// </summary>
        private IntDisplayDelegate modeCallback;
        /// <summary>
        /// ModeMotorDirectionReversedCallback delegate.
        /// </summary>
        private IntDisplayDelegate modeMotorDirectionReversedCallback;
        /// <summary>
        /// ModeCalibrationModeCallback delegate.
        /// </summary>
        private IntDisplayDelegate modeCalibrationModeCallback;
        /// <summary>
        /// ModeMaintenanceModeCallback delegate.
        /// </summary>
        private IntDisplayDelegate modeMaintenanceModeCallback;
        /// <summary>
        /// ModeLedFeedbackCallback delegate.
        /// </summary>
        private IntDisplayDelegate modeLedFeedbackCallback;
        /// <summary>
        /// SafetyStatusCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusCallback;
        /// <summary>
        /// SafetyStatusRemoteLockoutCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusRemoteLockoutCallback;
        /// <summary>
        /// SafetyStatusTamperDetectionCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusTamperDetectionCallback;
        /// <summary>
        /// SafetyStatusFailedCommunicationCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusFailedCommunicationCallback;
        /// <summary>
        /// SafetyStatusPositionFailureCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusPositionFailureCallback;
        /// <summary>
        /// SafetyStatusThermalProtectionCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusThermalProtectionCallback;
        /// <summary>
        /// SafetyStatusObstacleDetectedCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusObstacleDetectedCallback;
        /// <summary>
        /// SafetyStatusPowerCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusPowerCallback;
        /// <summary>
        /// SafetyStatusStopInputCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusStopInputCallback;
        /// <summary>
        /// SafetyStatusMotorJammedCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusMotorJammedCallback;
        /// <summary>
        /// SafetyStatusHardwareFailureCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusHardwareFailureCallback;
        /// <summary>
        /// SafetyStatusManualOperationCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusManualOperationCallback;
        /// <summary>
        /// SafetyStatusProtectionCallback delegate.
        /// </summary>
        private IntDisplayDelegate safetyStatusProtectionCallback;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public WindowCoveringCluster()
            : base()
        {
            // Set the cluster
            this.Cluster = Zenvatix.Matter.Core.Utilities.Clusters.Cluster.WindowCovering;

            // The only setup is the Cluster identifier. Every cached field starts at zero and
            // every callback starts at null until a caller assigns one.
            return;
        }

        /// <summary>
        /// Type callback.
        /// </summary>
        public IntDisplayDelegate TypeCallback
        {
            // Each callback property reads and writes its backing field directly. Assigning a
            // delegate replaces the earlier one rather than adding to it, so only one handler per
            // attribute is kept.
            get { return this.typeCallback; }
            set { this.typeCallback = value; }
        }

        /// <summary>
        /// CurrentPositionLift callback.
        /// </summary>
        public IntDisplayDelegate CurrentPositionLiftCallback
        {
            get { return this.currentPositionLiftCallback; }
            set { this.currentPositionLiftCallback = value; }
        }

        /// <summary>
        /// CurrentPositionTilt callback.
        /// </summary>
        public IntDisplayDelegate CurrentPositionTiltCallback
        {
            get { return this.currentPositionTiltCallback; }
            set { this.currentPositionTiltCallback = value; }
        }

        /// <summary>
        /// CurrentPositionLiftPercentage callback.
        /// </summary>
        public IntDisplayDelegate CurrentPositionLiftPercentageCallback
        {
            get { return this.currentPositionLiftPercentageCallback; }
            set { this.currentPositionLiftPercentageCallback = value; }
        }

        /// <summary>
        /// CurrentPositionTiltPercentage callback.
        /// </summary>
        public IntDisplayDelegate CurrentPositionTiltPercentageCallback
        {
            get { return this.currentPositionTiltPercentageCallback; }
            set { this.currentPositionTiltPercentageCallback = value; }
        }

        /// <summary>
        /// OperationalStatus callback.
        /// </summary>
        public IntDisplayDelegate OperationalStatusCallback
        {
            get { return this.operationalStatusCallback; }
            set { this.operationalStatusCallback = value; }
        }

        /// <summary>
        /// TargetPositionLiftPercent100ths callback.
        /// </summary>
        public IntDisplayDelegate TargetPositionLiftPercent100thsCallback
        {
            // The target-position callbacks fire from two paths: incoming reports in ProcessData,
            // and a successful GoToLiftPercentage or GoToTiltPercentage reply.
            get { return this.targetPositionLiftPercent100thsCallback; }
            set { this.targetPositionLiftPercent100thsCallback = value; }
        }

        /// <summary>
        /// TargetPositionTiltPercent100ths callback.
        /// </summary>
        public IntDisplayDelegate TargetPositionTiltPercent100thsCallback
        {
            get { return this.targetPositionTiltPercent100thsCallback; }
            set { this.targetPositionTiltPercent100thsCallback = value; }
        }

        /// <summary>
        /// EndProductType callback.
        /// </summary>
        public IntDisplayDelegate EndProductTypeCallback
        {
            get { return this.endProductTypeCallback; }
            set { this.endProductTypeCallback = value; }
        }

        /// <summary>
        /// CurrentPositionLiftPercent100ths callback.
        /// </summary>
        public IntDisplayDelegate CurrentPositionLiftPercent100thsCallback
        {
            // The CurrentPosition*Percent100ths callbacks are fed only by incoming reports. No
            // command method in this class writes those fields.
            get { return this.currentPositionLiftPercent100thsCallback; }
            set { this.currentPositionLiftPercent100thsCallback = value; }
        }

        /// <summary>
        /// CurrentPositionTiltPercent100ths callback.
        /// </summary>
        public IntDisplayDelegate CurrentPositionTiltPercent100thsCallback
        {
            get { return this.currentPositionTiltPercent100thsCallback; }
            set { this.currentPositionTiltPercent100thsCallback = value; }
        }

        /// <summary>
        /// Mode callback.
        /// </summary>
        public IntDisplayDelegate ModeCallback
        {
            // ModeCallback receives the whole Mode bitmap. The four Mode bit callbacks below each
            // receive a single extracted bit.
            get { return this.modeCallback; }
            set { this.modeCallback = value; }
        }

        /// <summary>
        /// ModeMotorDirectionReversed callback.
        /// </summary>
        public IntDisplayDelegate ModeMotorDirectionReversedCallback
        {
            // The Mode bit callbacks only ever receive 0 or 1, as DisplayModeValues masks each
            // shifted value with 0x01.
            get { return this.modeMotorDirectionReversedCallback; }
            set { this.modeMotorDirectionReversedCallback = value; }
        }

        /// <summary>
        /// ModeCalibrationMode callback.
        /// </summary>
        public IntDisplayDelegate ModeCalibrationModeCallback
        {
            get { return this.modeCalibrationModeCallback; }
            set { this.modeCalibrationModeCallback = value; }
        }

        /// <summary>
        /// ModeMaintenanceMode callback.
        /// </summary>
        public IntDisplayDelegate ModeMaintenanceModeCallback
        {
            get { return this.modeMaintenanceModeCallback; }
            set { this.modeMaintenanceModeCallback = value; }
        }

        /// <summary>
        /// ModeLedFeedback callback.
        /// </summary>
        public IntDisplayDelegate ModeLedFeedbackCallback
        {
            get { return this.modeLedFeedbackCallback; }
            set { this.modeLedFeedbackCallback = value; }
        }

        /// <summary>
        /// SafetyStatus callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusCallback
        {
            // SafetyStatusCallback receives the raw bitmap, including bits 12 to 15, which have no
            // callback of their own.
            get { return this.safetyStatusCallback; }
            set { this.safetyStatusCallback = value; }
        }

        /// <summary>
        /// SafetyStatusRemoteLockout callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusRemoteLockoutCallback
        {
            // Each SafetyStatus bit callback receives only 0 or 1. The bit positions run from 0
            // for remote lockout up to 11 for protection, in the order used by
            // DisplaySafetyStatusValues.
            get { return this.safetyStatusRemoteLockoutCallback; }
            set { this.safetyStatusRemoteLockoutCallback = value; }
        }

        /// <summary>
        /// SafetyStatusTamperDetection callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusTamperDetectionCallback
        {
            get { return this.safetyStatusTamperDetectionCallback; }
            set { this.safetyStatusTamperDetectionCallback = value; }
        }

        /// <summary>
        /// SafetyStatusFailedCommunication callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusFailedCommunicationCallback
        {
            get { return this.safetyStatusFailedCommunicationCallback; }
            set { this.safetyStatusFailedCommunicationCallback = value; }
        }

        /// <summary>
        /// SafetyStatusPositionFailure callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusPositionFailureCallback
        {
            get { return this.safetyStatusPositionFailureCallback; }
            set { this.safetyStatusPositionFailureCallback = value; }
        }

        /// <summary>
        /// SafetyStatusThermalProtection callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusThermalProtectionCallback
        {
            get { return this.safetyStatusThermalProtectionCallback; }
            set { this.safetyStatusThermalProtectionCallback = value; }
        }

        /// <summary>
        /// SafetyStatusObstacleDetected callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusObstacleDetectedCallback
        {
            get { return this.safetyStatusObstacleDetectedCallback; }
            set { this.safetyStatusObstacleDetectedCallback = value; }
        }

        /// <summary>
        /// SafetyStatusPower callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusPowerCallback
        {
            get { return this.safetyStatusPowerCallback; }
            set { this.safetyStatusPowerCallback = value; }
        }

        /// <summary>
        /// SafetyStatusStopInput callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusStopInputCallback
        {
            get { return this.safetyStatusStopInputCallback; }
            set { this.safetyStatusStopInputCallback = value; }
        }

        /// <summary>
        /// SafetyStatusMotorJammed callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusMotorJammedCallback
        {
            get { return this.safetyStatusMotorJammedCallback; }
            set { this.safetyStatusMotorJammedCallback = value; }
        }

        /// <summary>
        /// SafetyStatusHardwareFailure callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusHardwareFailureCallback
        {
            get { return this.safetyStatusHardwareFailureCallback; }
            set { this.safetyStatusHardwareFailureCallback = value; }
        }

        /// <summary>
        /// SafetyStatusManualOperation callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusManualOperationCallback
        {
            get { return this.safetyStatusManualOperationCallback; }
            set { this.safetyStatusManualOperationCallback = value; }
        }

        /// <summary>
        /// SafetyStatusProtection callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusProtectionCallback
        {
            get { return this.safetyStatusProtectionCallback; }
            set { this.safetyStatusProtectionCallback = value; }
        }

        /// <summary>
        /// Processes the data.
        /// </summary>
        /// <param name="attribute">Attribute.</param>
        /// <param name="data">Data.</param>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // The raw attribute id is cast to the enum before the null check. A C# enum cast never
            // throws, so an id with no matching case is simply skipped by the switch.
            WindowCoveringAttribute attr = (WindowCoveringAttribute)attribute;
            // A null payload is ignored. The cached field and its callback keep their previous
            // value rather than being reset.
            if (data == null)
            {
                return;
            }
            // The switch has no default branch. Attribute ids not listed here are dropped without
            // storing anything or calling any callback.
            switch (attr)
            {
                case WindowCoveringAttribute.Type:
                    // The decoded number is stored as a WindowCoveringType. It is cast back to
                    // ushort for the callback, because every callback takes a plain ushort.
                    this.typeFeature = (WindowCoveringType)TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.TypeCallback, (ushort)this.typeFeature);
                    break;
                case WindowCoveringAttribute.CurrentPositionLift:
                    // Each plain attribute case follows the same two steps: decode to ushort with
                    // TlvConverter, then pass the cached value to its callback. The field is
                    // always written before the callback is invoked.
                    this.currentPositionLiftFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.CurrentPositionLiftCallback, this.currentPositionLiftFeature);
                    break;
                case WindowCoveringAttribute.CurrentPositionTilt:
                    this.currentPositionTiltFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.CurrentPositionTiltCallback, this.currentPositionTiltFeature);
                    break;
                case WindowCoveringAttribute.CurrentPositionLiftPercentage:
                    this.currentPositionLiftPercentageFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.CurrentPositionLiftPercentageCallback, this.currentPositionLiftPercentageFeature);
                    break;
                case WindowCoveringAttribute.CurrentPositionTiltPercentage:
                    this.currentPositionTiltPercentageFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.CurrentPositionTiltPercentageCallback, this.currentPositionTiltPercentageFeature);
                    break;
                case WindowCoveringAttribute.OperationalStatus:
                    this.operationalStatusFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.OperationalStatusCallback, this.operationalStatusFeature);
                    break;
                case WindowCoveringAttribute.TargetPositionLiftPercent100ths:
                    // An incoming report overwrites any value that GoToLiftPercentageCommandAsync
                    // cached earlier. The device's report therefore wins over the local guess.
                    this.targetPositionLiftPercent100thsFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.TargetPositionLiftPercent100thsCallback, this.targetPositionLiftPercent100thsFeature);
                    break;
                case WindowCoveringAttribute.TargetPositionTiltPercent100ths:
                    this.targetPositionTiltPercent100thsFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.TargetPositionTiltPercent100thsCallback, this.targetPositionTiltPercent100thsFeature);
                    break;
                case WindowCoveringAttribute.EndProductType:
                    // EndProductType follows the same enum round trip as Type: it is stored as the
                    // enum and cast back to ushort for its callback.
                    this.endProductTypeFeature = (EndProductType)TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.EndProductTypeCallback, (ushort)this.endProductTypeFeature);
                    break;
                case WindowCoveringAttribute.CurrentPositionLiftPercent100ths:
                    // These percent-100ths current positions are also updated only from here. No
                    // command path touches them.
                    this.currentPositionLiftPercent100thsFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.CurrentPositionLiftPercent100thsCallback, this.currentPositionLiftPercent100thsFeature);
                    break;
                case WindowCoveringAttribute.CurrentPositionTiltPercent100ths:
                    this.currentPositionTiltPercent100thsFeature = TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.CurrentPositionTiltPercent100thsCallback, this.currentPositionTiltPercent100thsFeature);
                    break;
                case WindowCoveringAttribute.Mode:
                    // Mode is a bitmap, so it is cached whole and then fanned out by
                    // DisplayModeValues instead of going to a single callback.
                    this.modeFeature = TlvConverter.ConvertToUshort(data);
                    this.DisplayModeValues(this.modeFeature);
                    break;
                case WindowCoveringAttribute.SafetyStatus:
                    // SafetyStatus is also a bitmap. DisplaySafetyStatusValues reports the whole
                    // value plus twelve individual bits.
                    this.safetyStatusFeature = TlvConverter.ConvertToUshort(data);
                    this.DisplaySafetyStatusValues(this.safetyStatusFeature);

                    break;
            }
        }

        /// <summary>
        /// Displays the safety status values.
        /// </summary>
        /// <param name="value">Value.</param>
        private void DisplaySafetyStatusValues(ushort value)
        {
            // The whole value goes out first, then one call per bit from bit 0 upward. A handler
            // on the full value therefore runs before any per-bit handler for the same report.
            this.BasicStatusReceiver(this.SafetyStatusCallback, value);
            // Each line shifts the wanted bit down to position 0 and masks it with 0x01, giving 0
            // or 1. For example, value 0x0021 (binary 100001) sends 1 to remote lockout (bit 0)
            // and 1 to obstacle detected (bit 5). Every other bit callback gets 0.
            this.BasicStatusReceiver(this.SafetyStatusRemoteLockoutCallback, (ushort)(value & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusTamperDetectionCallback, (ushort)((value >> 1) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusFailedCommunicationCallback, (ushort)((value >> 2) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusPositionFailureCallback, (ushort)((value >> 3) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusThermalProtectionCallback, (ushort)((value >> 4) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusObstacleDetectedCallback, (ushort)((value >> 5) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusPowerCallback, (ushort)((value >> 6) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusStopInputCallback, (ushort)((value >> 7) & 0x01));
            // Bits 8 to 11 come from the high byte. For example, 0x0300 gives 1 for motor jammed
            // (bit 8) and 1 for hardware failure (bit 9), while all low-byte bit callbacks receive
            // 0.
            this.BasicStatusReceiver(this.SafetyStatusMotorJammedCallback, (ushort)((value >> 8) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusHardwareFailureCallback, (ushort)((value >> 9) & 0x01));
            this.BasicStatusReceiver(this.SafetyStatusManualOperationCallback, (ushort)((value >> 10) & 0x01));
            // Bit 11 is the highest bit extracted. Bits 12 to 15 reach callers only through the
            // whole-value SafetyStatusCallback.
            this.BasicStatusReceiver(this.SafetyStatusProtectionCallback, (ushort)((value >> 11) & 0x01));
        }

        /// <summary>
        /// Displays the mode values.
        /// </summary>
        /// <param name="value">Value.</param>
        private void DisplayModeValues(ushort value)
        {
            // The order matches the safety status method: the whole value first, then bits 0 to 3.
            this.BasicStatusReceiver(this.ModeCallback, value);
            // Example: Mode 0x0005 (binary 0101) sends 1 to motor-direction-reversed (bit 0), 0 to
            // calibration (bit 1), 1 to maintenance (bit 2) and 0 to LED feedback (bit 3). Bits
            // above 3 appear only in the whole-value callback.
            this.BasicStatusReceiver(this.ModeMotorDirectionReversedCallback, (ushort)((value) & 0x01));
            this.BasicStatusReceiver(this.ModeCalibrationModeCallback, (ushort)((value >> 1) & 0x01));
            this.BasicStatusReceiver(this.ModeMaintenanceModeCallback, (ushort)((value >> 2) & 0x01));
            this.BasicStatusReceiver(this.ModeLedFeedbackCallback, (ushort)((value >> 3) & 0x01));

            return;
        }

        /// <summary>
        /// Open Command.
        /// </summary>
        public async void OpenCommandAsync()
        {
            // Send the Open command
            var resp = await this.SingleParameterCommandRequest((byte)WindowCoveringCommand.WindowCovering_Open, null, "OpenCommandAsync", false);
            // Open, Close and Stop send no payload (null). Their reply is only checked, and no
            // cached field or callback changes here; any position change arrives later through
            // ProcessData reports. Because the method is async void, the caller cannot await it,
            // and it returns before the reply arrives.
            this.CheckStatusResponse("OpenCommandAsync", resp);
        }

        /// <summary>
        /// Close Command.
        /// </summary>
        public async void CloseCommandAsync()
        {
            // Send the Close command
            var resp = await this.SingleParameterCommandRequest((byte)WindowCoveringCommand.WindowCovering_Close, null, "CloseCommandAsync", false);
            // As with Open, the StatusCode from CheckStatusResponse is discarded. Success and
            // failure leave local state exactly the same.
            this.CheckStatusResponse("CloseCommandAsync", resp);
        }

        /// <summary>
        /// Stop Command.
        /// </summary>
        public async void StopCommandAsync()
        {
            // Send the Stop command
            var resp = await this.SingleParameterCommandRequest((byte)WindowCoveringCommand.WindowCovering_Stop, null, "StopCommandAsync", false);
            // Stop also leaves local state alone, so the cached positions keep whatever the last
            // report or GoTo command set.
            this.CheckStatusResponse("StopCommandAsync", resp);
        }

        /// <summary>
        /// GoTo LIFT value command.
        /// </summary>
        /// <param name="liftValue">liftValue .</param>
        public async void GoToLiftCommandAsync(ushort liftValue)
        {
            // Build the structure
            var data = new TlvStructure(new TlvTag(TagControl.ContextSpecific,1))
            {
                Children = {
                    new TlvUnsignedInteger(liftValue, new TlvTag(TagControl.ContextSpecific, 0))
                }
            };

            // Send the GoToLiftValue command
            var resp = await this.SingleParameterCommandRequest((byte)WindowCoveringCommand.WindowCovering_GoToLiftValue, data, "GoToLiftValue", false);
            // The payload built above is a structure tagged context-specific 1, holding one
            // unsigned integer tagged context-specific 0. Local state is changed only when
            // CheckStatusResponse returns StatusCode.Success.
            if (this.CheckStatusResponse("GoToLiftValue", resp) == StatusCode.Success)
            {
                // On success, the requested value is written into the current lift position before
                // the device reports that it has moved. A later CurrentPositionLift report through
                // ProcessData will overwrite it with the device's value.
                this.currentPositionLiftFeature = liftValue;
                // Update the attribute value if we need to
                this.BasicStatusReceiver(this.CurrentPositionLiftCallback, this.currentPositionLiftFeature);
            }
        }

        /// <summary>
        /// GoTo LIFT percentage command.
        /// </summary>
        /// <param name="liftPercentValue">liftPercentValue .</param>
        public async void GoToLiftPercentageCommandAsync(ushort liftPercentValue)
        {
            // Build the structure
            var data = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
            {
                Children = {
                    new TlvUnsignedInteger(liftPercentValue, new TlvTag(TagControl.ContextSpecific, 0))
                }
            };

            // Send the GoToLiftPercentage command
            var resp = await this.SingleParameterCommandRequest((byte)WindowCoveringCommand.WindowCovering_GoToLiftPercentage, data, "GoToLiftPercentage", false);
            // The percentage commands use the same structure layout as the value commands; only
            // the command id and the name passed for checking differ.
            if (this.CheckStatusResponse("GoToLiftPercentage", resp) == StatusCode.Success)
            {
                // On success, the argument is stored unchanged in the target lift field and
                // reported to its callback. Current lift percent fields are left for incoming
                // reports to update.
                this.targetPositionLiftPercent100thsFeature = liftPercentValue;
                // Update the attribute value if we need to
                this.BasicStatusReceiver(this.TargetPositionLiftPercent100thsCallback, this.targetPositionLiftPercent100thsFeature);
            }
        }

        /// <summary>
        /// GoTo TILT value command.
        /// </summary>
        /// <param name="tiltValue">tiltValue .</param>
        public async void GoToTiltCommandAsync(ushort tiltValue)
        {
            // Build the structure
            var data = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
            {
                Children = {
                    new TlvUnsignedInteger(tiltValue, new TlvTag(TagControl.ContextSpecific, 0))
                }
            };

            // Send the GoToTiltValue command
            var resp = await this.SingleParameterCommandRequest((byte)WindowCoveringCommand.WindowCovering_GoToTiltValue, data, "GoToTiltValue", false);
            // Tilt mirrors lift: the same payload shape and the same success-only update, this
            // time for the current tilt position.
            if (this.CheckStatusResponse("GoToTiltValue", resp) == StatusCode.Success)
            {
                // As with lift, this is a local value set before any device report. The next
                // CurrentPositionTilt report replaces it.
                this.currentPositionTiltFeature = tiltValue;
                // Update the attribute value if we need to
                this.BasicStatusReceiver(this.CurrentPositionTiltCallback, this.currentPositionTiltFeature);
            }
        }

        /// <summary>
        /// GoTo TILT percentage command.
        /// </summary>
        /// <param name="tiltPercentValue">tiltPercentValue .</param>
        public async void GoToTiltPercentageCommandAsync(ushort tiltPercentValue)
        {
            // Build the structure
            var data = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
            {
                Children = {
                    new TlvUnsignedInteger(tiltPercentValue, new TlvTag(TagControl.ContextSpecific, 0))
                }
            };

            // Send the GoToTiltPercentage command
            var resp = await this.SingleParameterCommandRequest((byte)WindowCoveringCommand.WindowCovering_GoToTiltPercentage, data, "GoToTiltPercentage", false);
            // On a failed or non-success reply, nothing below runs, and the target tilt field
            // keeps its earlier value.
            if (this.CheckStatusResponse("GoToTiltPercentage", resp) == StatusCode.Success)
            {
                // The argument is cached as given in the target tilt field, and the target tilt
                // callback fires with that value. Current tilt percent fields change only through
                // ProcessData.
                this.targetPositionTiltPercent100thsFeature = tiltPercentValue;
                // Update the attribute value if we need to
                this.BasicStatusReceiver(this.TargetPositionTiltPercent100thsCallback, this.targetPositionTiltPercent100thsFeature);
            }
        }
    }

}
