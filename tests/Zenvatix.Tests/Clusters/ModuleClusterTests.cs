/*
 * Builds one cluster object for each device kind served through a SIMPL+ module and hands each to
 * Init with an endpoint number. Colour control sits on endpoint 3 and the door lock on 4.
 * Operational state, run mode and service areas all share endpoint 5, the endpoint the
 * service-area test in OtherClusterTests writes to.
 */
using Zenvatix.Matter.Control.Clusters.ColourControl;
using Zenvatix.Matter.Control.Clusters.DoorLock;
using Zenvatix.Matter.Control.Clusters.RvcOperationalState;
using Zenvatix.Matter.Control.Clusters.RvcRunMode;
using Zenvatix.Matter.Control.Clusters.ServiceArea;
using static Zenvatix.Tests.Control.ControlFixture;

namespace Zenvatix.Tests.Clusters
{
    /// <summary>
    /// The cluster objects behind the SIMPL+ modules on the stand-in's endpoints, registered by ControlFixture before Init.
    /// </summary>
    public sealed class ModuleClusters
    {
        public readonly ColourControlCluster Colour = Init(new ColourControlCluster(), 3);
        public readonly DoorLockCluster Lock = Init(new DoorLockCluster(), 4);
        public readonly RvcOperationalStateCluster State = Init(new RvcOperationalStateCluster(), 5);
        public readonly RvcRunModeCluster RunMode = Init(new RvcRunModeCluster(), 5);
        public readonly ServiceAreaCluster Areas = Init(new ServiceAreaCluster(), 5);
    }
}
