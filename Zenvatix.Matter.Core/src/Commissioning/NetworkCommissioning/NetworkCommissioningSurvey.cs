/*
 * Holds what a survey of the device found: the parts list, which endpoints host Wi-Fi or Thread
 * Network Commissioning and their feature maps, network limits, configured networks, scan results
 * and any scan error. SupportsWiFi and SupportsThread depend only on whether an endpoint was
 * recorded, not on the stored feature-map bits.
 */
using System.Collections.Generic;

using Zenvatix.Matter.Core.Commissioning.DeviceInformation;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// What the device's endpoints and NetworkCommissioning cluster say it supports.
  /// </summary>
  public class NetworkCommissioningSurvey
  {
    public CommunicationType InferredCommunicationType { get; set; }
    public bool SupportsConcurrentConnection { get; set; }

    public List<int> PartsList { get; set; }

    /// <summary>
    /// Endpoint with a Wi-Fi Network Commissioning Feature Map, or null if the device exposes no such cluster.
    /// </summary>
    public byte? WiFiEndpoint { get; set; }
    public uint WiFiFeatureMap { get; set; }

    /// <summary>
    /// Endpoint with a Thread Network Commissioning Feature Map, or null if the device exposes no such cluster.
    /// </summary>
    public byte? ThreadEndpoint { get; set; }
    public uint ThreadFeatureMap { get; set; }

    public uint MaxNetworks { get; set; }
    public List<string> ConfiguredNetworks { get; set; }
    public List<WiFiScanResult> ScanResults { get; set; }

    public string ScanError { get; set; }

    public bool SupportsWiFi { get { return WiFiEndpoint != null; } }
    public bool SupportsThread { get { return ThreadEndpoint != null; } }
  }
}
