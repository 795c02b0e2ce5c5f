/*
 * Onboarding options. Discovery capabilities combine as bits, for example Ble | OnNetwork = 0x06,
 * while SetupFlow holds a single value from 0 to 2.
 */
using System;
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Utilities.Onboarding;

[Flags]
public enum DiscoveryCapability : byte
{
    None = 0x00,
    SoftAccessPoint = 0x01,
    Ble = 0x02,
    OnNetwork = 0x04,
    WiFiPublicActionFrame = 0x08,
    Nfc = 0x10,
    Thread = 0x20
}

public enum SetupFlow : byte
{
    Standard = 0,
    UserActionRequired = 1,
    Custom = 2
}
