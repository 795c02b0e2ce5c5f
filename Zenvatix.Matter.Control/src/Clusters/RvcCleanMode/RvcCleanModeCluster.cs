using Zenvatix.Matter.Control.Clusters.RvcRunMode;

namespace Zenvatix.Matter.Control.Clusters.RvcCleanMode
{
    /// <summary>
    /// RvcCleanMode cluster: its modes are read and changed as RvcRunModeCluster's are.
    /// </summary>
    public class RvcCleanModeCluster : RvcRunModeCluster
    {
        /// <summary>
        /// Creates a new instance of the RvcCleanMode cluster class.
        /// </summary>
        public RvcCleanModeCluster()
        {
            base.Cluster = Core.Utilities.Clusters.Cluster.RobotVacuumCleanMode;
        }
    }
}
