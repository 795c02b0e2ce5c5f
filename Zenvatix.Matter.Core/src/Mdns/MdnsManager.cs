/*
 * The process-wide mDNS querier. Makaretu's MulticastService owns the sockets and the DNS wire
 * format; this class asks for the service types every query interval, puts each instance together
 * from the records of the answers and raises MdnsUpdate every time an instance with a port and an
 * address is answered. An instance leaves Services on a goodbye (PTR with TTL 0) or when its PTR
 * TTL runs out; MdnsUpdate is never raised for that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Makaretu.Dns;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Protocol.Mdns
{
    public static class MdnsManager
    {
        private const string MOD = "Protocol/MdnsManager";
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, ServiceDescriptionEventArgs> _services = new Dictionary<string, ServiceDescriptionEventArgs>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, DateTime> _expires = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private static MulticastService _mdns;
        private static Timer _queryTimer;
        private static string[] _serviceTypes = new string[0];

        /// <summary>
        /// Raised for each answered instance that has a port and an address, on a receive thread.
        /// </summary>
        public static event EventHandler<ServiceDescriptionEventArgs> MdnsUpdate;

        /// <summary>
        /// The instances currently known: answered, neither said goodbye nor expired.
        /// </summary>
        public static IEnumerable<ServiceDescriptionEventArgs> Services
        {
            get
            {
                lock (_lock)
                {
                    foreach (var name in _expires.Where(e => e.Value <= DateTime.UtcNow).Select(e => e.Key).ToList())
                    {
                        _services.Remove(name);
                        _expires.Remove(name);
                    }
                    return _services.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Starts the servers if they are not running and queries the given service types now and
        /// then every queryIntervalMs milliseconds.
        /// </summary>
        public static void Initialise(string[] serviceTypes, int queryIntervalMs)
        {
            lock (_lock)
            {
                _serviceTypes = serviceTypes;
                if (_mdns == null)
                {
                    _mdns = new MulticastService();
                    _mdns.AnswerReceived += OnAnswer;
                    _mdns.Start();
                }
                _queryTimer?.Dispose();
                _queryTimer = new Timer(_ => Query(), null, 0, queryIntervalMs);
            }
        }

        /// <summary>
        /// Stops querying, closes the sockets and forgets every instance.
        /// </summary>
        public static void CloseServers()
        {
            lock (_lock)
            {
                _queryTimer?.Dispose();
                _queryTimer = null;
                _mdns?.Dispose();
                _mdns = null;
                _services.Clear();
                _expires.Clear();
            }
        }

        private static void Query()
        {
            try
            {
                lock (_lock)
                {
                    foreach (var type in _serviceTypes)
                    {
                        _mdns?.SendQuery(type, DnsClass.IN, DnsType.PTR);
                    }
                    // Instances whose answer left out their SRV or address records are asked for them.
                    foreach (var s in _services.Values.Where(s => s.Port == 0 || (s.Address == null && s.AddressV6 == null)))
                    {
                        _mdns?.SendQuery(s.HostName ?? s.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, nameof(Query), $"mDNS query failed: {ex.Message}");
            }
        }

        private static void OnAnswer(object sender, MessageEventArgs e)
        {
            var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
            var answered = new List<ServiceDescriptionEventArgs>();
            lock (_lock)
            {
                foreach (var ptr in records.OfType<PTRRecord>())
                {
                    var type = _serviceTypes.FirstOrDefault(t => ptr.Name == new DomainName(t));
                    if (type == null)
                        continue;
                    var name = ptr.DomainName.ToString();
                    if (!_services.ContainsKey(name))
                        _services[name] = new ServiceDescriptionEventArgs { Type = type, FullName = name };
                    // A goodbye (TTL 0) expires the instance at once.
                    _expires[name] = DateTime.UtcNow + ptr.TTL;
                }

                var now = DateTime.UtcNow;
                foreach (var s in _services.Values.Where(s => _expires[s.FullName] > now))
                {
                    bool touched = false;
                    foreach (var r in records)
                    {
                        if (r is SRVRecord srv && srv.Name == new DomainName(s.FullName))
                        {
                            s.HostName = srv.Target.ToString();
                            s.Port = srv.Port;
                        }
                        else if (r is TXTRecord txt && txt.Name == new DomainName(s.FullName))
                        {
                            var text = new Dictionary<string, string>();
                            foreach (var kv in txt.Strings.Select(t => t.Split(new[] { '=' }, 2)))
                            {
                                text[kv[0]] = kv.Length > 1 ? kv[1] : "";
                            }
                            s.Text = text;
                        }
                        else if (r is ARecord a && s.HostName != null && a.Name == new DomainName(s.HostName))
                        {
                            s.Address = a.Address;
                        }
                        else if (r is AAAARecord aaaa && s.HostName != null && aaaa.Name == new DomainName(s.HostName))
                        {
                            s.AddressV6 = aaaa.Address;
                        }
                        else
                        {
                            continue;
                        }
                        touched = true;
                    }
                    if (touched && s.Port != 0 && (s.Address != null || s.AddressV6 != null))
                        answered.Add(s);
                }
            }

            foreach (var s in answered)
            {
                MdnsUpdate?.Invoke(null, s);
            }
        }
    }
}
