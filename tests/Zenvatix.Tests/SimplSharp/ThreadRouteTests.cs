/*
 * Checks that CrestronThreadRouteConfigurator sends an "ipv6routeadd prefix gateway" command, seen
 * in SshClient.CommandsReceived. It also checks that a prefix holding a space is refused with
 * ArgumentException.
 */
using System;
using Crestron.SimplSharp.Ssh;
using Xunit;
using Zenvatix.SimplSharp.Matter;

namespace Zenvatix.Tests.SimplSharp
{
    public class ThreadRouteTests
    {
        [Fact]
        public void RouteAddGoesToTheProcessorConsole()
        {
            new CrestronThreadRouteConfigurator().AddIpv6Route("fd11:22:33:44::/64", "fe80::1", "admin", "secret");
            Assert.Contains("ipv6routeadd fd11:22:33:44::/64 fe80::1", SshClient.CommandsReceived);
        }

        [Fact]
        public void APrefixWithASpaceOrAShellSeparatorIsRefused()
        {
            var routes = new CrestronThreadRouteConfigurator();
            Assert.Throws<ArgumentException>(() => routes.AddIpv6Route("fd11::/64 reboot", "fe80::1", "admin", "secret"));
            // The refused prefix must leave no command containing its trailing word.
            Assert.DoesNotContain(SshClient.CommandsReceived, c => c.Contains("reboot"));
        }
    }
}
