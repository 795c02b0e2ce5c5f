/*
 * Wire ids and values for the Fan Control cluster: the attribute and command ids, plus enums for
 * fan mode, mode sequence and airflow direction.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.FanControl
{
    public enum AirFlowDirection
    {
        Forward = 0x00,
        Reverse = 0x01,
    }

    /// <summary>
    /// The ids jump from 0x0006 to 0x000B; no attributes between them are listed.
    /// </summary>
    public enum FanControlAttribute : ushort
    {
        FanMode = 0x0000,
        FanModeSequence = 0x0001,
        PercentSetting = 0x0002,
        PercentCurrent = 0x0003,
        SpeedMax = 0x0004,
        SpeedSetting = 0x0005,
        SpeedCurrent = 0x0006,
        AirflowDirection = 0x000B,
    }

    public enum FanControlCommand : byte
    {
        Step = 0x00,
    }

    public enum FanMode
    {
        Off = 0x00,
        Low = 0x01,
        Medium = 0x02,
        High = 0x03,
        On = 0x04,
        Auto = 0x05,
        Smart = 0x06,
    }

    /// <summary>
    /// Each member names the ordered set of modes it lists, from OffLowMedHigh to OffHigh.
    /// </summary>
    public enum FanModeSequence
    {
        OffLowMedHigh = 0x00,
        OffLowHigh = 0x01,
        OffLowMedHighAuto = 0x02,
        OffLowHighAuto = 0x03,
        OffHighAuto = 0x04,
        OffHigh = 0x05,
    }
}
