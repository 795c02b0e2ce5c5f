/*
 * Pairs an error message with a Command string fixed at construction; abstract, so only subclasses
 * can be thrown.
 */
using System;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// Base class for any problem commissioning a single device.
    /// </summary>
    public abstract class CommissioningException : Exception
    {
        public string Command { get; }

        protected CommissioningException(string command, string message) : base(message)
        {
            Command = command;
        }
    }
}
