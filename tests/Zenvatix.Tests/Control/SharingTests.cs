using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using Zenvatix.Matter.Control.Control;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Discovery;
using Zenvatix.Matter.Core.Discovery.Clients;
using Zenvatix.Matter.Core.Fabric;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Onboarding;

namespace Zenvatix.Tests.Control
{
    [Collection("Control")]
    public class SharingTests
    {
        private readonly ControlFixture _f;

        public SharingTests(ControlFixture fixture) => _f = fixture;

        private string Window() => _f.Device.Send("window");

        [Fact]
        public async Task AnOpenedWindowGivesCodesForItsPasscodeAndDiscriminatorAndRevokeClosesIt()
        {
            ulong node = _f.Connected().NodeId;
            SharingResult shared = await _f.Hub.OpenCommissioningWindowAsync(node);
            try
            {
                Assert.Equal(SharingStatus.Opened, shared.Status);
                Assert.Equal("VALUE 1", Window());
                QrCodePayload qr = QrCodePayload.Parse(shared.QrPayload);
                ManualPairingCode manual = ManualPasscodeCalculator.Parse(shared.ManualCode);
                Assert.Equal(qr.Passcode, manual.Passcode);
                // The manual code holds only the short discriminator, so it is matched against the
                // QR code's full discriminator rather than compared for equality.
                Assert.True(manual.MatchesDiscriminator(qr.Discriminator));
                ushort? advertised = null;
                using (var discovery = new DiscoveryManager(new MdnsClient()))
                {
                    discovery.DeviceDiscovered += (s, d) => advertised = !d.IsCommissioned && d.Port == _f.Device.ListenPort ? d.Discriminator : advertised;
                    await discovery.DiscoverDevicesAsync(3);
                }
                Assert.Equal(qr.Discriminator, advertised);
                Assert.Equal(SharingStatus.AlreadyOpen, (await _f.Hub.OpenCommissioningWindowAsync(node)).Status);
                // PASE with the shared passcode goes through; AddNOC then fails, the fabric being this one.
                CommissioningStep reached = 0;
                // The value of reached only ever moves to DeviceInformation, so after the throw it
                // shows whether that step came before the failure.
                using (var other = new CommissionManager { ProgressUpdate = (s, d) => reached = s == CommissioningStep.DeviceInformation ? s : reached })
                {
                    await Assert.ThrowsAnyAsync<Exception>(() => other.CommissionDeviceAsync(IPAddress.Loopback, (ushort)_f.Device.ListenPort, qr.Passcode.ToString()));
                }
                Assert.Equal(CommissioningStep.DeviceInformation, reached);
            }
            finally
            {
                // Runs in finally, so the window is closed for the other tests in the collection
                // even when an assert fails.
                Assert.True(await _f.Hub.RevokeCommissioningAsync(node));
            }
            Assert.Equal("VALUE 0", Window());
        }

        [Fact]
        public async Task RemovingTheFabricLeavesTheDeviceOneFewerAndTheFileWithoutIt()
        {
            using var device = new DeviceStandIn(5561);
            using var manager = new CommissionManager();
            CommissionedDevice second = await manager.CommissionDeviceAsync(IPAddress.Loopback, 5561, DeviceStandIn.Passcode.ToString());
            second.DeviceId = second.CrestronDeviceId = 8;
            FabricManager.SaveCommissionedDevice(second);
            // Resumed so the hub holds a connection to device 8 before its fabric is removed.
            Assert.True(await _f.Hub.ResumeAsync(second));
            Assert.Equal("VALUE 1", device.Send("fabrics"));

            // The fabric is removed on the device first, while the hub can still reach it. The hub
            // then forgets the node, and the record is deleted from the file.
            Assert.True(await _f.Hub.RemoveFabricAsync(second.NodeId));
            Assert.Equal("VALUE 0", device.Send("fabrics"));
            _f.Hub.Forget(second.NodeId);
            Assert.Equal(DeviceFileResult.Updated, FabricManager.RemoveCommissionedDevice(second.NodeId));
            Assert.DoesNotContain(FabricManager.LoadCommissionedDevices(), d => d.NodeId == second.NodeId);
            // Removing device 8 leaves device 7's subscription in place.
            Assert.True(_f.Connected().IsSubscribed);
        }
    }
}
