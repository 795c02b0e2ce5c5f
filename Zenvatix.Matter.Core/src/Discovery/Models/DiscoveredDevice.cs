/*
 * Holds one device found over mDNS or Bluetooth as a mostly read-only record. Records are built
 * only through the nested Builder, whose Build checks the IP address and port for IP devices
 * before calling the private constructor. When both vendor and product IDs are nonzero, the
 * constructor fills DisplayName and MatterDeviceType from the public compliance ledger. It blocks
 * on an HTTP request the first time a vendor/product pair is seen and caches the answer in a
 * static map shared by all instances. Equality and hashing follow the transport: BLE devices
 * compare by discriminator, vendor and product, IP devices by discriminator and address, or by
 * address and port when neither has a discriminator.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using Zenvatix.Matter.Shared;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.DeviceInformation;
using Newtonsoft.Json.Linq;

namespace Zenvatix.Matter.Core.Discovery.Models
{
    /// <summary>
    /// Represents a discovered Matter device
    /// </summary>
    public class DiscoveredDevice
    {
        private const string MOD = "DiscoveredDevice";
        private const int HASH_PRIME_1 = 17;
        private const int HASH_PRIME_2 = 23;

        private const string LEDGER_MODEL_URL = "https://on.dcl.csa-iot.org/dcl/model/models/{0}/{1}";
        private const int LEDGER_TIMEOUT_SECONDS = 5;
        private const int LEDGER_RETRY_MINUTES = 10;

        /// <summary>
        /// Shared by every instance. The five-second timeout bounds how long each lookup request
        /// can hold up a constructor.
        /// </summary>
        private static readonly HttpClient Ledger = new HttpClient { Timeout = TimeSpan.FromSeconds(LEDGER_TIMEOUT_SECONDS) };
        /// <summary>
        /// Keyed by vendor in the upper 16 bits and product in the lower 16. Entries are never
        /// removed, only overwritten when a retry is due.
        /// </summary>
        private static readonly ConcurrentDictionary<uint, LedgerModel> LedgerModels = new ConcurrentDictionary<uint, LedgerModel>();

        public ushort Discriminator { get; }
        public ushort VendorId { get; }
        public ushort ProductId { get; }
        public string DeviceType { get; }
        public IPAddress IpAddress { get; }
        public string DeviceName { get; }
        public string DisplayName { get; private set; }
        public DeviceType? MatterDeviceType { get; private set; }
        public int Port { get; }
        public bool IsCommissioned { get; }
        public DateTime DiscoveredAt { get; }

        /// <summary>
        /// Gets the device ID (hex representation of discriminator)
        /// </summary>
        public string DeviceId => Discriminator > 0 ? Discriminator.ToString("X4") : "Unknown";

        public string? CommissioningMode { get; }
        public string? DeviceInstanceName { get; }
        public string? RotatingDeviceId { get; }
        public ushort PairingHint { get; }
        public ushort CommissioningWindow { get; }

        /// <summary>
        /// The session idle interval, in milliseconds - null when not known.
        /// </summary>
        public uint? SessionIdleIntervalMs { get; internal set; }

        /// <summary>
        /// The session active interval and active threshold, in milliseconds -
        /// null when not known.
        /// </summary>
        public uint? SessionActiveIntervalMs { get; internal set; }
        public uint? SessionActiveThresholdMs { get; internal set; }

        /// <summary>
        /// Thread and Wi-Fi network data as advertised.
        /// </summary>
        public string? ThreadNetworkData { get; }
        public string? WifiNetworkData { get; }

        /// <summary>
        /// How the device is reached: <see cref="CommissioningTransport.Ble"/> over
        /// Bluetooth, otherwise IP.
        /// </summary>
        public CommissioningTransport Transport { get; }

        /// <summary>
        /// The device's address as a 48-bit integer - zero unless Transport is Ble.
        /// </summary>
        public ulong BluetoothAddress { get; }

        /// <summary>
        /// Gets a value indicating whether this device is reached over Bluetooth rather than IP.
        /// </summary>
        public bool IsBluetooth => Transport == CommissioningTransport.Ble;

        private DiscoveredDevice(
            ushort discriminator, ushort vendorId, ushort productId, string deviceType,
            IPAddress ipAddress, string deviceName, int port, bool isCommissioned, DateTime discoveredAt,
            string? commissioningMode = null, string? deviceInstanceName = null,
            string? rotatingDeviceId = null, ushort pairingHint = 0, ushort commissioningWindow = 0,
            string? threadNetworkData = null, string? wifiNetworkData = null,
            CommissioningTransport transport = CommissioningTransport.Ip, ulong bluetoothAddress = 0)
        {
            Transport = transport;
            BluetoothAddress = bluetoothAddress;
            Discriminator = discriminator;
            VendorId = vendorId;
            ProductId = productId;
            DeviceType = deviceType ?? "Unknown Device Type";
            // A BLE device may keep a null IP address. For IP transport a null throws, repeating
            // the check Build already makes.
            IpAddress = transport == CommissioningTransport.Ble
                ? ipAddress
                : (ipAddress ?? throw new ArgumentNullException(nameof(ipAddress)));
            DeviceName = deviceName ?? "Unknown Device";
            Port = port;
            IsCommissioned = isCommissioned;
            DiscoveredAt = discoveredAt;
            CommissioningMode = commissioningMode;
            DeviceInstanceName = deviceInstanceName;
            RotatingDeviceId = rotatingDeviceId;
            PairingHint = pairingHint;
            CommissioningWindow = commissioningWindow;
            ThreadNetworkData = threadNetworkData;
            WifiNetworkData = wifiNetworkData;

            // Without a vendor and a product there is nothing to look up.
            if (VendorId != 0 && ProductId != 0)
            {
                // The lookup runs inside the constructor, so building a device with both IDs set
                // can wait on the network. With either ID zero, DisplayName and MatterDeviceType
                // stay null.
                ApplyLedgerModel();
            }
        }

        public override string ToString()
        {
            var stateString = IsCommissioned ? "Commissioned" : "Commissionable";
            var metadata = "";

            if (!string.IsNullOrEmpty(CommissioningMode))
            {
                metadata += $" [CM: {CommissioningMode}]";
            }

            if (!string.IsNullOrEmpty(DeviceInstanceName))
            {
                metadata += $" [DN: {DeviceInstanceName}]";
            }

            if (PairingHint > 0)
            {
                metadata += $" [PH: {PairingHint}]";
            }

            var address = IsBluetooth
                ? $"ble:{BluetoothAddress:X12}"
                : $"{IpAddress}:{Port}";
            return $"{DeviceName} ({DeviceType}) - {address} [{stateString}] [ID: {DeviceId}]{metadata}";
        }

        public override bool Equals(object? obj)
        {
            if (obj is DiscoveredDevice other)
            {
                // Devices on different transports are never equal, and a BLE comparison ignores IP
                // and port.
                if (Transport != other.Transport)
                    return false;
                if (IsBluetooth)
                    return Discriminator == other.Discriminator
                           && VendorId == other.VendorId && ProductId == other.ProductId;

                // Devices with a valid discriminator: identify by discriminator + IP address
                if (Discriminator == 0 && other.Discriminator == 0)
                {
                    // Devices without valid discriminator: fall back to IP + Port
                    return Equals(IpAddress, other.IpAddress) && Port == other.Port;
                }
                // When only one side has discriminator zero, this comparison is false. For
                // example, two IP devices at the same address with discriminators 0 and 0x0F00 are
                // different.
                return Discriminator == other.Discriminator && Equals(IpAddress, other.IpAddress);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Seeds with 17 and folds in each field by multiplying by 23. The arithmetic wraps on
            // overflow in C#'s default unchecked context.
            var hash = HASH_PRIME_1;
            hash = hash * HASH_PRIME_2 + Discriminator.GetHashCode();
            hash = hash * HASH_PRIME_2 + Transport.GetHashCode();
            // BLE hashes use the same fields as BLE equality, so equal BLE devices always hash
            // alike.
            if (IsBluetooth)
            {
                hash = hash * HASH_PRIME_2 + VendorId.GetHashCode();
                hash = hash * HASH_PRIME_2 + ProductId.GetHashCode();
                return hash;
            }
            // A null IP address contributes zero.
            hash = hash * HASH_PRIME_2 + (IpAddress?.GetHashCode() ?? 0);
            if (Discriminator == 0)
                hash = hash * HASH_PRIME_2 + Port.GetHashCode();
            return hash;
        }

        public static Builder Create() => new Builder();

        /// <summary>
        /// Names the device and types it from the DCL (Distributed Compliance
        /// Ledger). Results are cached per vendor/product pair; a failed lookup
        /// is tried again after <see cref="LEDGER_RETRY_MINUTES"/> minutes.
        /// </summary>
        private void ApplyLedgerModel()
        {
            // For example, vendor 0x1234 and product 0x0042 combine to the key 0x12340042, so each
            // pair has its own entry.
            var productId = ((uint)VendorId << 16) | ProductId;
            // A new lookup happens when the pair was never cached or its retry time has passed.
            // Entries for found or unlisted products keep RetryAfter at DateTime.MaxValue and are
            // never fetched again. Two devices built at once may both fetch, and the later store
            // wins.
            if (!LedgerModels.TryGetValue(productId, out var model) || DateTime.UtcNow >= model.RetryAfter)
            {
                model = LookUpLedgerModel(VendorId, ProductId);
                LedgerModels[productId] = model;
            }

            // Both may be null when a lookup failed or the product is unlisted. The device keeps
            // those nulls even after a later retry succeeds, since only new instances read the
            // cache.
            DisplayName = model.ProductLabel;
            MatterDeviceType = model.DeviceType;
        }

        private static LedgerModel LookUpLedgerModel(ushort vendorId, ushort productId)
        {
            try
            {
                var url = string.Format(LEDGER_MODEL_URL, vendorId, productId);
                // Blocks the calling thread on the request. ConfigureAwait(false) keeps the
                // continuation off the caller's synchronization context while it waits.
                using var response = Ledger.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
                // A 404 means the ledger has no such model. The empty result is cached with no
                // retry time.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return new LedgerModel();
                }

                // Any other non-success status throws and ends in the catch below, which schedules
                // a retry.
                response.EnsureSuccessStatusCode();

                var body = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Fields are read from the model object of the response. A missing object or field
                // yields null rather than an error, and any exception while reading or parsing is
                // caught below.
                var model = JObject.Parse(body)["model"];
                var typeId = (ushort?)model?["deviceTypeId"];
                return new LedgerModel
                {
                    ProductLabel = (string?)model?["productLabel"],
                    DeviceType = typeId.HasValue ? (DeviceType?)typeId.Value : null
                };
            }
            catch (Exception ex)
            {
                // GetBaseException reports the innermost exception's message.
                Logger.Info(MOD, "LookUpLedgerModel", "Could not look up product {0:X4}/{1:X4} on the ledger, trying again in {2} minutes: {3}",
                    vendorId, productId, LEDGER_RETRY_MINUTES, ex.GetBaseException().Message);
                // For example, a failure at 10:00 UTC yields a model with no label or type, which
                // is looked up again by the first device built at or after 10:10.
                return new LedgerModel { RetryAfter = DateTime.UtcNow.AddMinutes(LEDGER_RETRY_MINUTES) };
            }
        }

        /// <summary>
        /// What the DCL knows about one vendor/product pair.
        ///
        /// A model the ledger does not list is kept for good; one whose request
        /// failed is tried again once <see cref="RetryAfter"/> passes.
        /// </summary>
        private sealed class LedgerModel
        {
            public string? ProductLabel;
            public DeviceType? DeviceType;
            /// <summary>
            /// MaxValue marks an answer that is never refetched. Only the failure path sets a
            /// nearer time.
            /// </summary>
            public DateTime RetryAfter = DateTime.MaxValue;
        }

        /// <summary>
        /// Builder class for constructing DiscoveredDevice instances
        /// </summary>
        public class Builder
        {
            private ushort _discriminator;
            private ushort _vendorId;
            private ushort _productId;
            private string _deviceType;
            private IPAddress _ipAddress;
            private string _deviceName;
            /// <summary>
            /// This is the default port. BLE devices keep it, although ToString and BLE equality
            /// never use it.
            /// </summary>
            private int _port = 5540;
            private bool _isCommissioned;
            /// <summary>
            /// Taken when the builder is created, not when Build runs, so a builder held for a
            /// while stamps an earlier time unless WithDiscoveredAt is called.
            /// </summary>
            private DateTime _discoveredAt = DateTime.UtcNow;
            private string? _commissioningMode;
            private string? _deviceInstanceName;
            private string? _rotatingDeviceId;
            private ushort _pairingHint = 0;
            private ushort _commissioningWindow = 0;
            private string? _threadNetworkData;
            private string? _wifiNetworkData;
            private CommissioningTransport _transport = CommissioningTransport.Ip;
            private ulong _bluetoothAddress;

            public Builder WithDiscriminator(ushort discriminator)
            {
                _discriminator = discriminator;
                return this;
            }

            public Builder WithVendorId(ushort vendorId)
            {
                _vendorId = vendorId;
                return this;
            }

            public Builder WithProductId(ushort productId)
            {
                _productId = productId;
                return this;
            }

            public Builder WithDeviceType(string deviceType)
            {
                _deviceType = deviceType;
                return this;
            }

            public Builder WithIpAddress(IPAddress ipAddress)
            {
                _ipAddress = ipAddress;
                return this;
            }

            public Builder WithDeviceName(string deviceName)
            {
                _deviceName = deviceName;
                return this;
            }

            public Builder WithPort(int port)
            {
                _port = port;
                return this;
            }

            public Builder WithIsCommissioned(bool isCommissioned)
            {
                _isCommissioned = isCommissioned;
                return this;
            }

            public Builder WithDiscoveredAt(DateTime discoveredAt)
            {
                _discoveredAt = discoveredAt;
                return this;
            }

            public Builder WithCommissioningMode(string? commissioningMode)
            {
                _commissioningMode = commissioningMode;
                return this;
            }

            public Builder WithDeviceInstanceName(string? deviceInstanceName)
            {
                _deviceInstanceName = deviceInstanceName;
                return this;
            }

            public Builder WithRotatingDeviceId(string? rotatingDeviceId)
            {
                _rotatingDeviceId = rotatingDeviceId;
                return this;
            }

            public Builder WithPairingHint(ushort pairingHint)
            {
                _pairingHint = pairingHint;
                return this;
            }

            public Builder WithCommissioningWindow(ushort commissioningWindow)
            {
                _commissioningWindow = commissioningWindow;
                return this;
            }

            public Builder WithThreadNetworkData(string? threadNetworkData)
            {
                _threadNetworkData = threadNetworkData;
                return this;
            }

            public Builder WithWifiNetworkData(string? wifiNetworkData)
            {
                _wifiNetworkData = wifiNetworkData;
                return this;
            }

            /// <summary>
            /// Selects Bluetooth, and names the device's address - the 48-bit integer
            /// from the advertisement it was heard in.
            /// </summary>
            public Builder OverBluetooth(ulong bluetoothAddress)
            {
                // Once this is set, Build skips the IP address and port checks.
                _transport = CommissioningTransport.Ble;
                _bluetoothAddress = bluetoothAddress;
                return this;
            }

            /// <summary>
            /// Builds the DiscoveredDevice instance
            /// </summary>
            /// <returns>A new DiscoveredDevice instance</returns>
            public DiscoveredDevice Build()
            {
                // A BLE advertisement carries no IP address.
                if (_transport == CommissioningTransport.Ip)
                {
                    if (_ipAddress == null || _ipAddress.Equals(IPAddress.None) || _ipAddress.Equals(IPAddress.Any))
                    {
                        throw new ArgumentException("Valid IP address is required for device connectivity", nameof(_ipAddress));
                    }

                    // For example, port 0 or 70000 throws, while 1 and 65535 pass.
                    if (_port < 1 || _port > 65535)
                    {
                        throw new ArgumentException("Port must be between 1 and 65535", nameof(_port));
                    }
                }

                // The private constructor may then block on a ledger lookup when both vendor and
                // product IDs are nonzero.
                return new DiscoveredDevice(
                    _discriminator, _vendorId, _productId, _deviceType, _ipAddress, _deviceName,
                    _port, _isCommissioned, _discoveredAt, _commissioningMode, _deviceInstanceName,
                    _rotatingDeviceId, _pairingHint, _commissioningWindow, _threadNetworkData,
                    _wifiNetworkData, _transport, _bluetoothAddress);
            }
        }
    }
}
