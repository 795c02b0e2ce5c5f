using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// The credentials of a network a device is commissioned onto: Wi-Fi or Thread.
  /// </summary>
  public abstract class ANetworkCredentials
  {
    /// <summary>
    /// The Network Commissioning feature the device must offer for these credentials.
    /// </summary>
    public abstract NetworkCommissioningFeature RequiredFeature { get; }

    public abstract string Description { get; }

    public abstract byte[] NetworkId { get; }

    /// <summary>
    /// Throws an ArgumentException when the credentials can't be sent.
    /// </summary>
    public abstract void Validate();
  }
}
