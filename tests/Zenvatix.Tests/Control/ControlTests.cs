using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.OnOff;
using Zenvatix.Matter.Control.Control;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Fabric;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Tests.Control
{
    /// <summary>
    /// Two stand-ins (device 7, and device 9 for the SIMPL+ modules), commissioned and saved into a temporary data folder,
    /// then started through MatterController.Init with the tests' own licence. Inside the network namespace only.
    /// </summary>
    public sealed class ControlFixture : IDisposable
    {
        /// <summary>
        /// Ids the fixture writes into both DeviceId and CrestronDeviceId of the saved records; the
        /// hub tests target 7.
        /// </summary>
        public const ushort DeviceId = 7, ModuleDeviceId = 9;
        public readonly DeviceStandIn Device, ModuleDevice;
        /// <summary>
        /// Initialised in field order, before Folder and before the constructor, as endpoint 1 of
        /// device 7; the light test watches its OnOffCallback.
        /// </summary>
        public readonly OnOffCluster Light = Init(new OnOffCluster(), 1);
        public readonly Clusters.OtherClusters Others = new Clusters.OtherClusters();
        public readonly Clusters.ModuleClusters Modules = new Clusters.ModuleClusters();
        public readonly SimplSharp.SimplClusters Simpl = new SimplSharp.SimplClusters();
        /// <summary>
        /// Being a field initialiser, this puts the new data folder in place before the constructor
        /// commissions and saves anything into it.
        /// </summary>
        public readonly string Folder = NewFabric();

        public ControlFixture()
        {
            Task<DeviceStandIn> second = Task.Run(() => new DeviceStandIn(5552));
            Device = new DeviceStandIn(5551);
            ModuleDevice = second.Result;
            // Both devices are saved before Init runs, so they are already in the devices file
            // when Init starts; InitResumesAndSubscribes relies on this.
            Commission(Device, DeviceId);
            Commission(ModuleDevice, ModuleDeviceId);
            // Set before Init, so the connections Init makes see a provider that reports every
            // device licenced.
            MatterPlatform.Licence = new Licence();
            new Zenvatix.SimplSharp.Matter.RenvetraMatter().Init();
            // Polls for up to about 30 s. The bool from Until is dropped, so a device that never
            // subscribes shows up as a failure in InitResumesAndSubscribes rather than here.
            Until(() => Connected()?.IsSubscribed == true).Wait();
        }

        private static void Commission(DeviceStandIn standIn, ushort deviceId)
        {
            CommissionedDevice device = new CommissionManager()
                .CommissionDeviceAsync(IPAddress.Loopback, (ushort)standIn.ListenPort, DeviceStandIn.Passcode.ToString()).Result;
            // Both ids take the same fixed value, so a lookup by either one finds this record.
            device.DeviceId = device.CrestronDeviceId = deviceId;
            FabricManager.SaveCommissionedDevice(device);
        }

        /// <summary>Points the fabric at a new temporary data folder, devices file included, with its certificates.</summary>
        public static string NewFabric()
        {
            // The N format gives 32 hex digits without dashes, so each run gets its own folder
            // name.
            string dir = Path.Combine(Path.GetTempPath(), "fabric-" + Guid.NewGuid().ToString("N"));
            FabricManager.SetDataDirectory(dir);
            FabricManager.SetDevicesFilePath(null);
            FabricManager.GetCoreCertificates();
            return dir;
        }

        /// <summary>A cluster object registered on an endpoint of device 7.</summary>
        public static T Init<T>(T cluster, ushort endpoint) where T : AMatterCluster
        {
            cluster.Initialise(DeviceId, endpoint);
            return cluster;
        }

        public MatterHub Hub => MatterHub.Current;

        /// <summary>
        /// Gives null when the hub holds no device 7, which is why the constructor's wait uses ?.
        /// before reading IsSubscribed.
        /// </summary>
        public IConnectedDevice Connected() => Hub.TryGetDevice(DeviceId, out IConnectedDevice d) ? d : null;

        public static async Task<bool> Until(Func<bool> condition)
        {
            // At most 300 checks, 100 ms apart, about 30 s in all. The condition is checked once
            // more after the loop, so a condition that turns true during the last delay still
            // counts.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            return condition();
        }

        public Task<bool> OnDevice(int endpoint, string behavior, string attribute, string value) =>
            Until(() => Device.Get(endpoint, behavior, attribute) == value);

        public void Dispose()
        {
            Device.Dispose();
            ModuleDevice.Dispose();
            // Only IOException is swallowed, so a folder still in use doesn't fail teardown.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        public sealed class Licence : ILicenceProvider, IDeviceLicence
        {
            /// <summary>
            /// Always licenced. CreateDeviceLicence hands back the same object, so one instance
            /// serves as the provider and as each device's licence; Dispose has nothing to release.
            /// </summary>
            public bool IsLicenced => true;
            public IDeviceLicence CreateDeviceLicence() => this;
            public void Dispose() { }
        }
    }

    /// <summary>
    /// Test classes marked with this collection share the one ControlFixture, and under xUnit they
    /// don't run in parallel with each other.
    /// </summary>
    [CollectionDefinition("Control")]
    public class ControlCollection : ICollectionFixture<ControlFixture> { }

    [Collection("Control")]
    public class ControlTests
    {
        private readonly ControlFixture _f;

        public ControlTests(ControlFixture fixture) => _f = fixture;

        /// <summary>
        /// Cluster 6 is On/Off and command 1 is its On command, sent to endpoint 1 of the given
        /// device.
        /// </summary>
        private Task<MatterInvokeResult> InvokeOn(ushort deviceId) =>
            _f.Hub.InvokeAsync(new MatterInvokeRequest { DeviceId = deviceId, EndpointId = 1, ClusterId = 6, CommandId = 1 });

        [Fact]
        public void InitResumesAndSubscribes()
        {
            Assert.True(_f.Connected().IsConnected);
            Assert.True(_f.Connected().IsSubscribed);
        }

        [Fact]
        public async Task ALightChangeOnTheDeviceReachesTheOnOffCallback()
        {
            bool on = _f.Device.Get(1, "onOff", "onOff") != "true";
            ushort? seen = null;
            Observer observer = new Observer();
            // The callback stores the ushort the cluster delivers; the wait expects 1 or 0 to
            // match the chosen state.
            _f.Light.OnOffCallback = v => seen = v;
            // The observer is global, so it is set to null again after the wait.
            MatterPlatform.AttributeObserver = observer;
            _f.Device.Set(1, "onOff", "onOff", on);
            Assert.True(await ControlFixture.Until(() => seen == (on ? 1 : 0) && observer.Seen));
            MatterPlatform.AttributeObserver = null;
        }

        private sealed class Observer : IMatterAttributeObserver
        {
            public bool Seen;
            /// <summary>
            /// A report for endpoint 1, cluster 6, attribute 0 (the On/Off attribute) sets Seen,
            /// and |= keeps it true whatever reports come later.
            /// </summary>
            public void OnAttribute(ulong nodeId, ushort endpointId, ushort clusterId, ushort attributeId, ATlvElement value) => Seen |= endpointId == 1 && clusterId == 6 && attributeId == 0;
            public void OnEvent(ulong nodeId, ushort endpointId, ushort clusterId, uint eventId, ATlvContainer data) { }
        }

        [Fact]
        public async Task InvokeOnSwitchesTheLightOn()
        {
            _f.Device.Set(1, "onOff", "onOff", false);
            MatterInvokeResult result = await InvokeOn(ControlFixture.DeviceId);
            Assert.Equal(MatterInvokeStatus.Success, result.Status);
            Assert.Equal(StatusCode.Success, result.MatterStatus);
            Assert.Equal("true", _f.Device.Get(1, "onOff", "onOff"));
        }

        [Fact]
        public async Task WriteThenReadRoundTripsTheNodeLabel()
        {
            // Cluster 0x28 is Basic Information and attribute 5 is its NodeLabel, written on
            // endpoint 0 as a UTF-8 TLV string.
            MatterWriteResult write = await _f.Hub.WriteAsync(new MatterWriteRequest
            {
                DeviceId = ControlFixture.DeviceId, EndpointId = 0, ClusterId = 0x28, AttributeId = 5, Value = new TlvUtf8String("Hall")
            });
            Assert.Equal(MatterInvokeStatus.Success, write.Status);
            Assert.Equal(StatusCode.Success, write.MatterStatus);
            // Read back from the device separately, so the assert checks the stored value and not
            // just the write's status.
            ATlvElement read = await _f.Hub.ReadAttributeAsync(ControlFixture.DeviceId, 0, 0x28, 5);
            Assert.Equal("Hall", TlvConverter.ConvertToString(read));
        }

        [Fact]
        public async Task AnUnknownDeviceIsNotFound()
        {
            // The fixture never commissioned 99, so the hub has no such device.
            Assert.Equal(MatterInvokeStatus.DeviceNotFound, (await InvokeOn(99)).Status);
        }

        [Fact]
        public async Task WithoutALicenceProviderAnInvokeIsUnlicenced()
        {
            try
            {
                // The provider is cleared and device 7 is then resumed, so its connection is made
                // with no provider. The resume still succeeds, and only the invoke is refused.
                MatterPlatform.Licence = null;
                // Index 0 is the first record in the devices file, taken here as device 7, which
                // the fixture saved first.
                Assert.True(await _f.Hub.ResumeAsync(FabricManager.LoadCommissionedDevices()[0]));
                Assert.Equal(MatterInvokeStatus.Unlicenced, (await InvokeOn(ControlFixture.DeviceId)).Status);
            }
            finally
            {
                // Restored in finally with a second resume, so later tests in the collection get
                // licenced connections again even if an assert above failed.
                MatterPlatform.Licence = new ControlFixture.Licence();
                await _f.Hub.ResumeAsync(FabricManager.LoadCommissionedDevices()[0]);
            }
        }
    }
}
