/*
 * Wi-Fi credentials kept as an SSID string and a passphrase string. They are converted to UTF-8
 * bytes on every access to NetworkId and PassphraseBytes, with null treated as empty. Validate
 * checks the encoded byte lengths, not the character counts, so multibyte characters use up the
 * limit faster.
 */
using System;

using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// Wi-Fi network credentials. Kept as strings; AddOrUpdateWiFiNetwork sends SSID then Credentials as octet
  /// strings, so UTF-8 encoding happens at the command boundary via NetworkId and PassphraseBytes.
  /// </summary>
  public class WiFiCredentials : ANetworkCredentials
  {
    private const int MAX_SSID_BYTES = 32;
    private const int MAX_PASSPHRASE_BYTES = 64;

    public string Ssid { get; }
    public string Passphrase { get; }

    public WiFiCredentials( string ssid, string passphrase )
    {
      Ssid = ssid;
      Passphrase = passphrase;
    }

    public override NetworkCommissioningFeature RequiredFeature { get { return NetworkCommissioningFeature.WiFiNetworkInterface; } }

    public override string Description { get { return $"Wi-Fi '{Ssid}'"; } }

    /// <summary>
    /// Also used by ConnectNetworkAsync to name the network to join.
    /// </summary>
    public override byte[] NetworkId { get { return System.Text.Encoding.UTF8.GetBytes(Ssid ?? String.Empty); } }

    public byte[] PassphraseBytes { get { return System.Text.Encoding.UTF8.GetBytes(Passphrase ?? String.Empty); } }

    public override void Validate()
    {
      // Only the SSID is required; a null or empty passphrase encodes to zero bytes and passes.
      if (String.IsNullOrEmpty(Ssid))
      {
        throw new ArgumentException("An SSID is required.");
      }
      // Example: 16 characters that each take 3 UTF-8 bytes make 48 bytes, which is over the
      // 32-byte limit.
      if (NetworkId.Length > MAX_SSID_BYTES)
      {
        throw new ArgumentException($"The SSID is {NetworkId.Length} bytes; the maximum is {MAX_SSID_BYTES}.");
      }
      if (PassphraseBytes.Length > MAX_PASSPHRASE_BYTES)
      {
        throw new ArgumentException($"The passphrase is {PassphraseBytes.Length} bytes; the maximum is {MAX_PASSPHRASE_BYTES}.");
      }
    }
  }
}
