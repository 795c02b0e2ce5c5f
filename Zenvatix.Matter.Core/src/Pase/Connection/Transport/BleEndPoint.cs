/*
 * Names a Bluetooth peripheral by its 64-bit device address so it can be passed wherever an
 * EndPoint is expected. Two endpoints are equal when their addresses match, and ToString prints
 * twelve uppercase hex digits, e.g. ble:00000000A1B2 for address 0xA1B2.
 */
using System.Net;
using System.Net.Sockets;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport
{
    /// <summary>
    /// Identifies the Bluetooth peripheral a BLE connection is attached to. Connectionless
    /// transports ignore it; the BTP transport needs it to open a link.
    /// </summary>
    public class BleEndPoint : EndPoint
    {
        public ulong DeviceAddress { get; }

        public override AddressFamily AddressFamily => AddressFamily.Unspecified;

        public BleEndPoint(ulong deviceAddress)
        {
            DeviceAddress = deviceAddress;
        }

        public override string ToString() => $"ble:{DeviceAddress:X12}";

        public override bool Equals(object? comparand)
        {
            return comparand is BleEndPoint ble && ble.DeviceAddress == DeviceAddress;
        }

        public override int GetHashCode() => DeviceAddress.GetHashCode();
    }
}
