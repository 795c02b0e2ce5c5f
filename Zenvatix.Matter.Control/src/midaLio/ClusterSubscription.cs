/*
 * Keeps the cluster objects registered for one endpoint of a connected device and routes that
 * endpoint's attribute and event reports. Each report is first published to the platform-wide
 * observer, if one is set. It is then passed to the cluster object registered for that cluster id,
 * when that object implements the matching report interface. Observer exceptions are logged and
 * swallowed, so a failing observer does not stop the cluster object from receiving the report.
 * AddCluster binds each new cluster object to this subscription's session.
 */
using System;
using System.Collections.Generic;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace midaLio
{
    internal sealed class ClusterSubscription
    {
        private ConnectedDevice session;
        private ushort endpointId;
        /// <summary>
        /// Keyed by cluster id, with one cluster object per id. The getter hands out the live
        /// dictionary, so outside changes bypass AddCluster.
        /// </summary>
        private Dictionary<Cluster, Zenvatix.Matter.Control.AMatterCluster> clusters;
        public ClusterSubscription(ushort endpointId, ConnectedDevice session)
        {
            this.SetSession(session);
            this.SetEndpointId(endpointId);
            this.SetClusters(new Dictionary<Cluster, Zenvatix.Matter.Control.AMatterCluster>());
        }

        internal ConnectedDevice Session()
        {
            return session;
        }

        internal void SetSession(ConnectedDevice value)
        {
            session = value;
        }

        internal ushort EndpointId()
        {
            return endpointId;
        }

        internal void SetEndpointId(ushort value)
        {
            endpointId = value;
        }

        public Dictionary<Cluster, Zenvatix.Matter.Control.AMatterCluster> Clusters()
        {
            return this.clusters;
        }

        public void SetClusters(Dictionary<Cluster, Zenvatix.Matter.Control.AMatterCluster> value)
        {
            this.clusters = value;
        }

        internal void AddCluster(Zenvatix.Matter.Control.AMatterCluster matterCluster)
        {
            // The first object registered for a cluster id wins; a later duplicate is neither
            // stored nor bound to the session.
            if (!Clusters().ContainsKey(matterCluster.Cluster))
            {
                // The session is bound before the object becomes reachable through the dictionary.
                matterCluster.SetMatterDevice(this.Session());
                Clusters().Add(matterCluster.Cluster, matterCluster);
            }
        }

        internal void ProcessData(Cluster cluster, ushort attributeId, ATlvElement value)
        {
            // The report is published even when no cluster object is registered for the id.
            this.ForwardAttribute(cluster, attributeId, value);
            if (Clusters().TryGetValue(cluster, out Zenvatix.Matter.Control.AMatterCluster matterCluster) && matterCluster is IAttributeReportProcessor)
            {
                (matterCluster as IAttributeReportProcessor).ProcessData(attributeId, value);
            }
        }

        internal void ProcessEvent(Cluster cluster, uint eventId, ATlvContainer data)
        {
            this.ForwardEvent(cluster, eventId, data);
            if (Clusters().TryGetValue(cluster, out Zenvatix.Matter.Control.AMatterCluster matterCluster) && matterCluster is IEventReportProcessor)
            {
                (matterCluster as IEventReportProcessor).ProcessEvent(eventId, data);
            }
        }

        private void ForwardAttribute(Cluster cluster, ushort attributeId, ATlvElement value)
        {
            PublishAttribute(this.Session().GetDevice().NodeId, EndpointId(), cluster, attributeId, value);
        }

        /// <summary>
        /// Static and given the node id explicitly, so it needs no subscription instance; with no
        /// observer set it returns at once.
        /// </summary>
        internal static void PublishAttribute(ulong nodeId, ushort endpointId, Cluster cluster, ushort attributeId, ATlvElement value)
        {
            var observer = Zenvatix.Matter.Control.MatterPlatform.AttributeObserver;
            if (observer == null) return;
            try
            {
                observer.OnAttribute(nodeId, endpointId, (ushort)cluster, attributeId, value);
            }
            catch (Exception ex)
            {
                Logger.Error(StringCipher.Decode("\u00ade´ó\u009aº\u009fÕ\u0096ÏÏ\u00ad\u001f¬åÓÈ\u0092ùy\u0019ª\u009d0"), StringCipher.Decode("xkanlaVI3xX8W7qetkX7"), string.Format(StringCipher.Decode("Ôó22ÌÏPºa½Ýê±æ\u000e\nÑ\u0081ÜØðwæ<d³¶ã¦d¿^óI\u0019\nëÓèÈ¦s2u\u0016½£K\u001b·¼\u000fZÎ÷\u009cØÏ=dÉËÜæº²dOV\fÍ¼¼³9¯\n\u0006\u00adË±¤("), cluster, attributeId, ex.Message));
            }
        }

        private void ForwardEvent(Cluster cluster, uint eventId, ATlvContainer data)
        {
            var observer = Zenvatix.Matter.Control.MatterPlatform.AttributeObserver;
            if (observer == null) return;
            try
            {
                // The node id is read from the session's device, so the session must be set before
                // events arrive.
                observer.OnEvent(this.Session().GetDevice().NodeId, EndpointId(), (ushort)cluster, eventId, data);
            }
            catch (Exception ex)
            {
                Logger.Error(StringCipher.Decode("\u00ade´ó\u009aº\u009fÕ\u0096ÏÏ\u00ad\u001f¬åÓÈ\u0092ùy\u0019ª\u009d0"), StringCipher.Decode("\u00ade´ó\u009aº\u009fÕ\u0096ÏÏ\u00ad\u001f¬åÓÈ\u0092ùy\u0019ª\u009d0"), string.Format(StringCipher.Decode("zV+2krcR8QP7TKGKpkO+FeBbtovjV/ETqEq/ibBF+xOoUuOB41ToBOZd84fyTKRB8xuu"), cluster, eventId, ex.Message));
            }
        }
    }
}
