/*
 * Exception carrying, beside its message, a number of seconds after which the device reverts.
 */
using System;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// Carries the number of seconds after which the device reverts.
  /// </summary>
  public class NonConcurrentRevertException : Exception
  {
    public int RevertSeconds { get; }

    public NonConcurrentRevertException( int revertSeconds, string message )
      : base(message)
    {
      RevertSeconds = revertSeconds;
    }
  }
}
