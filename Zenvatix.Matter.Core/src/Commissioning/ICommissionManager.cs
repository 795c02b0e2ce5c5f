/*
 * Declares the onboarding entry points. A device can be reached by IP address and port with a
 * passcode, or over a BLE peripheral. Over BLE, a caller can either only install the operational
 * certificate, or run the full flow with network credentials and a resolver that finds the node
 * afterwards. Progress is reported as CommissioningStep values with a detail string.
 */
using Zenvatix.Matter.Core.Ble;
using Zenvatix.Matter.Core.Commissioning.DeviceInformation;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Commissioning;

public delegate Task<OperationalNode> OperationalNodeResolver(ulong nodeId, int timeoutMs);

public delegate void CommissioningProgress(CommissioningStep step, string detail);

/// <summary>
/// Complete and Failed sit at 100 and 101, apart from the working steps 1 to 9, so a value of 100
/// or more marks the end of a run.
/// </summary>
public enum CommissioningStep
{
    Connecting = 1,
    SecureSession = 2,
    DeviceInformation = 3,
    Attestation = 4,
    Credentials = 5,
    OperationalSession = 6,
    Finalising = 7,
    ReadingEndpoints = 8,
    AttestationWarning = 9,
    Complete = 100,
    Failed = 101
}

public enum CommissioningTransport
{
    Ip,
    Ble
}

public interface ICommissionManager : IDisposable
{
    Task<CommissionedDevice> CommissionDeviceAsync(IPAddress ipAddress, ushort port, string passcode);

    Task<BleCommissioningResult> InstallNocOverBleAsync(IBlePeripheral peripheral, string passcode);

    Task<CommissionedDevice> CommissionOverBleAsync(
        IBlePeripheral peripheral,
        string passcode,
        Commissioning.NetworkCommissioning.ANetworkCredentials credentials,
        OperationalNodeResolver resolver);
}
