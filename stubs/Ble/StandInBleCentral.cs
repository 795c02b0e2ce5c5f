/*
 * Stands in for the host's BLE radio (IBleCentral): a scan reports one Matter device's advertisement
 * (service data per the Matter spec: opcode 0, discriminator with version, vendor id, product id,
 * flags), and connecting to it gives a StandInBlePeripheral that relays to the matter.js device
 * stand-in on the given UDP port.
 */
using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Ble;

namespace Zenvatix.Stubs.Ble
{
    public sealed class StandInBleCentral : IBleCentral
    {
        /// <summary>The stand-in device's radio address.</summary>
        public const ulong Address = 0x0A1B2C3D4E5F;

        private readonly int _port;
        private readonly ushort _discriminator;
        private readonly ushort _vendorId;
        private readonly ushort _productId;

        public StandInBleCentral(int port, ushort discriminator = 3840, ushort vendorId = 0xFFF1, ushort productId = 0x8000)
        {
            _port = port;
            _discriminator = discriminator;
            _vendorId = vendorId;
            _productId = productId;
        }

        public bool IsScanning { get; private set; }

        public event EventHandler<BleAdvertisementReceivedEventArgs>? AdvertisementReceived;

        public Task<bool> IsRadioAvailableAsync() => Task.FromResult(true);

        public Task StartScanAsync()
        {
            IsScanning = true;
            // Advertisement version 0 sits in the top four bits of the discriminator field.
            byte[] serviceData =
            {
                BleConstants.OPCODE_COMMISSIONABLE, (byte)_discriminator, (byte)(_discriminator >> 8),
                (byte)_vendorId, (byte)(_vendorId >> 8), (byte)_productId, (byte)(_productId >> 8), 0,
            };
            AdvertisementReceived?.Invoke(this, new BleAdvertisementReceivedEventArgs(Address, serviceData, -50));
            return Task.CompletedTask;
        }

        public void StopScan() => IsScanning = false;

        /// <summary>Null unless the address (or 0) and the discriminator (or none) are the stand-in's.</summary>
        public Task<IBlePeripheral?> ConnectAsync(ulong lastKnownAddress, int timeoutMs, ushort? discriminator = null)
        {
            bool ours = (lastKnownAddress == 0 || lastKnownAddress == Address) && (discriminator == null || discriminator == _discriminator);
            return Task.FromResult<IBlePeripheral?>(ours ? new StandInBlePeripheral(Address, _port) : null);
        }

        public void Dispose() => StopScan();
    }
}
