/*
 * Numeric identifiers for the Boolean State Configuration cluster's attributes, commands and
 * events. Each enum is typed to the width in which its identifier is sent.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.BooleanStateConfiguration
{
    /// <summary>
    /// Attribute ids fit a ushort, while the event ids below are carried as uint.
    /// </summary>
    public enum BooleanConfigAttribute : ushort { CurrentSensitivityLevel = 0x00, SupportedSensitivityLevels = 0x01, DefaultSensitivityLevel = 0x02, AlarmsActive = 0x03, AlarmsSuppressed = 0x04, AlarmsEnabled = 0x05, AlarmsSupported = 0x06 }
    public enum BooleanConfigCommand : byte { SuppressAlarm = 0x00, EnableDisableAlarm = 0x01 }
    public enum BooleanConfigEvent : uint { AlarmsStateChanged = 0x00, SensorFault = 0x01 }
}
