using System.Collections.Concurrent;
using System.Threading.Tasks;
using Xunit;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters;
using Zenvatix.Matter.Control.Clusters.BooleanState;
using Zenvatix.Matter.Control.Clusters.BooleanStateConfiguration;
using Zenvatix.Matter.Control.Clusters.FanControl;
using Zenvatix.Matter.Control.Clusters.Identify;
using Zenvatix.Matter.Control.Clusters.IlluminanceMeasurement;
using Zenvatix.Matter.Control.Clusters.LevelControl;
using Zenvatix.Matter.Control.Clusters.OccupancySensing;
using Zenvatix.Matter.Control.Clusters.PowerSource;
using Zenvatix.Matter.Control.Clusters.RelativeHumidityMeasurement;
using Zenvatix.Matter.Control.Clusters.Switch;
using Zenvatix.Matter.Control.Clusters.Temperature;
using Zenvatix.Matter.Control.Clusters.TemperatureMeasurement;
using Zenvatix.Matter.Control.Clusters.WindowCovering;
using Zenvatix.Tests.Control;
using static Zenvatix.Tests.Control.ControlFixture;

namespace Zenvatix.Tests.Clusters
{
    /// <summary>
    /// The cluster objects of the other device kinds (light level, sensors, fan, thermostat, covering, switch, battery) on the stand-in's endpoints, registered by ControlFixture before Init.
    /// </summary>
    public sealed class OtherClusters
    {
        /// <summary>
        /// Level and Identify share endpoint 2, which the level and identify test addresses; Groups
        /// sits alone on endpoint 1.
        /// </summary>
        public readonly LevelControlCluster Level = Init(new LevelControlCluster(), 2);
        public readonly IdentifyCluster Identify = Init(new IdentifyCluster(), 2);
        public readonly GroupsCluster Groups = Init(new GroupsCluster(), 1);
        /// <summary>
        /// Each sensor, the fan, the thermostat, the covering, the switch and the battery has an
        /// endpoint of its own, from 6 to 16; the tests below pass these same numbers to the
        /// device.
        /// </summary>
        public readonly BooleanStateCluster Contact = Init(new BooleanStateCluster(), 6);
        public readonly BooleanStateConfigurationCluster Alarm = Init(new BooleanStateConfigurationCluster(), 7);
        public readonly FanControlCluster Fan = Init(new FanControlCluster(), 8);
        public readonly HumidityCluster Humidity = Init(new HumidityCluster(), 9);
        public readonly TemperatureCluster Temperature = Init(new TemperatureCluster(), 10);
        public readonly IlluminanceMeasurementCluster Light = Init(new IlluminanceMeasurementCluster(), 11);
        public readonly OccupancySensingCluster Occupancy = Init(new OccupancySensingCluster(), 12);
        public readonly ThermostatCluster Thermostat = Init(new ThermostatCluster(), 13);
        public readonly WindowCoveringCluster Window = Init(new WindowCoveringCluster(), 14);
        public readonly SwitchCluster Switch = Init(new SwitchCluster(), 15);
        public readonly PowerSourceCluster Power = Init(new PowerSourceCluster(), 16);
    }

    [Collection("Control")]
    public class OtherClusterTests
    {
        private readonly ControlFixture _f;
        private readonly OtherClusters _c;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this starts empty every time.
        /// It is written by the callbacks and read by the polling in Seen.
        /// </summary>
        private readonly ConcurrentDictionary<string, ushort> _seen = new ConcurrentDictionary<string, ushort>();

        public OtherClusterTests(ControlFixture fixture)
        {
            _f = fixture;
            _c = fixture.Others;
        }

        /// <summary>
        /// Each call overwrites the entry for the name, so only the latest value is kept. Seen
        /// therefore needs the last value reported to match, not just any earlier one.
        /// </summary>
        private IntDisplayDelegate Record(string name) => v => _seen[name] = v;

