/*
 * Wraps WindowCoveringCluster so each of its callbacks can be set through a display delegate
 * property. Every setter first stores the delegate in its own backing field. It then either
 * installs on the matching base callback a lambda that forwards the argument to that delegate, or,
 * when given null, sets the base callback to null. Getters return only the stored field, so field
 * and base callback agree only while changes go through these setters.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.WindowCovering;

namespace Zenvatix.SimplSharp.Matter
{
    public class SimplWindowCoveringCluster : WindowCoveringCluster
    {
        #region Public members

        #region Properties

        /// <summary>
        /// Backing field for CommandEnumDisplay; it stays null until the setter runs, and the
        /// getter reads it instead of CommandEnumCallback.
        /// </summary>
        private IntDisplayDelegate commandEnumDisplay;

        public IntDisplayDelegate CommandEnumDisplay
        {
            get => this.commandEnumDisplay;
            set
            {
                this.commandEnumDisplay = value;

                if (value != null)
                {
                    // The lambda captures the setter's value parameter rather than the field, so
                    // it keeps calling the delegate supplied in this assignment; a later
                    // assignment replaces the lambda itself.
                    base.CommandEnumCallback = (ushort f) => value(f);
                }
                else
                {
                    // Setting the base callback to null, rather than wrapping a null delegate,
                    // avoids a lambda whose call to value would throw NullReferenceException.
                    base.CommandEnumCallback = null;
                }
            }
        }

        private StringDisplayDelegate commandResultDisplay;

        /// <summary>
        /// The only string-valued property in the class: the string the base passes to
        /// CommandResultCallback goes to the StringDisplayDelegate unchanged.
        /// </summary>
        public StringDisplayDelegate CommandResultDisplay
        {
            get => this.commandResultDisplay;
            set
            {
                this.commandResultDisplay = value;

                if (value != null)
                {
                    // Same forwarding as the numeric properties, with a string parameter where
                    // they take ushort.
                    base.CommandResultCallback = (string f) => value(f);
                }
                else
                {
                    base.CommandResultCallback = null;
                }
            }
        }

        private IntDisplayDelegate currentPositionLiftDisplay;

        /// <summary>
        /// Example: assigning handler h makes CurrentPositionLiftCallback f =&gt; h(f); assigning
        /// null afterwards returns both the field and that callback to null.
        /// </summary>
        public IntDisplayDelegate CurrentPositionLiftDisplay
        {
            get => this.currentPositionLiftDisplay;
            set
            {
                this.currentPositionLiftDisplay = value;

                if (value != null)
                {
                    // The ushort from the base converts implicitly to whatever parameter
                    // IntDisplayDelegate declares; no scaling or range check happens in between.
                    base.CurrentPositionLiftCallback = (ushort f) => value(f);
                }
                else
                {
                    base.CurrentPositionLiftCallback = null;
                }
            }
        }

        private IntDisplayDelegate currentPositionLiftPercent100thsDisplay;

        /// <summary>
        /// Bound to CurrentPositionLiftPercent100thsCallback; the ushort reaches the delegate as
        /// is, so any conversion for display belongs in the assigned handler.
        /// </summary>
        public IntDisplayDelegate CurrentPositionLiftPercent100thsDisplay
        {
            get => this.currentPositionLiftPercent100thsDisplay;
            set
            {
                this.currentPositionLiftPercent100thsDisplay = value;

                if (value != null)
                {
                    base.CurrentPositionLiftPercent100thsCallback = (ushort f) => value(f);
                }
                else
                {
                    base.CurrentPositionLiftPercent100thsCallback = null;
                }
            }
        }
        /// <summary>
        /// Kept apart from the Percent100ths field, so the two lift-percentage callbacks can have
        /// different handlers or be left unset independently.
        /// </summary>
        private IntDisplayDelegate currentPositionLiftPercentageDisplay;

        public IntDisplayDelegate CurrentPositionLiftPercentageDisplay
        {
            get => this.currentPositionLiftPercentageDisplay;
            set
            {
                this.currentPositionLiftPercentageDisplay = value;

                if (value != null)
                {
                    base.CurrentPositionLiftPercentageCallback = (ushort f) => value(f);
                }
                else
                {
                    base.CurrentPositionLiftPercentageCallback = null;
                }
            }
        }

        private IntDisplayDelegate currentPositionTiltDisplay;

        /// <summary>
        /// Tilt counterpart of CurrentPositionLiftDisplay, bound to CurrentPositionTiltCallback
        /// with the same store-then-wrap setter.
        /// </summary>
        public IntDisplayDelegate CurrentPositionTiltDisplay
        {
            get => this.currentPositionTiltDisplay;
            set
            {
                // The field is written before the base callback, so the getter already returns the
                // new delegate while the base assignment runs.
                this.currentPositionTiltDisplay = value;

                if (value != null)
                {
                    base.CurrentPositionTiltCallback = (ushort f) => value(f);
                }
                else
                {
                    base.CurrentPositionTiltCallback = null;
                }
            }
        }
        private IntDisplayDelegate currentPositionTiltPercent100thsDisplay;

        /// <summary>
        /// Bound to CurrentPositionTiltPercent100thsCallback; assigning the same delegate twice
        /// installs a new wrapping lambda each time, not a second subscription.
        /// </summary>
        public IntDisplayDelegate CurrentPositionTiltPercent100thsDisplay
        {
            get => this.currentPositionTiltPercent100thsDisplay;
            set
            {
                this.currentPositionTiltPercent100thsDisplay = value;

                if (value != null)
                {
                    base.CurrentPositionTiltPercent100thsCallback = (ushort f) => value(f);
                }
                else
                {
                    base.CurrentPositionTiltPercent100thsCallback = null;
                }
            }
        }
        private IntDisplayDelegate currentPositionTiltPercentageDisplay;

        /// <summary>
        /// Assigning null here clears CurrentPositionTiltPercentageCallback only; the other tilt
        /// callbacks keep their handlers.
        /// </summary>
        public IntDisplayDelegate CurrentPositionTiltPercentageDisplay
        {
            get => this.currentPositionTiltPercentageDisplay;
            set
            {
                this.currentPositionTiltPercentageDisplay = value;

                if (value != null)
                {
                    base.CurrentPositionTiltPercentageCallback = (ushort f) => value(f);
                }
                else
                {
                    base.CurrentPositionTiltPercentageCallback = null;
                }
            }
        }
        private IntDisplayDelegate endProductTypeDisplay;

        /// <summary>
        /// Bound to EndProductTypeCallback; the delegate receives the raw ushort, with no mapping
        /// to named product types in this class.
        /// </summary>
        public IntDisplayDelegate EndProductTypeDisplay
        {
            get => this.endProductTypeDisplay;
            set
            {
                this.endProductTypeDisplay = value;

                if (value != null)
                {
                    base.EndProductTypeCallback = (ushort f) => value(f);
                }
                else
                {
                    base.EndProductTypeCallback = null;
                }
            }
        }
        private IntDisplayDelegate modeCalibrationModeDisplay;

        /// <summary>
        /// Bound to ModeCalibrationModeCallback, which is wired separately from ModeCallback, so
        /// handlers may be set on either property, on both, or on neither.
        /// </summary>
        public IntDisplayDelegate ModeCalibrationModeDisplay
        {
            get => this.modeCalibrationModeDisplay;
            set
            {
                this.modeCalibrationModeDisplay = value;

                if (value != null)
                {
                    base.ModeCalibrationModeCallback = (ushort f) => value(f);
                }
                else
                {
                    base.ModeCalibrationModeCallback = null;
                }
            }
        }

        /// <summary>
        /// Backing field for ModeDisplay; like every field here it is private and changed only by
        /// its own setter.
        /// </summary>
        private IntDisplayDelegate modeDisplay;

        public IntDisplayDelegate ModeDisplay
        {
            get => this.modeDisplay;
            set
            {
                this.modeDisplay = value;

                if (value != null)
                {
                    // If the assigned delegate combines several handlers, value(f) calls each of
                    // them in invocation-list order with the same ushort.
                    base.ModeCallback = (ushort f) => value(f);
                }
                else
                {
                    base.ModeCallback = null;
                }
            }
        }
        private IntDisplayDelegate modeLedFeedbackDisplay;

        /// <summary>
        /// Bound to ModeLedFeedbackCallback; the getter returns the delegate object assigned, so
        /// comparing it to the handler that was set succeeds.
        /// </summary>
        public IntDisplayDelegate ModeLedFeedbackDisplay
        {
            get => this.modeLedFeedbackDisplay;
            set
            {
                this.modeLedFeedbackDisplay = value;

                if (value != null)
                {
                    // The lambda is a new delegate instance, so base.ModeLedFeedbackCallback never
                    // equals the assigned handler itself.
                    base.ModeLedFeedbackCallback = (ushort f) => value(f);
                }
                else
                {
                    base.ModeLedFeedbackCallback = null;
                }
            }
        }
        private IntDisplayDelegate modeMaintenanceModeDisplay;

        /// <summary>
        /// Bound to ModeMaintenanceModeCallback; assigning null when already null still writes null
        /// to the base callback, which changes nothing.
        /// </summary>
        public IntDisplayDelegate ModeMaintenanceModeDisplay
        {
            get => this.modeMaintenanceModeDisplay;
            set
            {
                this.modeMaintenanceModeDisplay = value;

                if (value != null)
                {
                    base.ModeMaintenanceModeCallback = (ushort f) => value(f);
                }
                else
                {
                    base.ModeMaintenanceModeCallback = null;
                }
            }
        }

        private IntDisplayDelegate modeMotorDirectionReversedDisplay;

        /// <summary>
        /// Bound to ModeMotorDirectionReversedCallback; an exception thrown by the assigned
        /// delegate propagates out of the lambda to whatever invokes that callback.
        /// </summary>
        public IntDisplayDelegate ModeMotorDirectionReversedDisplay
        {
            get => this.modeMotorDirectionReversedDisplay;
            set
            {
                this.modeMotorDirectionReversedDisplay = value;

                if (value != null)
                {
                    base.ModeMotorDirectionReversedCallback = (ushort f) => value(f);
                }
                else
                {
                    base.ModeMotorDirectionReversedCallback = null;
                }
            }
        }
        private IntDisplayDelegate operationalStatusDisplay;

        /// <summary>
        /// Bound to OperationalStatusCallback; the value is forwarded as a single ushort, without
        /// interpretation in this class.
        /// </summary>
        public IntDisplayDelegate OperationalStatusDisplay
        {
            get => this.operationalStatusDisplay;
            set
            {
                this.operationalStatusDisplay = value;

                if (value != null)
                {
                    base.OperationalStatusCallback = (ushort f) => value(f);
                }
                else
                {
                    base.OperationalStatusCallback = null;
                }
            }
        }

        private IntDisplayDelegate safetyStatusDisplay;

        /// <summary>
        /// Bound to SafetyStatusCallback; the SafetyStatus* properties below each wire a separate
        /// base callback, so handlers set here and there do not replace one another.
        /// </summary>
        public IntDisplayDelegate SafetyStatusDisplay
        {
            get => this.safetyStatusDisplay;
            set
            {
                this.safetyStatusDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusCallback = null;
                }
            }
        }

        private IntDisplayDelegate safetyStatusFailedCommunicationDisplay;

        /// <summary>
        /// Bound to SafetyStatusFailedCommunicationCallback; the same handler may be assigned to
        /// several of these properties, and each base callback then calls it with its own value.
        /// </summary>
        public IntDisplayDelegate SafetyStatusFailedCommunicationDisplay
        {
            get => this.safetyStatusFailedCommunicationDisplay;
            set
            {
                this.safetyStatusFailedCommunicationDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusFailedCommunicationCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusFailedCommunicationCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusHardwareFailureDisplay;

        /// <summary>
        /// Example: if the base invokes SafetyStatusHardwareFailureCallback with 1, the lambda
        /// calls the assigned delegate with 1; after null is assigned, no lambda remains on that
        /// callback.
        /// </summary>
        public IntDisplayDelegate SafetyStatusHardwareFailureDisplay
        {
            get => this.safetyStatusHardwareFailureDisplay;
            set
            {
                this.safetyStatusHardwareFailureDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusHardwareFailureCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusHardwareFailureCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusManualOperationDisplay;

        /// <summary>
        /// Bound to SafetyStatusManualOperationCallback; setting the base callback directly,
        /// bypassing this setter, would leave the getter reporting the old delegate.
        /// </summary>
        public IntDisplayDelegate SafetyStatusManualOperationDisplay
        {
            get => this.safetyStatusManualOperationDisplay;
            set
            {
                this.safetyStatusManualOperationDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusManualOperationCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusManualOperationCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusMotorJammedDisplay;

        /// <summary>
        /// Bound to SafetyStatusMotorJammedCallback; the null branch matters because the lambda
        /// dereferences value on each call.
        /// </summary>
        public IntDisplayDelegate SafetyStatusMotorJammedDisplay
        {
            get => this.safetyStatusMotorJammedDisplay;
            set
            {
                this.safetyStatusMotorJammedDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusMotorJammedCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusMotorJammedCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusObstacleDetectedDisplay;

        /// <summary>
        /// Bound to SafetyStatusObstacleDetectedCallback; the delegate forwarded to is fixed when
        /// the setter runs, and changing which handler is called needs another assignment.
        /// </summary>
        public IntDisplayDelegate SafetyStatusObstacleDetectedDisplay
        {
            get => this.safetyStatusObstacleDetectedDisplay;
            set
            {
                this.safetyStatusObstacleDetectedDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusObstacleDetectedCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusObstacleDetectedCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusPositionFailureDisplay;

        /// <summary>
        /// Bound to SafetyStatusPositionFailureCallback; the ushort passes through unchanged.
        /// </summary>
        public IntDisplayDelegate SafetyStatusPositionFailureDisplay
        {
            get => this.safetyStatusPositionFailureDisplay;
            set
            {
                this.safetyStatusPositionFailureDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusPositionFailureCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusPositionFailureCallback = null;
                }
            }
        }

        private IntDisplayDelegate safetyStatusPowerDisplay;

        /// <summary>
        /// Bound to SafetyStatusPowerCallback; the field starts null, so this class installs no
        /// lambda on that callback until a handler is assigned.
        /// </summary>
        public IntDisplayDelegate SafetyStatusPowerDisplay
        {
            get => this.safetyStatusPowerDisplay;
            set
            {
                this.safetyStatusPowerDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusPowerCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusPowerCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusProtectionDisplay;

        /// <summary>
        /// Bound to SafetyStatusProtectionCallback; the backing field and base callback are both
        /// overwritten on every assignment, even with the same delegate.
        /// </summary>
        public IntDisplayDelegate SafetyStatusProtectionDisplay
        {
            get => this.safetyStatusProtectionDisplay;
            set
            {
                this.safetyStatusProtectionDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusProtectionCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusProtectionCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusRemoteLockoutDisplay;

        /// <summary>
        /// Bound to SafetyStatusRemoteLockoutCallback; the property replaces rather than combines
        /// handlers, so assigning a second one drops the first.
        /// </summary>
        public IntDisplayDelegate SafetyStatusRemoteLockoutDisplay
        {
            get => this.safetyStatusRemoteLockoutDisplay;
            set
            {
                this.safetyStatusRemoteLockoutDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusRemoteLockoutCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusRemoteLockoutCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusStopInputDisplay;

        /// <summary>
        /// Bound to SafetyStatusStopInputCallback; reading the property gives back exactly the
        /// delegate last assigned, or null.
        /// </summary>
        public IntDisplayDelegate SafetyStatusStopInputDisplay
        {
            get => this.safetyStatusStopInputDisplay;
            set
            {
                this.safetyStatusStopInputDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusStopInputCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusStopInputCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusTamperDetectionDisplay;

        /// <summary>
        /// Bound to SafetyStatusTamperDetectionCallback with the same null-or-wrap choice as every
        /// other setter here.
        /// </summary>
        public IntDisplayDelegate SafetyStatusTamperDetectionDisplay
        {
            get => this.safetyStatusTamperDetectionDisplay;
            set
            {
                this.safetyStatusTamperDetectionDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusTamperDetectionCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusTamperDetectionCallback = null;
                }
            }
        }
        private IntDisplayDelegate safetyStatusThermalProtectionDisplay;

        /// <summary>
        /// Bound to SafetyStatusThermalProtectionCallback, the last SafetyStatus* callback wired by
        /// this class.
        /// </summary>
        public IntDisplayDelegate SafetyStatusThermalProtectionDisplay
        {
            get => this.safetyStatusThermalProtectionDisplay;
            set
            {
                this.safetyStatusThermalProtectionDisplay = value;

                if (value != null)
                {
                    base.SafetyStatusThermalProtectionCallback = (ushort f) => value(f);
                }
                else
                {
                    base.SafetyStatusThermalProtectionCallback = null;
                }
            }
        }
        private IntDisplayDelegate targetPositionLiftPercent100thsDisplay;

        /// <summary>
        /// Bound to TargetPositionLiftPercent100thsCallback, separate from
        /// CurrentPositionLiftPercent100thsCallback, so target and current values reach different
        /// handlers unless the same one is assigned to both.
        /// </summary>
        public IntDisplayDelegate TargetPositionLiftPercent100thsDisplay
        {
            get => this.targetPositionLiftPercent100thsDisplay;
            set
            {
                this.targetPositionLiftPercent100thsDisplay = value;

                if (value != null)
                {
                    base.TargetPositionLiftPercent100thsCallback = (ushort f) => value(f);
                }
                else
                {
                    base.TargetPositionLiftPercent100thsCallback = null;
                }
            }
        }
        private IntDisplayDelegate targetPositionTiltPercent100thsDisplay;

        /// <summary>
        /// Tilt counterpart of TargetPositionLiftPercent100thsDisplay, bound to
        /// TargetPositionTiltPercent100thsCallback.
        /// </summary>
        public IntDisplayDelegate TargetPositionTiltPercent100thsDisplay
        {
            get => this.targetPositionTiltPercent100thsDisplay;
            set
            {
                this.targetPositionTiltPercent100thsDisplay = value;

                if (value != null)
                {
                    base.TargetPositionTiltPercent100thsCallback = (ushort f) => value(f);
                }
                else
                {
                    base.TargetPositionTiltPercent100thsCallback = null;
                }
            }
        }
        private IntDisplayDelegate typeDisplay;

        /// <summary>
        /// Bound to TypeCallback; the last property in the class, following the same
        /// store-then-wrap pattern.
        /// </summary>
        public IntDisplayDelegate TypeDisplay
        {
            get => this.typeDisplay;
            set
            {
                this.typeDisplay = value;

                if (value != null)
                {
                    // As with every numeric property, f reaches the delegate without offset or
                    // scaling.
                    base.TypeCallback = (ushort f) => value(f);
                }
                else
                {
                    base.TypeCallback = null;
                }
            }
        }
        #endregion

        #endregion
    }
}
