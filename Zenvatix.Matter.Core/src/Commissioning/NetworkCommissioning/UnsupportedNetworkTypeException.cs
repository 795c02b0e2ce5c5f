/*
 * Reports that no Network Commissioning cluster supports the requested network type. It carries
 * the requested and supported feature flags, and its Supports* properties test bits in Supported.
 */
using System;

using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// The device exposes no NetworkCommissioning cluster supporting the requested network type.
  /// </summary>
  public class UnsupportedNetworkTypeException : Exception
  {
    public NetworkCommissioningFeature Requested { get; }
    public NetworkCommissioningFeature Supported { get; }

    public bool SupportsThread { get { return (Supported & NetworkCommissioningFeature.ThreadNetworkInterface) != 0; } }
    public bool SupportsWiFi { get { return (Supported & NetworkCommissioningFeature.WiFiNetworkInterface) != 0; } }

    public UnsupportedNetworkTypeException( NetworkCommissioningFeature requested, NetworkCommissioningFeature supported )
      : base(BuildMessage(requested, supported))
    {
      Requested = requested;
      Supported = supported;
    }

    private static string BuildMessage( NetworkCommissioningFeature requested, NetworkCommissioningFeature supported )
    {
      // A supported value of 0 means no network type was found at all, so the message says so
      // instead of listing a support set.
      if (supported == 0)
      {
        return $"The device exposes no NetworkCommissioning cluster supporting {requested}, and none for any other network type either";
      }
      return $"The device exposes no NetworkCommissioning cluster supporting {requested}; it supports {supported}";
    }
  }
}