        /// <summary>
        /// Returns false if ControlFixture.Until gives up before the name holds the value.
        /// </summary>
        private Task<bool> Seen(string name, ushort value) => ControlFixture.Until(() => _seen.TryGetValue(name, out ushort v) && v == value);

        [Fact]
        public async Task LevelAndIdentifyCommandsReachTheLightAndItsLevelComesBack()
        {
            _c.Level.CurrentLevelCallback = Record("level");
            // The level is given on a 0 to 65535 scale. The device expects 127 because 32768 × 254
            // / 65535 ≈ 127.002, and the result is rounded down.
            _c.Level.MoveToLevelCommandAsync(32768, 0, 1);
            Assert.True(await _f.OnDevice(2, "levelControl", "currentLevel", "127"));
            // Going back the other way, the device's maximum of 254 maps to 65535 on the
            // callback's scale.
            _f.Device.Set(2, "levelControl", "currentLevel", 254);
            Assert.True(await Seen("level", 65535));
            _c.Identify.IdentifyCommandAsync(30);
            // The test checks only that identifyTime is no longer 0, not that it equals 30, so the
            // check passes once identifying has started, whatever the time remaining.
            Assert.True(await ControlFixture.Until(() => _f.Device.Get(2, "identify", "identifyTime") != "0"));
        }

        [Fact]
        public async Task AGroupMembershipQueryIsAnsweredWithTheLightsGroupCapacity()
        {
            string result = null;
            _c.Groups.CommandResultCallback = s => result = s;
            _c.Groups.GetGroupMembership(1);
            // The reply's first field, the capacity, is what the result shows.
            Assert.True(await ControlFixture.Until(() => result == "Result of command GetGroupMembership: 254"));
        }

        [Fact]
        public async Task SelectedAreasReachTheVacuumAsSelectedAndTheCurrentAreaComesBack()
        {
            string result = null;
            _f.Modules.Areas.CommandResultCallback = s => result = s;
            _f.Modules.Areas.CurrentAreaCallback = Record("area");
            // AddArea collects area 2 into the cluster's list. SelectAreasAsync then sends that
            // list, which the device holds as [2].
            _f.Modules.Areas.AddArea(2);
            _f.Modules.Areas.SelectAreasAsync();
            Assert.True(await _f.OnDevice(5, "serviceArea", "selectedAreas", "[2]"));
            Assert.True(await ControlFixture.Until(() => result == "Service areas selected: Success"));
            _f.Device.Set(5, "serviceArea", "currentArea", 3);
            Assert.True(await Seen("area", 3));
        }

        [Fact]
        public async Task AFanStepMovesItsSpeedAndTheSpeedComesBack()
        {
            // Sets the speed to 0 first, so a single step gives a known result of 1 no matter what
            // an earlier test left behind.
            _f.Device.Set(8, "fanControl", "speedSetting", 0);
            _c.Fan.SpeedSettingCallback = Record("speed");
            _c.Fan.StepCommandAsync(0, 0, 0);
            Assert.True(await _f.OnDevice(8, "fanControl", "speedSetting", "1"));
            Assert.True(await Seen("speed", 1));
        }

        [Fact]
        public async Task ASetpointIsLoweredByANegativeAmount()
        {
            _c.Thermostat.OccupiedHeatSettingPointCallback = Record("heat");
            // The unchecked cast carries -10 as 65526 through the ushort parameter. Under Matter
            // the amount counts tenths of a degree and setpoints count hundredths, so this takes
            // 100 off the heating setpoint, and the expected result is 1900.
            _c.Thermostat.SetpointRaiseLowerAsync(0, unchecked((ushort)-10));
            Assert.True(await _f.OnDevice(13, "thermostat", "occupiedHeatingSetpoint", "1900"));
            Assert.True(await Seen("heat", 1900));
        }

