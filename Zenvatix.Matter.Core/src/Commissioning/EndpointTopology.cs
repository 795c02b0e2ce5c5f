/*
 * Turns per-endpoint attribute reports into EndpointInfo records and reconciles a new endpoint
 * list with the last one. Build joins the cluster map with the latest device-type list and label
 * reported for each endpoint. Merge then compares that result with the previous list and holds
 * back endpoints that vanished until they have been missing for a grace period. The caller owns
 * the missingSince dictionary, which Merge both reads and updates, so the same dictionary must be
 * passed on every call for one device or a missing endpoint restarts its timer.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvatix.Matter.Core.Commissioning
{
    public static class EndpointTopology
    {
        private const ulong DEVICE_TYPE_STRUCT_TYPE = 0x0;

        /// <summary>
        /// Only endpoints in endpointClusters appear, sorted by ID. Example: clusters for endpoints
        /// 2 and 0 plus a label "Lamp" for 2 give endpoint 0 named "Endpoint 0", then endpoint 2
        /// named "Lamp".
        /// </summary>
        public static List<EndpointInfo> Build(IReadOnlyDictionary<ushort, Cluster[]> endpointClusters,
            IEnumerable<AttributeReport> deviceTypeLists, IEnumerable<AttributeReport> nodeLabels)
        {
            // Status reports and non-container values are skipped; with several reports for one
            // endpoint, the last wins.
            var deviceTypes = deviceTypeLists
                .Where(report => !report.IsStatus && report.Value is ATlvContainer)
                .GroupBy(report => report.EndpointId)
                .ToDictionary(group => group.Key,
                    group => ReadDeviceTypes((ATlvContainer)group.Last().Value));

            // Blank labels are dropped here, so that endpoint falls back to the generated
            // "Endpoint N" name.
            var labels = nodeLabels
                .Where(report => !report.IsStatus
                                 && report.Value is TlvUtf8String text
                                 && !string.IsNullOrWhiteSpace(text.Value))
                .GroupBy(report => report.EndpointId)
                .ToDictionary(group => group.Key,
                    group => ((TlvUtf8String)group.Last().Value).Value);

            return endpointClusters
                .OrderBy(endpoint => endpoint.Key)
                .Select(endpoint => new EndpointInfo
                {
                    EndpointId = endpoint.Key,
                    EndpointName = labels.TryGetValue(endpoint.Key, out var label)
                        ? label
                        : $"Endpoint {endpoint.Key}",
                    DeviceType = deviceTypes.TryGetValue(endpoint.Key, out var types)
                        ? types
                        : new List<ushort>(),
                    Clusters = endpoint.Value.ToList()
                })
                .ToList();
        }

        /// <summary>
        /// Example with a 30-second grace: endpoint 3 vanishes and is stamped at t=0; a call at
        /// t=20 keeps its old record with PendingRemoval set; a call at t=30 lists it in Removed
        /// and forgets the stamp. A zero grace removes it on the first call that misses it.
        /// </summary>
        public static TopologyChange Merge(IReadOnlyList<EndpointInfo> previous,
            IReadOnlyList<EndpointInfo> current, IDictionary<ushort, DateTime> missingSince,
            DateTime now, TimeSpan grace)
        {
            var result = new TopologyChange();
            var currentIds = new HashSet<int>(current.Select(endpoint => endpoint.EndpointId));

            foreach (var endpoint in current)
            {
                // A reappearing endpoint clears its stamp, so a later disappearance starts a fresh
                // grace period.
                missingSince.Remove((ushort)endpoint.EndpointId);
                result.Endpoints.Add(endpoint);
            }

            // A null previous list counts as empty, and Changed then comes out true.
            foreach (var endpoint in previous ?? new List<EndpointInfo>())
            {
                if (currentIds.Contains(endpoint.EndpointId))
                {
                    continue;
                }

                var id = (ushort)endpoint.EndpointId;
                if (!missingSince.TryGetValue(id, out var firstMissing))
                {
                    firstMissing = now;
                    missingSince[id] = firstMissing;
                }

                if (now - firstMissing >= grace)
                {
                    missingSince.Remove(id);
                    result.Removed.Add(id);
                }
                else
                {
                    result.Endpoints.Add(endpoint);
                    result.PendingRemoval = true;
                }
            }

            result.Endpoints = result.Endpoints.OrderBy(endpoint => endpoint.EndpointId).ToList();
            // Compared against the full result, so an endpoint still within its grace period is
            // not by itself a change; a removal or an edited field is.
            result.Changed = !SameEndpoints(previous, result.Endpoints);
            return result;
        }

        /// <summary>
        /// Entries that are not containers or lack an unsigned integer at that tag are skipped,
        /// shortening the list rather than failing.
        /// </summary>
        private static List<ushort> ReadDeviceTypes(ATlvContainer deviceTypeList)
        {
            return deviceTypeList.Children
                .OfType<ATlvContainer>()
                .Select(entry => entry.GetTlvElement(DEVICE_TYPE_STRUCT_TYPE) as TlvUnsignedInteger)
                .Where(type => type != null)
                .Select(type => (ushort)type.Value)
                .ToList();
        }

        /// <summary>
        /// Equal means same count and, per ID, the same name, device types in the same order, and
        /// clusters in any order. Duplicate IDs in previous make ToDictionary throw.
        /// </summary>
        private static bool SameEndpoints(IReadOnlyList<EndpointInfo> previous, IReadOnlyList<EndpointInfo> next)
        {
            if (previous == null || previous.Count != next.Count)
            {
                return false;
            }

            var byId = previous.ToDictionary(endpoint => endpoint.EndpointId);
            return next.All(endpoint =>
                byId.TryGetValue(endpoint.EndpointId, out var other) &&
                other.EndpointName == endpoint.EndpointName &&
                (other.DeviceType ?? new List<ushort>()).SequenceEqual(
                    endpoint.DeviceType ?? new List<ushort>()) &&
                (other.Clusters ?? new List<Cluster>()).OrderBy(c => c)
                    .SequenceEqual((endpoint.Clusters ?? new List<Cluster>()).OrderBy(c => c)));
        }
    }
}
