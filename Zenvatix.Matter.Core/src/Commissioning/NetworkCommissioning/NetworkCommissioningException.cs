/*
 * Thrown when a Network Commissioning command returns a non-zero NetworkingStatus. It keeps the
 * status and optional ErrorValue as properties and builds a message from the command label, the
 * status name and number, the error value and the debug text.
 */
using System;

using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  public class NetworkCommissioningException : CommissioningException
  {
    /// <summary>
    /// NetworkingStatus as reported by the device.
    /// </summary>
    public NetworkCommissioningStatus Status { get; }

    /// <summary>
    /// ErrorValue accompanying the status, or null where the response did not include one.
    /// </summary>
    public int? ErrorValue { get; }

    public NetworkCommissioningException( NetworkCommissioningStatus status, string command, string debugText, int? errorValue )
      : base(command, BuildMessage(status, command, debugText, errorValue))
    {
      Status = status;
      ErrorValue = errorValue;
    }

    private static string BuildMessage( NetworkCommissioningStatus status, string command, string debugText, int? errorValue )
    {
      // Example: "ConnectNetwork failed with <status name> (n), error value 5: <debug text>". The
      // error value part appears only when non-null, and the debug text only when non-empty.
      var message = $"{command} failed with {status} ({(byte)status})";
      if (errorValue != null)
      {
        message = $"{message}, error value {errorValue.Value}";
      }
      return String.IsNullOrEmpty(debugText) ? message : message + ": " + debugText;
    }
  }
}
