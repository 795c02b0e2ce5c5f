/*
 * Holds one Wi-Fi scan entry; ScanWiFiNetworksAsync fills each field from its tag in the
 * ScanNetworks response.
 */
namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// One entry from the cluster's Wi-Fi scan results.
  /// </summary>
  public class WiFiScanResult
  {
    public string Ssid { get; set; }
    public ushort Channel { get; set; }
    public byte Band { get; set; }
    public int Rssi { get; set; }
    public byte Security { get; set; }

    public override string ToString()
    {
      return $"{Ssid} channel {Channel} band {Band} rssi {Rssi} security 0x{Security:X2}";
    }
  }
}