        [Fact]
        public async Task TheCoveringMovesAndOpensAndItsModeComesBack()
        {
            _c.Window.ModeCallback = Record("mode");
            // 5000 hundredths of a percent is 50 percent of the lift. The open command that
            // follows sets the target to 0, which Matter treats as fully open.
            _c.Window.GoToLiftPercentageCommandAsync(5000);
            Assert.True(await _f.OnDevice(14, "windowCovering", "targetPositionLiftPercent100ths", "5000"));
            _c.Window.OpenCommandAsync();
            Assert.True(await _f.OnDevice(14, "windowCovering", "targetPositionLiftPercent100ths", "0"));
            // In the Matter Mode bitmap, ledFeedback is bit 3, so setting only that flag reads
            // back as 8.
            _f.Device.Set(14, "windowCovering", "mode", new { ledFeedback = true });
            Assert.True(await Seen("mode", 8));
        }

        [Fact]
        public async Task AlarmsAreSwitchedAndAContactChangeComesBackWithItsEvent()
        {
            bool changed = false;
            _c.Alarm.AlarmsEnabledCallback = Record("alarms");
            // The value 1 sets only bit 0 of the alarm bitmap, which is visual, so the device
            // shows visual true and audible false. The enabled alarms come back as 1.
            _c.Alarm.EnableDisableAlarmCommandAsync(1);
            Assert.True(await _f.OnDevice(7, "booleanStateConfiguration", "alarmsEnabled", "{\"visual\":true,\"audible\":false}"));
            Assert.True(await Seen("alarms", 1));
            _c.Contact.BoolCallback = Record("contact");
            _c.Contact.StateChangedEventCallback = () => changed = true;
            // A single device change has to produce both the state value 1 and the state-changed
            // event callback.
            _f.Device.Set(6, "booleanState", "stateValue", true);
            Assert.True(await Seen("contact", 1) && await ControlFixture.Until(() => changed));
        }

        [Fact]
        public async Task ASwitchPressAndReleaseRaiseTheirEvents()
        {
            bool pressed = false, released = false;
            _c.Switch.InitialPressEventCallback = () => pressed = true;
            _c.Switch.ShortReleaseEventCallback = () => released = true;
            // Both position changes are made before any waiting, and the single poll at the end
            // needs the press callback and the short-release callback to have fired.
            _f.Device.Set(15, "switch", "rawPosition", 1);
            _f.Device.Set(15, "switch", "rawPosition", 0);
            Assert.True(await ControlFixture.Until(() => pressed && released));
        }

        [Fact]
        public async Task SensorFanAndBatteryChangesReachTheirCallbacks()
        {
            _c.Temperature.MeasuredCallback = Record("temperature");
            _c.Humidity.MeasuredCallback = Record("humidity");
            _c.Light.MeasuredValueCallback = Record("light");
            _c.Occupancy.OccupiedCallback = Record("occupied");
            _c.Fan.PercentSettingCallback = Record("fan");
            _c.Power.BatPercentRemainingCallback = Record("battery");
            // The negative temperature travels as a ushort. The check below casts -550 the same
            // unchecked way, to 64986, so the two compare equal.
            _f.Device.Set(10, "temperatureMeasurement", "measuredValue", -550);
            _f.Device.Set(9, "relativeHumidityMeasurement", "measuredValue", 5100);
            _f.Device.Set(11, "illuminanceMeasurement", "measuredValue", 20000);
            // Occupied is bit 0 of the occupancy bitmap, so this reads back as 1.
            _f.Device.Set(12, "occupancySensing", "occupancy", new { occupied = true });
            _f.Device.Set(8, "fanControl", "percentSetting", 40);
            _f.Device.Set(16, "powerSource", "batPercentRemaining", 100);
            // The && stops at the first failing Seen, and each Seen polls on its own while the
            // others wait their turn.
            Assert.True(await Seen("temperature", unchecked((ushort)-550)) && await Seen("humidity", 5100) && await Seen("light", 20000));
            Assert.True(await Seen("occupied", 1) && await Seen("fan", 40) && await Seen("battery", 100));
        }
    }
}
