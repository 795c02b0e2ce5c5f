/*
 * Exception raised by GeneralCommissioningManager when a command's status response is nonzero; it
 * keeps the decoded status and builds its message from the status, the command label and any debug
 * text.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Commissioning.GeneralCommissioning
{
    /// <summary>
    /// Raised when a General Commissioning command is refused: the device returned a non-OK
    /// <see cref="GeneralCommissioningError"/> in its status response (Matter spec 11.10.7).
    /// </summary>
    public class GeneralCommissioningException : CommissioningException
    {
        /// <summary>The status the device returned.</summary>
        public GeneralCommissioningError Error { get; }

        /// <summary>
        /// The command label is passed to the base CommissioningException and is also written into
        /// the message.
        /// </summary>
        public GeneralCommissioningException(GeneralCommissioningError error, string command, string debugText)
            : base(command, BuildMessage(error, command, debugText))
        {
            Error = error;
        }

        private static string BuildMessage(GeneralCommissioningError error, string command, string debugText)
        {
            string message = $"{command} failed with {error} ({(byte)error})";
            // Worked example: command ArmFailSafe, status E whose byte is 2, and debug text "busy"
            // give "ArmFailSafe failed with E (2): busy". With null or empty debug text, the colon
            // and text are omitted.
            return string.IsNullOrEmpty(debugText) ? message : $"{message}: {debugText}";
        }
    }
}
