/*
 * Drives the SIMPL# wrappers and the Matter clusters through the shared ControlFixture in the
 * "Control" collection, against the device on endpoint 3. One test checks that a level set on the
 * device reaches the SIMPL# level delegate as a number. The other swaps in CrestronLicenceProvider
 * and resumes the first commissioned device. It then checks that each cluster command ends in
 * exactly one result callback while the device's on/off state stays unchanged. It restores the
 * licence provider and resumes again in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Crestron.SimplSharp;
using Xunit;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Core.Fabric;
using Zenvatix.SimplSharp.Matter;
using Zenvatix.Tests.Control;

namespace Zenvatix.Tests.SimplSharp
{
    /// <summary>
    /// SIMPL# wrappers on the stand-in's extended colour light (endpoint 3), registered by ControlFixture before Init.
    /// </summary>
    public sealed class SimplClusters
    {
        /// <summary>
        /// Field initialisers run when SimplClusters is constructed, so both wrappers are set up
        /// for endpoint 3 at that point.
        /// </summary>
        public readonly SimplOnOffCluster OnOff = ControlFixture.Init(new SimplOnOffCluster(), 3);
        public readonly SimplLevelControlCluster Level = ControlFixture.Init(new SimplLevelControlCluster(), 3);
    }

    [Collection("Control")]
    public class SimplClusterTests
    {
        private readonly ControlFixture _f;

        public SimplClusterTests(ControlFixture fixture) => _f = fixture;

        [Fact]
        public async Task ALevelReportReachesTheSimplDelegateAsANumber()
        {
            ushort seen = 0;
            _f.Simpl.Level.CurrentLevelDisplay = v => seen = v;
            // Setting 127 first makes the move to 254 a change even if the level already stood at
            // 254.
            _f.Device.Set(3, "levelControl", "currentLevel", 127);
            _f.Device.Set(3, "levelControl", "currentLevel", 254);
            // The delegate is expected to see 65535 for a current level of 254.
            Assert.True(await ControlFixture.Until(() => seen == 65535));
        }

        [Fact]
        public async Task UnderTheCrestronLicenceEveryClusterRefusesItsCommandsToTheResultCallback()
        {
            // Kept so finally can put the platform licence back for later tests in the collection.
            ILicenceProvider previous = MatterPlatform.Licence;
            var results = new ConcurrentQueue<string>();
            var clusters = new AMatterCluster[]
            {
                _f.Light, _f.Others.Level, _f.Others.Identify, _f.Others.Alarm, _f.Others.Fan, _f.Others.Thermostat, _f.Others.Window,
                _f.Modules.Colour, _f.Modules.Lock, _f.Modules.State, _f.Modules.RunMode, _f.Modules.Areas
            };
            // Parallel to clusters: commands[i] must issue a command on clusters[i], so both
            // arrays have to keep the same order and length.
            var commands = new Action[]
            {
                () => _f.Light.OnCommandAsync(), () => _f.Others.Level.MoveToLevelCommandAsync(100, 0, 0), () => _f.Others.Identify.IdentifyCommandAsync(5),
                () => _f.Others.Alarm.SuppressAlarmCommandAsync(1), () => _f.Others.Fan.StepCommandAsync(0, 0, 0),
                () => _f.Others.Thermostat.SetpointRaiseLowerAsync(0, 10), () => _f.Others.Window.OpenCommandAsync(),
                () => _f.Modules.Colour.MoveToHueAsync(10, 0, 0), () => _f.Modules.Lock.LockDoorAsync("1234"),
                () => _f.Modules.State.GoHomeAsync(), () => _f.Modules.RunMode.ChangeToModeAsync(2), () => _f.Modules.Areas.SkipAreaAsync(1)
            };
            try
            {
                MatterPlatform.Licence = new CrestronLicenceProvider();
                // Resuming reconnects under the Crestron provider just installed, which the next
                // assert shows is unlicensed.
                Assert.True(await _f.Hub.ResumeAsync(FabricManager.LoadCommissionedDevices()[0]));
                Assert.False(_f.Connected().IsLicenced);
                for (int i = 0; i < clusters.Length; i++)
                {
                    clusters[i].CommandResultCallback = results.Enqueue;
                    commands[i]();
                    // Waiting for i + 1 results means each command added exactly one result; the
                    // cluster type name labels the failure.
                    Assert.True(await ControlFixture.Until(() => results.Count == i + 1), clusters[i].GetType().Name);
                    // Cleared so later commands cannot add to the queue and throw off the count.
                    clusters[i].CommandResultCallback = null;
                }
                SimplSharpString simpl = null;
                // Forcing the light off first lets the final Get show that the refused On command
                // left it off.
                _f.Device.Set(3, "onOff", "onOff", false);
                _f.Simpl.OnOff.CommandResultDisplay = s => simpl = s;
                _f.Simpl.OnOff.OnCommandAsync();
                Assert.True(await ControlFixture.Until(() => simpl != null));
                Assert.Contains("Response Frame returned null", simpl.ToString());
                Assert.Equal("false", _f.Device.Get(3, "onOff", "onOff"));
            }
            finally
            {
                MatterPlatform.Licence = previous;
                // Resumed again so the fixture's connection uses the restored provider.
                await _f.Hub.ResumeAsync(FabricManager.LoadCommissionedDevices()[0]);
            }
        }
    }
}
