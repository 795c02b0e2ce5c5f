/*
 * Listens to a Bluetooth central's advertisements and lists each commissionable device once, keyed
 * by its discriminator, while a second map keeps the latest radio address heard for that
 * discriminator. The constructor subscribes at once, so advertisements are handled even before
 * StartAsync, which only begins scanning when a radio is present. Each advertisement updates the
 * address first, then builds and stores a device only if its discriminator is new, raising
 * DeviceDiscovered outside the lock. TryGetAddress and Forget both key on the device's
 * discriminator, and Dispose unsubscribes before stopping the scan.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenvatix.Matter.Shared;
using Zenvatix.Matter.Core.Ble;
using Zenvatix.Matter.Core.Discovery.Models;

namespace Zenvatix.Matter.Core.Discovery
{
    /// <summary>
    /// Passive BLE scan for COMMISSIONABLE Matter devices.
    ///
    /// A commissionable device advertises its discriminator in its advertisement
    /// service data, so the first advertisement is enough to list it. The address
    /// that advertisement came from is kept beside the device, keyed by its
    /// discriminator.
    /// </summary>
    public class BleDeviceScanner : IDisposable
    {
        private const string MOD = "Matter/BleDeviceScanner";

        private readonly IBleCentral _central;
        private readonly object _lockObject = new object();
        private readonly Dictionary<ushort, DiscoveredDevice> _byDiscriminator = new Dictionary<ushort, DiscoveredDevice>();
        /// <summary>
        /// Holds the address from the most recent advertisement per discriminator, while a stored
        /// device keeps the address from its first one. It is written before a device is built, so
        /// an entry can exist without a matching device when the build fails.
        /// </summary>
        private readonly Dictionary<ushort, ulong> _addresses = new Dictionary<ushort, ulong>();
        private bool _disposed;

        public event EventHandler<DiscoveredDevice>? DeviceDiscovered;

        public BleDeviceScanner(IBleCentral central)
        {
            _central = central ?? throw new ArgumentNullException(nameof(central));
            _central.AdvertisementReceived += OnAdvertisementReceived;
        }

        /// <summary>
        /// Every commissionable device heard from and not forgotten.
        /// </summary>
        public IEnumerable<DiscoveredDevice> Devices
        {
            get
            {
                lock (_lockObject)
                {
                    // Copies under the lock so callers can enumerate while advertisements keep
                    // arriving.
                    return new List<DiscoveredDevice>(_byDiscriminator.Values);
                }
            }
        }

        public bool IsScanning => _central.IsScanning;

        /// <summary>
        /// Begins scanning. False - with a log line - when there is no Bluetooth radio.
        /// </summary>
        public async Task<bool> StartAsync()
        {
            if (!await _central.IsRadioAvailableAsync().ConfigureAwait(false))
            {
                Logger.Info(MOD, "StartAsync", "No Bluetooth radio available; BLE discovery is disabled");
                return false;
            }

            await _central.StartScanAsync().ConfigureAwait(false);
            return true;
        }

        public void Stop()
        {
            _central.StopScan();
        }

        /// <summary>
        /// The device's address, from the latest advertisement it was heard in.
        /// Only BLE devices have one; anything else, or a BLE device never heard
        /// from, returns false.
        /// </summary>
        public bool TryGetAddress(DiscoveredDevice device, out ulong address)
        {
            address = 0;
            // IP devices carry no radio address. The lookup keys on the discriminator, so it
            // answers for whichever BLE device last advertised that discriminator.
            if (device == null || !device.IsBluetooth)
            {
                return false;
            }

            lock (_lockObject)
            {
                return _addresses.TryGetValue(device.Discriminator, out address);
            }
        }

        /// <summary>
        /// Drops a device and its address.
        /// </summary>
        public void Forget(DiscoveredDevice device)
        {
            if (device == null || !device.IsBluetooth)
            {
                return;
            }

            lock (_lockObject)
            {
                // Both maps are cleared together, so the next advertisement with this
                // discriminator counts as a new device and raises DeviceDiscovered again.
                _byDiscriminator.Remove(device.Discriminator);
                _addresses.Remove(device.Discriminator);
            }
        }

        private void OnAdvertisementReceived(object? sender, BleAdvertisementReceivedEventArgs args)
        {
            // Advertisements that don't parse as Matter service data, or that come from devices
            // not open for commissioning, are ignored without touching either map.
            if (!MatterBleAdvertisement.TryParse(args.ServiceData, out MatterBleAdvertisement advertisement)
                || !advertisement.IsCommissionable)
            {
                return;
            }

            bool isNewDevice;
            bool addressChanged;
            ulong known;
            lock (_lockObject)
            {
                // TryGetValue always runs before the comparison, so known is assigned even when no
                // entry existed, and a first sighting is never counted as a move.
                addressChanged = _addresses.TryGetValue(advertisement.Discriminator, out known)
                                 && known != args.DeviceAddress;
                _addresses[advertisement.Discriminator] = args.DeviceAddress;
                isNewDevice = !_byDiscriminator.ContainsKey(advertisement.Discriminator);
            }

            if (addressChanged)
            {
                // X12 prints the 48-bit address as twelve hex digits, and X3 prints a
                // discriminator of 3840 as 0xF00.
                Logger.Info(MOD, "OnAdvertisementReceived",
                    $"Discriminator 0x{advertisement.Discriminator:X3} moved from {known:X12} to {args.DeviceAddress:X12}");
            }

            if (!isNewDevice)
            {
                return;
            }

            DiscoveredDevice discovered;
            try
            {
                // The device is built outside the lock. A builder failure is logged and skipped,
                // leaving the recorded address in place.
                discovered = DiscoveredDevice.Create()
                    .WithDiscriminator(advertisement.Discriminator)
                    .WithVendorId(advertisement.VendorId)
                    .WithProductId(advertisement.ProductId)
                    .WithDeviceName($"Bluetooth device {advertisement.Discriminator:X3}")
                    .OverBluetooth(args.DeviceAddress)
                    .Build();
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, "OnAdvertisementReceived",
                    $"Could not build a device for discriminator 0x{advertisement.Discriminator:X3}: {ex.Message}");
                return;
            }

            lock (_lockObject)
            {
                // Re-checked because two advertisements for the same discriminator can both pass
                // the first check. Only the first to get here stores its device, so the event
                // fires once.
                if (_byDiscriminator.ContainsKey(advertisement.Discriminator))
                {
                    return;
                }

                _byDiscriminator[advertisement.Discriminator] = discovered;
            }

            Logger.Info(MOD, "OnAdvertisementReceived",
                $"Commissionable over BLE: discriminator 0x{advertisement.Discriminator:X3}, " +
                $"vendor 0x{advertisement.VendorId:X4}, product 0x{advertisement.ProductId:X4}");
            // Raised outside the lock so handlers may call back into Devices or TryGetAddress.
            DeviceDiscovered?.Invoke(this, discovered);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Unsubscribing first means no advertisement is handled after disposal. A failing
            // StopScan is only logged, and a second Dispose does nothing.
            _central.AdvertisementReceived -= OnAdvertisementReceived;
            try
            {
                _central.StopScan();
            }
            catch (Exception ex)
            {
                Logger.Debug(MOD, "Dispose", $"Error stopping the scan: {ex.Message}");
            }
        }
    }
}
