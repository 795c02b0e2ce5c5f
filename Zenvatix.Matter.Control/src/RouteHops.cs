using System.Collections.Generic;
using Zenvatix.Matter.Control.Internal;

namespace Zenvatix.Matter.Control
{
    /// <summary>
    /// The hops a device is reached through.
    /// </summary>
    internal static class RouteHops
    {
        /// <summary>
        /// The first hop, which the route goes via.
        /// </summary>
        internal static T GetVia<T>(List<T> jumps)
        {
            return ListHelper.FirstOrDefaultItem(jumps);
        }
    }
}
