using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace midaLio
{
    /// <summary>
    /// A cluster object that takes attribute reports.
    /// </summary>
    internal interface L
    {
        void ProcessData(ushort attribute, ATlvElement data);
    }

    /// <summary>
    /// A cluster object that takes event reports.
    /// </summary>
    internal interface M
    {
        void ProcessEvent(uint eventId, ATlvContainer data);
    }
}

namespace Zenvatix.Matter.Control
{
    internal interface IClusterDataProcessor : midaLio.L { }

    internal interface ICluster : midaLio.L { }

    internal interface IClusterAttribute : midaLio.L { }

    internal interface IClusterEvent : midaLio.M { }

    internal interface IMatterCluster : midaLio.L { }

    internal interface IMatterGenericCluster : midaLio.L { }

    internal interface IWindowCoveringCluster : midaLio.L { }
}

namespace Zenvatix.Matter.Control.Common.Interfaces.DeviceToControl
{
    internal interface IMatterDeviceAttribute : midaLio.L { }

    internal interface IMatterDeviceEvent : midaLio.M { }
}
