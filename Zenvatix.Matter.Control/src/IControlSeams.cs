/*
 * Interfaces through which the control layer reaches outside code: a read-only view of a connected
 * device, address refresh, licensing, observers of attribute and event reports, and Thread route
 * setup.
 */
using System.Collections.Generic;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Control
{
    public interface IConnectedDevice
    {
        ulong NodeId { get; }
        ushort DeviceId { get; }
        string FriendlyName { get; }

        bool IsLicenced { get; }

        bool IsConnected { get; }

        bool IsSubscribed { get; }

        /// <summary>
        /// Maps a ushort key to the clusters found under it; both levels are read-only views.
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<ushort, System.Collections.Generic.IReadOnlyList<Zenvatix.Matter.Core.Utilities.Clusters.Cluster>> DiscoveredClusters { get; }
    }

    public interface IDeviceAddressResolver
    {
        void Refresh(CommissionedDevice device);
    }

    public interface IDeviceLicence : System.IDisposable
    {
        bool IsLicenced { get; }
    }

    public interface ILicenceProvider
    {
        IDeviceLicence CreateDeviceLicence();
    }

    /// <summary>
    /// ClusterSubscription calls this for every attribute and event report before the cluster
    /// object sees the report, and it logs any exception the observer throws.
    /// </summary>
    public interface IMatterAttributeObserver
    {
        void OnAttribute(ulong nodeId, ushort endpointId, ushort clusterId, ushort attributeId, Core.Utilities.Serialisation.Tlv.ATlvElement value);
        void OnEvent(ulong nodeId, ushort endpointId, ushort clusterId, uint eventId, Core.Utilities.Serialisation.Tlv.ATlvContainer data);
    }

    public interface IThreadRouteConfigurator
    {
        void AddIpv6Route(string prefix, string nextHop, string username, string password);
    }
}
