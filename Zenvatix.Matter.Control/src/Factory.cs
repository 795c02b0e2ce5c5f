/*
 * Process-wide slots that host code assigns and library code reads back, plus a list helper.
 * Setters accept null, which clears a slot, so readers must expect null until the host sets one.
 */
using System;
using System.Collections.Generic;
using Zenvatix.Matter;
using System.Linq;

namespace Zenvatix.Matter.Control
{
    /// <summary>
    /// Available platform singletons for route configuration, attribute observation, and device address resolution.
    /// </summary>
    public static class MatterPlatform
    {
        private static ILicenceProvider licence;
        /// <summary>
        /// Licence is the only slot this class reads itself, through CreateDeviceLicence.
        /// </summary>
        public static ILicenceProvider Licence { get => licence; set => licence = value; }

        private static IThreadRouteConfigurator threadRouteConfigurator;
        private static IMatterAttributeObserver attributeObserver;
        private static IDeviceAddressResolver addressResolver;

        internal static IDeviceLicence CreateDeviceLicence()
        {
            // Yields null instead of throwing when no provider has been assigned.
            return Licence?.CreateDeviceLicence();
        }

        public static IThreadRouteConfigurator ThreadRouteConfigurator
        {
            get => threadRouteConfigurator;
            set => threadRouteConfigurator = value;
        }

        public static IMatterAttributeObserver AttributeObserver
        {
            get => attributeObserver;
            set => attributeObserver = value;
        }

        public static IDeviceAddressResolver AddressResolver
        {
            get => addressResolver;
            set => addressResolver = value;
        }
    }
}
namespace Zenvatix.Matter.Control.Internal
{
    internal static class ListHelper
    {
        internal static T FirstOrDefaultItem<T>(List<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException();
            }
            // An empty list yields default(T), e.g. 0 for int, which a caller cannot tell apart
            // from a stored first item of that value; a null list throws above.
            return (list.Count <= 0) ? default(T) : list[0];
        }
    }
}
