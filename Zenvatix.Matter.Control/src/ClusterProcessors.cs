/*
 * Declares the two contracts that carry decoded report data to cluster objects: an attribute
 * report as an attribute id with one TLV element, and an event report as an event id with a TLV
 * container. None of the marker interfaces below adds members; each inherits exactly one of the
 * two, so any object typed by one of them takes that kind of report.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace midaLio
{
    /// <summary>
    /// A cluster object that takes attribute reports.
    /// </summary>
    internal interface IAttributeReportProcessor
    {
        void ProcessData(ushort attribute, ATlvElement data);
    }

    /// <summary>
    /// A cluster object that takes event reports.
    /// </summary>
    internal interface IEventReportProcessor
    {
        /// <summary>
        /// Event ids are 32-bit, while attribute ids are 16-bit, and the event data always arrives
        /// as a container.
        /// </summary>
        void ProcessEvent(uint eventId, ATlvContainer data);
    }
}

namespace Zenvatix.Matter.Control
{
    internal interface IClusterDataProcessor : midaLio.IAttributeReportProcessor { }

    internal interface ICluster : midaLio.IAttributeReportProcessor { }

    internal interface IClusterAttribute : midaLio.IAttributeReportProcessor { }

    internal interface IClusterEvent : midaLio.IEventReportProcessor { }

    internal interface IMatterCluster : midaLio.IAttributeReportProcessor { }

    internal interface IMatterGenericCluster : midaLio.IAttributeReportProcessor { }

    internal interface IWindowCoveringCluster : midaLio.IAttributeReportProcessor { }
}

namespace Zenvatix.Matter.Control.Common.Interfaces.DeviceToControl
{
    internal interface IMatterDeviceAttribute : midaLio.IAttributeReportProcessor { }

    internal interface IMatterDeviceEvent : midaLio.IEventReportProcessor { }
}
