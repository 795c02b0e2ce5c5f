using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.Identity;
using Zenvatix.Matter.Core.Discovery;
using Zenvatix.Matter.Core.Discovery.Clients;
using Zenvatix.Protocol.Mdns;
using Zenvatix.Tests.Control;

namespace Zenvatix.Tests.Core
{
    /// <summary>
    /// mDNS: run inside the network namespace (.ci/netns-run) only, with no other stand-in
    /// advertising meanwhile (all matter.js stand-ins on lo share one host name).
    /// </summary>
    public class DiscoveryTests
    {
        [Fact]
        public async Task OneShotDiscoveryFindsTheCommissionableStandIn()
        {
            using var device = new DeviceStandIn();
            using var discovery = new DiscoveryManager(new MdnsClient());
            using var continuous = new MdnsClient();
            using var stop = new CancellationTokenSource();
            // This browse is started before the one-shot discovery and keeps running until stop is
            // cancelled.
            Task browsing = continuous.StartBrowsingAsync("_matterc._udp.local", stop.Token);

            // Single throws unless exactly one uncommissioned device is among those found.
            var found = (await discovery.DiscoverDevicesAsync(3)).Single(d => !d.IsCommissioned);
            // The one-shot's end leaves the shared servers to the continuous browse still running.
            Assert.True(await Until(() => MdnsManager.Services.Any()));
            stop.Cancel();
            // Cancelling makes the browse task end with an OperationCanceledException or one of
            // its subclasses, and ThrowsAnyAsync accepts either.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => browsing);

            Assert.Equal(DeviceStandIn.Discriminator, found.Discriminator);
            Assert.Equal((ushort)0xFFF1, found.VendorId);
            Assert.Equal((ushort)0x8000, found.ProductId);
            // The stand-in answers with A 127.0.0.1 and AAAA ::1; the client prefers IPv6.
            Assert.Equal(IPAddress.IPv6Loopback, found.IpAddress);
            Assert.Equal(device.ListenPort, found.Port);
        }

        [Fact]
        public async Task CommissionedStandInIsFoundUnderItsOperationalInstanceName()
        {
            ControlFixture.NewFabric();
            // A fixed port, so the advertised service can be matched by both its name and its
            // port.
            using var device = new DeviceStandIn(5543);
            using var manager = new CommissionManager();
            var commissioned = await manager.CommissionDeviceAsync(IPAddress.Loopback, 5543, DeviceStandIn.Passcode.ToString());
            // The name is derived from the node id given at commissioning, plus the service type,
            // and is compared below with each service's FullName.
            string name = OperationalIdentity.ExpectedInstanceName(commissioned.NodeId) + "._matter._tcp.local";

            await Browse("_matter._tcp.local", async () =>
                Assert.True(await Until(() => MdnsManager.Services.Any(s => s.FullName == name && s.Port == 5543))));
        }

        [Fact]
        public async Task ServiceLeavesOnItsGoodbye()
        {
            await Browse("_matterc._udp.local", async () =>
            {
                using (new DeviceStandIn())
                {
                    Assert.True(await Until(() => MdnsManager.Services.Any(s => s.Address.Equals(IPAddress.Loopback))));
                }
                Assert.True(await Until(() => !MdnsManager.Services.Any()));
            });
        }

        private static async Task Browse(string type, Func<Task> body)
        {
            try
            {
                MdnsManager.Initialise(new[] { type }, 10000);
                await body();
            }
            finally
            {
                // Servers are closed even when the body fails, so the next test starts with no
                // servers left over.
                MdnsManager.CloseServers();
            }
        }

        /// <summary>
        /// Waits up to about five seconds, 50 times 100 ms. The condition is checked once more at
        /// the end, so a condition that becomes true during the last delay still passes.
        /// </summary>
        private static async Task<bool> Until(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            return condition();
        }
    }
}
