/*
 * Thermostat attribute and command ids, plus two enums in a second namespace that have no members.
 */
namespace Zenvatix.Matter.Control.Clusters.Temperature
{
    public enum ThermostatAttribute : ushort
    {
        LocalTemperature = 0x0000,
        OutdoorTemperature = 0x0001,
        AbsMinHeatSetpointLimit = 0x0003,
        AbsMaxHeatSetpointLimit = 0x0004,
        AbsMinCoolSetpointLimit = 0x0005,
        AbsMaxCoolSetpointLimit = 0x0006,
        OccupiedCoolSettingPoint = 0x0011,
        OccupiedHeatSettingPoint = 0x0012,
        ControlSequenceOfOperation = 0x001B,
        SystemMode = 0x001C,
    }

    public enum ThermostatCommand : byte
    {
        SetpointRaiseLower = 0x00,
    }
}

namespace Zenvatix.Matter.Control.Clusters.Thermostat
{
    /// <summary>
    /// An enum with no members still accepts any uint by cast, so a reported value can be held
    /// without a name.
    /// </summary>
    public enum ControlSequenceOfOperation : uint { }

    public enum SystemMode : uint { }
}
