/*
 * Maps Matter cluster identifiers to constructor delegates so callers can build a cluster object
 * from an identifier. The map is built once when the type is first used. TryCreate looks up the
 * delegate and calls it, and every lambda calls new, so each successful call returns a fresh
 * instance that is never shared between callers. Supported exposes the map's keys, which are
 * exactly the identifiers TryCreate accepts.
 */
using System;
using System.Collections.Generic;
using Zenvatix.Matter.Control.Clusters.BooleanState;
using Zenvatix.Matter.Control.Clusters.BooleanStateConfiguration;
using Zenvatix.Matter.Control.Clusters.ColourControl;
using Zenvatix.Matter.Control.Clusters.DoorLock;
using Zenvatix.Matter.Control.Clusters.FanControl;
using Zenvatix.Matter.Control.Clusters.Identify;
using Zenvatix.Matter.Control.Clusters.IlluminanceMeasurement;
using Zenvatix.Matter.Control.Clusters.LevelControl;
using Zenvatix.Matter.Control.Clusters.OccupancySensing;
using Zenvatix.Matter.Control.Clusters.OnOff;
using Zenvatix.Matter.Control.Clusters.PowerSource;
using Zenvatix.Matter.Control.Clusters.RelativeHumidityMeasurement;
using Zenvatix.Matter.Control.Clusters.RvcCleanMode;
using Zenvatix.Matter.Control.Clusters.RvcOperationalState;
using Zenvatix.Matter.Control.Clusters.RvcRunMode;
using Zenvatix.Matter.Control.Clusters.ServiceArea;
using Zenvatix.Matter.Control.Clusters.Switch;
using Zenvatix.Matter.Control.Clusters.TemperatureMeasurement;
using Zenvatix.Matter.Control.Clusters.Temperature;
using Zenvatix.Matter.Control.Clusters.WindowCovering;
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Control.Control
{
	public static class ClusterFactory
	{
		/// <summary>
		/// Some class names differ from their keys: RelativeHumidityMeasurement builds
		/// HumidityCluster, TemperatureMeasurement builds TemperatureCluster, and Thermostat builds
		/// ThermostatCluster. A duplicate key in this initializer would make Add throw while the
		/// type is being initialized, which leaves the whole class unusable.
		/// </summary>
		private static readonly Dictionary<Cluster, Func<AMatterCluster>> _factories = new Dictionary<Cluster, Func<AMatterCluster>>
		{
			{ Cluster.BooleanState, () => new BooleanStateCluster() },
			{ Cluster.BooleanStateConfiguration, () => new BooleanStateConfigurationCluster() },
			{ Cluster.ColourControl, () => new ColourControlCluster() },
			{ Cluster.DoorLock, () => new DoorLockCluster() },
			{ Cluster.FanControl, () => new FanControlCluster() },
			{ Cluster.Identify, () => new IdentifyCluster() },
			{ Cluster.IlluminanceMeasurement, () => new IlluminanceMeasurementCluster() },
			{ Cluster.LevelControl, () => new LevelControlCluster() },
			{ Cluster.OccupancySensing, () => new OccupancySensingCluster() },
			{ Cluster.OnOff, () => new OnOffCluster() },
			{ Cluster.PowerSource, () => new PowerSourceCluster() },
			{ Cluster.RelativeHumidityMeasurement, () => new HumidityCluster() },
			{ Cluster.RobotVacuumCleanMode, () => new RvcCleanModeCluster() },
			{ Cluster.RobotVacuumOperationalState, () => new RvcOperationalStateCluster() },
			{ Cluster.RobotVacuumRunMode, () => new RvcRunModeCluster() },
			{ Cluster.ServiceArea, () => new ServiceAreaCluster() },
			{ Cluster.Switch, () => new SwitchCluster() },
			{ Cluster.TemperatureMeasurement, () => new TemperatureCluster() },
			{ Cluster.Thermostat, () => new ThermostatCluster() },
			{ Cluster.WindowCovering, () => new WindowCoveringCluster() },
		};

		/// <summary>
		/// Returns the dictionary's live key collection rather than a copy, and Dictionary does not
		/// guarantee its enumeration order.
		/// </summary>
		public static IEnumerable<Cluster> Supported => _factories.Keys;

		public static bool TryCreate(Cluster cluster, out AMatterCluster instance)
		{
			// The out parameter must be assigned on every path, so an unsupported cluster yields
			// false with instance set to null.
			instance = null;
			if (!_factories.TryGetValue(cluster, out Func<AMatterCluster> factory))
			{
				return false;
			}

			// The delegate runs only after a successful lookup, so a miss constructs nothing.
			instance = factory();
			return true;
		}
	}
}
