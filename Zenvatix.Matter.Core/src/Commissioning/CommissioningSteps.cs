/*
 * Gives the fixed display order of the commissioning phases and turns a phase into a 1-based "step
 * N of Count" position. AttestationWarning is not in the list and counts as the Attestation step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// Canonical commissioning phase ordering. Hosts deriving "step N of M"
    /// UIs read from here rather than maintaining a parallel enum + count.
    ///
    /// AttestationWarning is treated as the same beat as Attestation, user-facing
    /// "step K of M" maps Attestation pause to the same step number.
    /// </summary>
    public static class CommissioningSteps
    {
        /// <summary>
        /// The order of this read-only list sets both the step numbers and Count, which is 8.
        /// </summary>
        private static readonly ReadOnlyCollection<CommissioningStep> _ordered =
            new ReadOnlyCollection<CommissioningStep>(new List<CommissioningStep>
            {
                CommissioningStep.Connecting,
                CommissioningStep.SecureSession,
                CommissioningStep.DeviceInformation,
                CommissioningStep.Attestation,
                CommissioningStep.Credentials,
                CommissioningStep.OperationalSession,
                CommissioningStep.Finalising,
                CommissioningStep.ReadingEndpoints
            });

        public static ReadOnlyCollection<CommissioningStep> Ordered => _ordered;
        public static int Count => _ordered.Count;

        /// <summary>
        /// 1-based position of the step for display. AttestationWarning shares
        /// the Attestation beat. Unknown steps return 0.
        /// </summary>
        public static int IndexOf(CommissioningStep step)
        {
            // The warning pause shares the Attestation step number.
            if (step == CommissioningStep.AttestationWarning)
            {
                step = CommissioningStep.Attestation;
            }

            // Attestation sits at index 3 and so shows as step 4 of 8; a step not in the list gets
            // -1 from IndexOf, which becomes 0.
            return _ordered.IndexOf(step) + 1;
        }
    }
}
