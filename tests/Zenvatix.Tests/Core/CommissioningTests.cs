using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Tests.Control;

namespace Zenvatix.Tests.Core
{
    /// <summary>
    /// Commissioning over IP against the device stand-in: run inside the network namespace (.ci/netns-run) only.
    /// </summary>
    public class CommissioningTests
    {
        static CommissioningTests() => ControlFixture.NewFabric();

        [Fact]
        public async Task CommissionsTheStandInOverIp()
        {
            using var device = new DeviceStandIn(5541);
            using var manager = new CommissionManager();

            CommissionedDevice commissioned = await manager.CommissionDeviceAsync(IPAddress.Loopback, 5541, DeviceStandIn.Passcode.ToString());

            Assert.Contains($"\"nodeId\":\"{commissioned.NodeId}\"", device.Get(0, "operationalCredentials", "fabrics"));
            Assert.Equal((ushort)0xFFF1, commissioned.VendorId);
            Assert.Equal((ushort)0x8000, commissioned.ProductId);
            Assert.Equal(5541, commissioned.Port);
            // Range(0, 17) covers endpoints 0 to 16; sorting the ids first makes the check
            // independent of the reported order.
            Assert.Equal(Enumerable.Range(0, 17), commissioned.EndpointClusters.Select(e => e.EndpointId).Order());
            Assert.Contains((ushort)0x0100, commissioned.EndpointClusters.Single(e => e.EndpointId == 1).DeviceType);
        }

        [Fact]
        public async Task WrongPasscodeFailsPase()
        {
            using var device = new DeviceStandIn(5542);
            using var manager = new CommissionManager();

            // Fails at once: nothing waits for an answer to the failure status report.
            Exception e = await Assert.ThrowsAsync<Exception>(() => manager.CommissionDeviceAsync(IPAddress.Loopback, 5542, "20202022")).WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Contains("Unable to Create Pase Result", e.Message);
            // Strips the "VALUE " prefix; a count of 0 fabrics shows the failed PASE left nothing
            // on the device.
            Assert.Equal("0", device.Send("fabrics").Substring("VALUE ".Length));
        }
    }
}
