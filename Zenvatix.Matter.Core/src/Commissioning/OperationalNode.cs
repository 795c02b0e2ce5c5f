/*
 * Holds an advertised address, port and instance name; ToString renders them as "name at
 * address:port", using "(unnamed)" when the name is null.
 */
using System.Net;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// A device discovered on the network over mDNS, with the address and
    /// port it advertised.
    /// </summary>
    public class OperationalNode
    {
        public IPAddress IpAddress { get; set; }

        public ushort Port { get; set; }

        /// <summary>
        /// The raw mDNS instance name as advertised - kept only for display/logging.
        /// </summary>
        public string InstanceName { get; set; }

        public override string ToString() => $"{InstanceName ?? "(unnamed)"} at {IpAddress}:{Port}";
    }
}
