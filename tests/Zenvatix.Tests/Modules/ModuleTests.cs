/*
 * Starts each SIMPL+ user module in the runtime's order and binds it to the fixture's module
 * device and one endpoint. The tests then drive inputs and poll the device through its control
 * channel until the command lands. They also change attributes on the device and poll the module's
 * outputs until the feedback appears. Run does the start-up and resumes the hub's session for the
 * module device before a test body runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Logos.SplusObjects;
using Xunit;
using Zenvatix.Matter.Core.Fabric;
using Zenvatix.Tests.Control;

namespace Zenvatix.Tests.Modules
{
    /// <summary>
    /// Each SIMPL+ module started as the SIMPL runtime starts it, on a stand-in of its own (device 9) whose endpoints no other object holds.
    /// </summary>
    [Collection("Control")]
    public class ModuleTests
    {
        private const CrestronStringEncoding Ascii = CrestronStringEncoding.eEncodingASCII;
        private readonly ControlFixture _f;

        public ModuleTests(ControlFixture fixture) => _f = fixture;

        private DeviceStandIn Device => _f.ModuleDevice;

        /// <summary>
        /// Parameters 10 and 11 carry the device id and endpoint and are set between the two
        /// initialize calls.
        /// </summary>
        private async Task Run(SplusObject m, ushort endpoint, Func<Task> test)
        {
            m.LogosSplusInitialize();
            m.m_ParameterList[10].Value = ControlFixture.ModuleDeviceId;
            m.m_ParameterList[11].Value = endpoint;
            m.LogosSimplSharpInitialize();
            // FunctionMain runs on its own thread while InitializationComplete is signalled from
            // this one; Join waits for it to return before the session is resumed.
            Thread main = new Thread(() => m.FunctionMain(null));
            main.Start();
            m.InitializationComplete();
            main.Join();
            // Find returns null when no commissioned record has the module device id; ResumeAsync
            // must report success.
            Assert.True(await _f.Hub.ResumeAsync(FabricManager.LoadCommissionedDevices().Find(d => d.DeviceId == ControlFixture.ModuleDeviceId)));
            await test();
        }

        /// <summary>
        /// A true-then-false pair gives the module one rising edge, as a momentary press would.
        /// </summary>
        private static void Push(SplusObject m, uint input)
        {
            m.m_DigitalInputList[input].SetValue(true);
            m.m_DigitalInputList[input].SetValue(false);
        }

        /// <summary>
        /// Compares the raw JSON text from the device, so values are written as "true", "2" or
        /// "[3]".
        /// </summary>
        private Task<bool> OnDevice(int endpoint, string behavior, string attribute, string value) =>
            ControlFixture.Until(() => Device.Get(endpoint, behavior, attribute) == value);

        private static Task<bool> Shown(SplusObject m, uint output, int value) => ControlFixture.Until(() => m.m_AnalogOutputList[output].Value == value);

        [Fact]
        public Task OnOffTurnsTheLightOnAndShowsItOff()
        {
            var m = new UserModule_ON_OFF_CLUSTER_V1_2.UserModuleClass_ON_OFF_CLUSTER_V1_2("onoff", "1", Ascii);
            return Run(m, 2, async () =>
            {
                // The light starts off so that TURNON makes a visible change.
                Device.Set(2, "onOff", "onOff", false);
                Push(m, 0); // TURNON
                Assert.True(await OnDevice(2, "onOff", "onOff", "true"));
                Assert.True(await ControlFixture.Until(() => m.m_DigitalOutputList[0].Value == 1)); // ONOFF_FB
                Device.Set(2, "onOff", "onOff", false);
                Assert.True(await ControlFixture.Until(() => m.m_DigitalOutputList[0].Value == 0));
            });
        }

        [Fact]
        public Task RvcOperationalStatePausesAndShowsTheState()
        {
            var m = new UserModule_RVC_OPERATIONAL_STATE_CLUSTER_V1_2.UserModuleClass_RVC_OPERATIONAL_STATE_CLUSTER_V1_2("state", "1", Ascii);
            return Run(m, 5, async () =>
            {
                Push(m, 0); // PAUSE
                Assert.True(await OnDevice(5, "rvcOperationalState", "operationalState", "2"));
                Assert.True(await Shown(m, 0, 2)); // ACTIVESTATE_FB#
                Device.Set(5, "rvcOperationalState", "operationalState", 0);
                Assert.True(await Shown(m, 0, 0));
            });
        }

        [Fact]
        public Task RvcRunModeChangesModeAndShowsItOneHigher()
        {
            var m = new UserModule_RVC_RUN_MODE_CLUSTER_V1_2.UserModuleClass_RVC_RUN_MODE_CLUSTER_V1_2("mode", "1", Ascii);
            return Run(m, 5, async () =>
            {
                Device.Set(5, "rvcRunMode", "currentMode", 0);
                // Module and device modes are one apart: MODE# 2 becomes currentMode 1, and a
                // device currentMode of 0 shows as 1.
                m.m_AnalogInputList[0].SetValue(2); // MODE#
                Assert.True(await OnDevice(5, "rvcRunMode", "currentMode", "1"));
                Assert.True(await Shown(m, 0, 2)); // CURRENTMODE_FB#
                Device.Set(5, "rvcRunMode", "currentMode", 0);
                Assert.True(await Shown(m, 0, 1));
            });
        }

        [Fact]
        public Task ServiceAreaSelectsAnAreaAndShowsTheCurrentOne()
        {
            var m = new UserModule_SERVICE_AREA_CLUSTER_V1_2.UserModuleClass_SERVICE_AREA_CLUSTER_V1_2("areas", "1", Ascii);
            return Run(m, 5, async () =>
            {
                // Output 7 reaching 4 shows the area list has arrived before an area is added.
                Assert.True(await Shown(m, 7, 4)); // AREAID[4]: the area known by its landmark alone
                m.m_AnalogInputList[0].SetValue(3); // AREA#
                Push(m, 2); // ADDAREA
                Push(m, 0); // SELECTAREAS
                // AREA# 3 is added to the selection by ADDAREA, and SELECTAREAS sends it as the
                // one-element list [3].
                Assert.True(await OnDevice(5, "serviceArea", "selectedAreas", "[3]"));
                Device.Set(5, "serviceArea", "currentArea", 2);
                Assert.True(await Shown(m, 0, 2)); // CURRENTAREA_FB#
            });
        }

        [Fact]
        public Task ColourControlMovesTheColourTemperatureAndShowsTheHue()
        {
            var m = new UserModule_COLOUR_CONTROL_CLUSTER_V1_2.UserModuleClass_COLOUR_CONTROL_CLUSTER_V1_2("colour", "1", Ascii);
            return Run(m, 3, async () =>
            {
                Device.Set(3, "onOff", "onOff", true);
                // Temperature and transition time are set before the push, because the command
                // takes them from these inputs.
                m.m_AnalogInputList[2].SetValue(350); // COLOURTEMPERATUREMIREDS#
                m.m_AnalogInputList[4].SetValue(0); // TRANSITIONTIME#
                Push(m, 11); // MOVETOCOLOURTEMPERATURE
                Assert.True(await OnDevice(3, "colorControl", "colorTemperatureMireds", "350"));
                Device.Set(3, "colorControl", "currentHue", 120);
                Assert.True(await Shown(m, 0, 120)); // CURRENTHUE_FB#
            });
        }

        [Fact]
        public Task DoorLockSetsAPinLocksWithItShowsTheLockStateAndClearsThePin()
        {
            var m = new UserModule_DOOR_LOCK_CLUSTER_V1_2.UserModuleClass_DOOR_LOCK_CLUSTER_V1_2("lock", "1", Ascii);
            return Run(m, 4, async () =>
            {
                // Starting from lockState 2 makes the LOCK command's change to 1 observable.
                Device.Set(4, "doorLock", "lockState", 2);
                m.m_AnalogInputList[1].SetValue(1); // USERID#
                m.m_AnalogInputList[2].SetValue(1); // USERSTATUS#
                m.m_StringInputList[5].SetValue("1234"); // PINCODE
                Push(m, 4); // SETPINCODE
                // Polls until the stored credentials hold index 1, which shows the PIN was set.
                Assert.True(await ControlFixture.Until(() => Device.Get(4, "doorLock", "credentials").Contains("\"credentialIndex\":1")));
                Push(m, 0); // LOCK
                Assert.True(await OnDevice(4, "doorLock", "lockState", "1"));
                Assert.True(await Shown(m, 0, 1)); // LOCKSTATE_FB#
                Device.Set(4, "doorLock", "lockState", 2);
                Assert.True(await Shown(m, 0, 2));
                m.m_AnalogInputList[4].SetValue(1); // PINSLOT#
                Push(m, 5); // CLEARPINCODE
                // Clearing slot 1 leaves the device's credential list empty.
                Assert.True(await OnDevice(4, "doorLock", "credentials", "[]"));
            });
        }
    }
}
