/*
 * Runs the Network Commissioning cluster commands and attribute reads for one commissioning
 * session. LocateAsync must run first: it probes endpoint FeatureMaps and stores the chosen
 * Endpoint and FeatureMap, and every later command and read targets that Endpoint. The usual order
 * is AddOrUpdateNetworkAsync, which validates the credentials and dispatches to the Wi-Fi or
 * Thread command by type, then ConnectNetworkAsync. Each command response goes through
 * ThrowOnFailure, which turns a non-zero status into a NetworkCommissioningException. All
 * attribute reads share ReadAsync, and ReadFailureDetailAsync is a best-effort read that returns
 * text and never throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Commissioning.DeviceInformation;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// Sends the Network Commissioning cluster commands that give a device its Wi-Fi or Thread network credentials
  /// and have it join that network.
  /// </summary>
  public class NetworkCommissioningManager : ACommissioningManager
  {
    /// <summary>
    /// Module tag passed to every Logger call in this class.
    /// </summary>
    private const string MOD = "Matter/NetworkCommissioningManager";

    /// <summary>
    /// The global FeatureMap attribute, present on every cluster.
    /// </summary>
    private const uint FEATURE_MAP_ATTRIBUTE = 0xfffc;


    /// <summary>
    /// The endpoint hosting the Network Commissioning cluster, set by LocateAsync.
    /// </summary>
    public byte Endpoint { get; private set; }

    /// <summary>
    /// The cluster's FeatureMap. Zero until LocateAsync has run.
    /// </summary>
    public uint FeatureMap { get; private set; }

    /// <summary>
    /// True if the cluster supports Wi-Fi. Valid only after LocateAsync.
    /// </summary>
    public bool SupportsWiFi { get { return (FeatureMap & (uint)NetworkCommissioningFeature.WiFiNetworkInterface) != 0; } }

    /// <summary>
    /// True if the cluster supports Thread. Valid only after LocateAsync.
    /// </summary>
    public bool SupportsThread { get { return (FeatureMap & (uint)NetworkCommissioningFeature.ThreadNetworkInterface) != 0; } }


    /// <summary>
    /// Passes the session, exchange manager and connection to the base class; ReadAsync later reads
    /// them back as _sessionResult, _exchangeManager and _connection.
    /// </summary>
    public NetworkCommissioningManager( AResult sessionResult, ExchangeManager exchangeManager, IConnection connection ) : base(sessionResult, exchangeManager, connection) { }

    /// <summary>
    /// Finds the endpoint whose Network Commissioning cluster supports the required feature, trying endpoint 0 and
    /// then every endpoint in the device's PartsList, and confirming each one against the cluster's FeatureMap.
    /// </summary>
    public async Task<bool> LocateAsync( DeviceGeneralInformation generalInformation, NetworkCommissioningFeature required )
    {
      // Endpoint 0 is always probed first, even when PartsList is null or empty.
      var candidates = new List<int> { 0 };
      if (generalInformation != null && generalInformation.PartsList != null)
      {
        foreach (var part in generalInformation.PartsList)
        {
          // Removes duplicates while keeping order; for example, PartsList [1, 2, 1] gives
          // candidates [0, 1, 2], and [0, 3] gives [0, 3].
          if (!candidates.Contains(part))
          {
            candidates.Add(part);
          }
        }
      }

      foreach (var endpoint in candidates)
      {
        // A null result means there is no cluster or the read failed, and that endpoint is
        // skipped.
        var featureMap = await TryReadFeatureMapAsync(endpoint).ConfigureAwait(false);
        if (featureMap == null)
        {
          continue;
        }
        Logger.Debug(MOD, nameof(LocateAsync), $"Endpoint {endpoint} NetworkCommissioning feature map 0x{featureMap.Value:X8}");
        // Overlap of any bit is enough, and the first matching endpoint wins. Later endpoints are
        // not read.
        if ((featureMap.Value & (uint)required) != 0)
        {
          Endpoint = (byte)endpoint;
          FeatureMap = featureMap.Value;
          Logger.Info(MOD, nameof(LocateAsync), $"NetworkCommissioning for {required} is on endpoint {endpoint}");
          return true;
        }
      }
      // On failure, Endpoint and FeatureMap keep whatever values they had before.
      return false;
    }

    /// <summary>
    /// Registers the credentials on the device without connecting to the network.
    /// </summary>
    public async Task AddOrUpdateNetworkAsync( ANetworkCredentials credentials, ulong breadcrumb )
    {
      if (credentials == null)
      {
        throw new ArgumentNullException(nameof(credentials));
      }
      // Validation runs before any message is sent, so rejected credentials never reach the
      // device.
      credentials.Validate();

      // Dispatches on the concrete type; any other ANetworkCredentials subclass falls through to
      // the ArgumentException below.
      var wifi = credentials as WiFiCredentials;
      if (wifi != null)
      {
        await AddOrUpdateWiFiAsync(wifi, breadcrumb).ConfigureAwait(false);
        return;
      }
      var thread = credentials as ThreadCredentials;
      if (thread != null)
      {
        await AddOrUpdateThreadAsync(thread, breadcrumb).ConfigureAwait(false);
        return;
      }
      throw new ArgumentException($"Unsupported credentials type {credentials.GetType().Name}");
    }

    private async Task AddOrUpdateWiFiAsync( WiFiCredentials credentials, ulong breadcrumb )
    {
      // Command fields go in a context-1 structure: SSID bytes at tag 0, UTF-8 passphrase at tag 1
      // and the breadcrumb at tag 2.
      var fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) { Children = {
        new TlvOctetString(credentials.NetworkId,        new TlvTag(TagControl.ContextSpecific, 0)),   // SSID
        new TlvOctetString(credentials.PassphraseBytes,  new TlvTag(TagControl.ContextSpecific, 1)),   // Credentials
        new TlvUnsignedInteger(breadcrumb,               new TlvTag(TagControl.ContextSpecific, 2)),
      } };

      // Sends command 2 to the located Endpoint.
      var response = await InvokeAsync(Cluster.NetworkCommissioning, 2, fields, "AddOrUpdateWiFiNetwork", Endpoint, false).ConfigureAwait(false);
      // This response has no ErrorValue, so only the status and debug text are checked.
      ThrowOnFailure(response, "AddOrUpdateWiFiNetwork", false);
      Logger.Info(MOD, nameof(AddOrUpdateWiFiAsync), $"Added {credentials.Description}");
    }

    private async Task AddOrUpdateThreadAsync( ThreadCredentials credentials, ulong breadcrumb )
    {
      // The whole dataset goes as one octet string at tag 0, with the breadcrumb at tag 1.
      var fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) { Children = {
        new TlvOctetString(credentials.OperationalDataset, new TlvTag(TagControl.ContextSpecific, 0)),
        new TlvUnsignedInteger(breadcrumb,                 new TlvTag(TagControl.ContextSpecific, 1)),
      } };

      // Sends command 3 to the located Endpoint.
      var response = await InvokeAsync(Cluster.NetworkCommissioning, 3, fields, "AddOrUpdateThreadNetwork", Endpoint, false).ConfigureAwait(false);
      ThrowOnFailure(response, "AddOrUpdateThreadNetwork", false);
      Logger.Info(MOD, nameof(AddOrUpdateThreadAsync), $"Added {credentials.Description}");
    }

    /// <summary>
    /// Tells the device to join a network whose credentials have already been registered with
    /// AddOrUpdateNetworkAsync.
    /// </summary>
    public async Task ConnectNetworkAsync( ANetworkCredentials credentials, ulong breadcrumb )
    {
      // There is no null check or Validate here. For Thread, NetworkId is the Extended PAN ID and
      // throws InvalidOperationException before anything is sent if the dataset has none. For
      // Wi-Fi, it is the UTF-8 SSID.
      var fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) { Children = {
        new TlvOctetString(credentials.NetworkId, new TlvTag(TagControl.ContextSpecific, 0)),
        new TlvUnsignedInteger(breadcrumb,        new TlvTag(TagControl.ContextSpecific, 1)),
      } };

      // Sends command 6, which refers to the network by the same NetworkId used when it was added.
      var response = await InvokeAsync(Cluster.NetworkCommissioning, 6, fields, "ConnectNetwork", Endpoint, false).ConfigureAwait(false);
      // True makes ThrowOnFailure also pick up the ErrorValue at tag 2.
      ThrowOnFailure(response, "ConnectNetwork", true);
      Logger.Info(MOD, nameof(ConnectNetworkAsync), $"Device reports it joined {credentials.Description}");
    }

    /// <summary>
    /// Wi-Fi only. An empty SSID scans for every network.
    /// </summary>
    public async Task<List<WiFiScanResult>> ScanWiFiNetworksAsync( string ssid, ulong breadcrumb )
    {
      // Tag 0 (SSID) is left out for a null or empty ssid, while the breadcrumb at tag 1 is always
      // sent.
      var fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
      if (!String.IsNullOrEmpty(ssid))
      {
        fields.Children.Add(new TlvOctetString(System.Text.Encoding.UTF8.GetBytes(ssid), new TlvTag(TagControl.ContextSpecific, 0)));
      }
      fields.Children.Add(new TlvUnsignedInteger(breadcrumb, new TlvTag(TagControl.ContextSpecific, 1)));

      // Sends command 0.
      var response = await InvokeAsync(Cluster.NetworkCommissioning, 0, fields, "ScanNetworks", Endpoint, false).ConfigureAwait(false);
      ThrowOnFailure(response, "ScanNetworks", false);

      var results = new List<WiFiScanResult>();
      // The Wi-Fi results are expected at tag 2. If they are missing or not a container, the
      // result is an empty list, not an error.
      var wifiResults = response.GetTlvElement(2) as ATlvContainer;
      if (wifiResults == null)
      {
        return results;
      }
      foreach (var entry in wifiResults.Children)
      {
        var item = entry as ATlvContainer;
        if (item == null)
        {
          // Entries that are not containers are skipped silently.
          continue;
        }
        // Each field is read by tag through TlvSafeReader: security at 0, SSID at 1, channel at 3,
        // band at 4 and RSSI at 5. An SSID that cannot be decoded becomes "(unreadable)".
        results.Add(new WiFiScanResult
        {
          Ssid     = TlvSafeReader.TryReadUtf8FromOctetString(item, 1, "(unreadable)"),
          Channel  = TlvSafeReader.TryReadUshort(item, 3),
          Band     = TlvSafeReader.TryReadByte(item, 4),
          Rssi     = TlvSafeReader.TryReadSignedByte(item, 5),
          Security = TlvSafeReader.TryReadByte(item, 0),
        });
      }
      return results;
    }

    public async Task<uint> ReadMaxNetworksAsync()
    {
      // Reads attribute 0 on the located Endpoint as an unsigned integer.
      var data = await ReadAsync(Endpoint, 0).ConfigureAwait(false);
      return TlvConverter.ConvertToUint(data.Data);
    }

    public async Task<List<string>> ReadConfiguredNetworksAsync()
    {
      var networks = new List<string>();
      // Reads attribute 1, a list in which each entry holds the network ID bytes at tag 0 and a
      // connected flag at tag 1.
      var data = await ReadAsync(Endpoint, 1).ConfigureAwait(false);
      var list = data.Data as ATlvContainer;
      if (list == null)
      {
        return networks;
      }
      foreach (var entry in list.Children)
      {
        var network = entry as ATlvContainer;
        if (network == null)
        {
          continue;
        }
        byte[] networkId = null;
        // A conversion failure is swallowed, so one bad entry still yields a line, not an
        // exception.
        try
        {
          networkId = TlvConverter.ConvertToByteArray(network.GetTlvElement(0));
        }
        catch (Exception)
        {
        }
        bool connected = false;
        try
        {
          connected = TlvConverter.ConvertToBool(network.GetTlvElement(1));
        }
        catch (Exception)
        {
        }
        // Formats the network ID as hex followed by its UTF-8 reading; for example, bytes 41 42
        // give "4142 (AB)".
        var described = networkId == null ? "(unreadable)" : BitConverter.ToString(networkId).Replace("-", "") + " (" + System.Text.Encoding.UTF8.GetString(networkId) + ")";
        networks.Add($"{described} connected={connected}");
      }
      return networks;
    }

    /// <summary>
    /// Best-effort - reads LastNetworkingStatus and LastConnectErrorValue, used to explain a failed ConnectNetwork.
    /// </summary>
    public async Task<string> ReadFailureDetailAsync()
    {
      try
      {
        // Reads attribute 5 and then attribute 7 in one try block. Any failure in either read or
        // conversion becomes the returned message.
        var status = await ReadAsync(Endpoint, 5).ConfigureAwait(false);
        var error  = await ReadAsync(Endpoint, 7).ConfigureAwait(false);
        // The status is cut to a byte before the enum cast, matching the cast in ThrowOnFailure.
        var lastStatus = (NetworkCommissioningStatus)(byte)TlvConverter.ConvertToUint(status.Data);
        return $"LastNetworkingStatus {lastStatus}, LastConnectErrorValue {TlvConverter.ConvertToInt(error.Data)}";
      }
      catch (Exception ex)
      {
        return $"could not read the failure detail: {ex.Message}";
      }
    }

    private async Task<uint?> TryReadFeatureMapAsync( int endpoint )
    {
      try
      {
        var data = await ReadAsync(endpoint, FEATURE_MAP_ATTRIBUTE).ConfigureAwait(false);
        // A status response means the endpoint answered with a status code instead of data. That
        // code is logged and the endpoint is treated as having no cluster.
        if (data.IsStatusResponse)
        {
          Logger.Debug(MOD, nameof(TryReadFeatureMapAsync), $"Endpoint {endpoint} has no NetworkCommissioning cluster (status 0x{TlvConverter.ConvertToUint(data.Data):X2})");
          return null;
        }
        return TlvConverter.ConvertToUint(data.Data);
      }
      catch (Exception ex)
      {
        // A failed read on an endpoint without the cluster is expected and does not abort the search.
        Logger.Debug(MOD, nameof(TryReadFeatureMapAsync), $"Endpoint {endpoint} has no readable NetworkCommissioning feature map: {ex.Message}");
        return null;
      }
    }

    /// <summary>
    /// Every attribute read in this class goes through here, always with the NetworkCommissioning
    /// cluster.
    /// </summary>
    private async Task<ReportDataMessage> ReadAsync( int endpoint, uint attribute )
    {
      return await MessageSender.SendStandardReadRequestAsync(_sessionResult, _exchangeManager, _connection, endpoint, Cluster.NetworkCommissioning, attribute, false).ConfigureAwait(false);
    }

    /// <summary>
    /// Throws NetworkCommissioningException on a non-zero NetworkingStatus, carrying the DebugText and, where the
    /// response has one, the ErrorValue.
    /// </summary>
    private static void ThrowOnFailure( ATlvContainer response, string label, bool hasErrorValue )
    {
      // NetworkingStatus sits at tag 0, and 0 means success, so the method returns without reading
      // anything else.
      var status = TlvConverter.ConvertToUint(response.GetTlvElement(0));
      if (status == 0)
      {
        return;
      }
      // The debug text at tag 1 is read leniently and may be empty.
      var debugText = TlvSafeReader.TryReadString(response, 1);
      int? errorValue = null;
      if (hasErrorValue)
      {
        // Any failure while reading the ErrorValue is swallowed, so the exception still reports
        // the status and debug text.
        try
        {
          var element = response.GetTlvElement(2);
          if (element != null)
          {
            errorValue = TlvConverter.ConvertToInt(element);
          }
        }
        catch (Exception)
        {
        }
      }
      throw new NetworkCommissioningException((NetworkCommissioningStatus)(byte)status, label, debugText, errorValue);
    }
  }
}
