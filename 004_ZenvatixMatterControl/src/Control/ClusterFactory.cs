using System;
using System.Collections.Generic;
using Zenvatix.Matter.Control.Clusters.BooleanState;
using Zenvatix.Matter.Control.Clusters.BooleanStateConfiguration;
#if CLUSTERS_OF_ISSUES_8_9 // cluster classes that issues 8 and 9 bring into the build
using Zenvatix.Matter.Control.Clusters.ColourControl;
using Zenvatix.Matter.Control.Clusters.DoorLock;
#endif
using Zenvatix.Matter.Control.Clusters.FanControl;
using Zenvatix.Matter.Control.Clusters.Identify;
using Zenvatix.Matter.Control.Clusters.IlluminanceMeasurement;
using Zenvatix.Matter.Control.Clusters.LevelControl;
using Zenvatix.Matter.Control.Clusters.OccupancySensing;
using Zenvatix.Matter.Control.Clusters.OnOff;
using Zenvatix.Matter.Control.Clusters.PowerSource;
using Zenvatix.Matter.Control.Clusters.RelativeHumidityMeasurement;
using Zenvatix.Matter.Control.Clusters.RvcCleanMode;
#if CLUSTERS_OF_ISSUES_8_9
using Zenvatix.Matter.Control.Clusters.RvcOperationalState;
using Zenvatix.Matter.Control.Clusters.RvcRunMode;
using Zenvatix.Matter.Control.Clusters.ServiceArea;
#endif
using Zenvatix.Matter.Control.Clusters.Switch;
using Zenvatix.Matter.Control.Clusters.TemperatureMeasurement;
using Zenvatix.Matter.Control.Clusters.Temperature;
using Zenvatix.Matter.Control.Clusters.WindowCovering;
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Control.Control
{
	public static class ClusterFactory
	{
		private static readonly Dictionary<Cluster, Func<AMatterCluster>> _factories = new Dictionary<Cluster, Func<AMatterCluster>>
		{
			{ Cluster.BooleanState, () => new BooleanStateCluster() },
			{ Cluster.BooleanStateConfiguration, () => new BooleanStateConfigurationCluster() },
#if CLUSTERS_OF_ISSUES_8_9
			{ Cluster.ColourControl, () => new ColourControlCluster() },
			{ Cluster.DoorLock, () => new DoorLockCluster() },
#endif
			{ Cluster.FanControl, () => new FanControlCluster() },
			{ Cluster.Identify, () => new IdentifyCluster() },
			{ Cluster.IlluminanceMeasurement, () => new IlluminanceMeasurementCluster() },
			{ Cluster.LevelControl, () => new LevelControlCluster() },
			{ Cluster.OccupancySensing, () => new OccupancySensingCluster() },
			{ Cluster.OnOff, () => new OnOffCluster() },
			{ Cluster.PowerSource, () => new PowerSourceCluster() },
			{ Cluster.RelativeHumidityMeasurement, () => new HumidityCluster() },
			{ Cluster.RobotVacuumCleanMode, () => new RvcCleanModeCluster() },
#if CLUSTERS_OF_ISSUES_8_9
			{ Cluster.RvcOperationalState, () => new RvcOperationalStateCluster() },
			{ Cluster.RvcRunMode, () => new RvcRunModeCluster() },
			{ Cluster.ServiceArea, () => new ServiceAreaCluster() },
#endif
			{ Cluster.Switch, () => new SwitchCluster() },
			{ Cluster.TemperatureMeasurement, () => new TemperatureCluster() },
			{ Cluster.Thermostat, () => new ThermostatCluster() },
			{ Cluster.WindowCovering, () => new WindowCoveringCluster() },
		};

		public static IEnumerable<Cluster> Supported => _factories.Keys;

		public static bool TryCreate(Cluster cluster, out AMatterCluster instance)
		{
			instance = null;
			if (!_factories.TryGetValue(cluster, out Func<AMatterCluster> factory))
			{
				return false;
			}

			instance = factory();
			return true;
		}
	}
}
