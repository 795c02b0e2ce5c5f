using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.NetworkCommissioning;
using Zenvatix.Matter.Core.Discovery;
using Zenvatix.Stubs.Ble;
using Zenvatix.Tests.Control;

namespace Zenvatix.Tests.Core
{
    /// <summary>
    /// The BLE stand-ins in front of the device stand-in, which must be on port 5540 (the port the code reaches
    /// it at after network commissioning); inside the network namespace only, apart from other device tests.
    /// </summary>
    public class BleTests
    {
        static BleTests() => ControlFixture.NewFabric();

        [Fact]
        public async Task ScanReportsTheStandInsAdvertisement()
        {
            using var scanner = new BleDeviceScanner(new StandInBleCentral(DeviceStandIn.Port));

            Assert.True(await scanner.StartAsync());

            // Assert.Single fails if the scan reports more or fewer than one device.
            var found = Assert.Single(scanner.Devices);
            Assert.Equal(DeviceStandIn.Discriminator, found.Discriminator);
            Assert.True(scanner.TryGetAddress(found, out ulong address));
            Assert.Equal(StandInBleCentral.Address, address);
        }

        [Fact]
        public async Task CommissionOverBleWithWiFiAfterAWrongPasscodeEndsReachableOverUdp()
        {
            using var device = new DeviceStandIn();
            using var central = new StandInBleCentral(device.ListenPort);
            using var manager = new CommissionManager();

            await Assert.ThrowsAnyAsync<Exception>(async () => await manager.CommissionOverBleAsync(await central.ConnectAsync(StandInBleCentral.Address, 1000),
                "12345679", new WiFiCredentials("StandInWiFi", "passphrase"), (node, timeout) => Task.FromResult<OperationalNode>(null)));
            var commissioned = await manager.CommissionOverBleAsync(await central.ConnectAsync(StandInBleCentral.Address, 1000),
                DeviceStandIn.Passcode.ToString(), new WiFiCredentials("StandInWiFi", "passphrase"), (node, timeout) => Task.FromResult<OperationalNode>(null));

            Assert.Equal(IPAddress.Loopback, commissioned.IpAddress);
            Assert.NotEmpty(commissioned.EndpointClusters);
            Assert.Equal("VALUE 1", device.Send("fabrics"));
        }

        [Fact]
        public async Task CredentialsThatFailValidationEndBeforeAnythingIsSent()
        {
            using var central = new StandInBleCentral(DeviceStandIn.Port);
            using var manager = new CommissionManager();
            var peripheral = await central.ConnectAsync(0, 1000);

            // An empty SSID fails validation, so ArgumentException is thrown and the peripheral
            // from ConnectAsync stays unconnected.
            await Assert.ThrowsAsync<ArgumentException>(() => manager.CommissionOverBleAsync(peripheral, DeviceStandIn.Passcode.ToString(),
                new WiFiCredentials("", "passphrase"), (node, timeout) => Task.FromResult<OperationalNode>(null)));
            Assert.False(peripheral.Connected);
        }

        [Fact]
        public async Task SurveyListsTheStandInNetwork()
        {
            using var device = new DeviceStandIn();
            using var central = new StandInBleCentral(device.ListenPort);
            using var manager = new CommissionManager();

            var survey = await manager.SurveyNetworkOverBleAsync(await central.ConnectAsync(0, 1000, DeviceStandIn.Discriminator), DeviceStandIn.Passcode.ToString(), null);

            Assert.Equal((byte)0, survey.WiFiEndpoint);
            Assert.Equal("StandInWiFi", Assert.Single(survey.ScanResults).Ssid);
        }
    }
}
