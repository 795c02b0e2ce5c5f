/*
 * Exception that carries an attestation verdict and builds its message from the verdict's Result
 * and Message.
 */
using System;

namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation
{
    /// <summary>
    /// Raised when attestation produced a declining verdict, carrying the
    /// verdict so the caller can refuse to commission.
    /// </summary>
    public sealed class AttestationDeclinedException : Exception
    {
        /// <summary>The verdict that caused the refusal.</summary>
        public AttestationVerdict Verdict { get; }

        /// <summary>
        /// The message reads "Device attestation failed (Result): Message". A null verdict fails
        /// while the message is being built, before Verdict is set.
        /// </summary>
        public AttestationDeclinedException(AttestationVerdict verdict)
            : base($"Device attestation failed ({verdict.Result}): {verdict.Message}")
        {
            Verdict = verdict;
        }
    }
}
