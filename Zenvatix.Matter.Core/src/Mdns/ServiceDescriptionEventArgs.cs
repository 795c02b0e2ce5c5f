/*
 * One DNS-SD service instance as MdnsManager has put it together from its PTR, SRV, TXT, A and AAAA
 * records.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zenvatix.Protocol.Mdns
{
    public class ServiceDescriptionEventArgs : EventArgs
    {
        /// <summary>The browsed service type, e.g. "_matterc._udp.local".</summary>
        public string Type { get; internal set; }
        /// <summary>The instance name, e.g. "0123456789ABCDEF._matterc._udp.local".</summary>
        public string FullName { get; internal set; }
        /// <summary>The SRV target host.</summary>
        public string HostName { get; internal set; }
        public IPAddress Address { get; internal set; }
        public IPAddress AddressV6 { get; internal set; }
        public int Port { get; internal set; }
        /// <summary>The TXT entries; an entry with no '=' has an empty value.</summary>
        public Dictionary<string, string> Text { get; internal set; }
    }
}
