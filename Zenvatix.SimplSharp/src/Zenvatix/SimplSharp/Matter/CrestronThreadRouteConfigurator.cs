/*
 * Adds an IPv6 route by opening a secure shell session to the local controller with the given
 * credentials and running its route-add command with the prefix and the next hop.
 */
using System;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using Crestron.SimplSharp.Ssh;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Shared;

namespace Zenvatix.SimplSharp.Matter
{
    public class CrestronThreadRouteConfigurator : IThreadRouteConfigurator
    {
        /// <summary>
        /// Allows only letters, digits and the characters : . / % _ -, which covers address and
        /// prefix text such as fd00::/64 while keeping spaces and shell separators out of the
        /// command.
        /// </summary>
        private static readonly Regex SafeRouteArgument = new Regex("^[0-9A-Za-z:./%_-]+$");

        public CrestronThreadRouteConfigurator()
        {
        }

        public void AddIpv6Route(string prefix, string nextHop, string username, string password)
        {
            if (!IsSafeRouteArgument(prefix) || !IsSafeRouteArgument(nextHop))
                throw new ArgumentException("Invalid characters in route prefix or next hop");

            var methods = new AuthenticationMethod[]
            {
                new PasswordAuthenticationMethod(username, Encoding.UTF8.GetBytes(password))
            };

            using (var ssh = new SshClient(new ConnectionInfo(IPAddress.Loopback.ToString(), username, methods)))
            {
                ssh.Connect();
                var cmd = $"ipv6routeadd {prefix} {nextHop}";
                var output = ssh.RunCommand(cmd);
                // A refused route is logged, not thrown: the caller still connects, as the route
                // may already be in place.
                if (output.ExitStatus != 0)
                    Logger.Error(nameof(CrestronThreadRouteConfigurator), nameof(AddIpv6Route), "Route command failed with exit status " + output.ExitStatus + ": " + output.Error);
            }
        }

        private static bool IsSafeRouteArgument(string value)
        {
            // Null or empty values pass this check.
            return string.IsNullOrEmpty(value) || SafeRouteArgument.IsMatch(value);
        }
    }
}
