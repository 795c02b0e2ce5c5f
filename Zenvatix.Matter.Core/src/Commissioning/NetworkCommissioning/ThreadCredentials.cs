/*
 * Thread credentials built from raw operational-dataset bytes. Every derived value (Description,
 * NetworkId) and Validate re-parses those bytes with ThreadOperationalDataset.TryParse on each
 * access. Validate requires a non-empty dataset that parses and carries both an Extended PAN ID
 * and a network key. NetworkId supplies the Extended PAN ID that ConnectNetwork uses to name the
 * network.
 */
using System;

using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Commissioning.NetworkCommissioning
{
  /// <summary>
  /// Thread network credentials, held as the operational-dataset TLV bytes. The AddOrUpdateThreadNetwork command
  /// takes the whole dataset as one octet string.
  /// </summary>
  public class ThreadCredentials : ANetworkCredentials
  {
    /// <summary>
    /// The operational-dataset TLV bytes.
    /// </summary>
    public byte[] OperationalDataset { get; }

    /// <summary>
    /// The bytes are stored without checks; Validate is where they are checked.
    /// </summary>
    public ThreadCredentials( byte[] operationalDataset )
    {
      OperationalDataset = operationalDataset;
    }

    public override NetworkCommissioningFeature RequiredFeature { get { return NetworkCommissioningFeature.ThreadNetworkInterface; } }

    /// <summary>
    /// Falls back to plain "Thread network" when the dataset does not parse, so display never
    /// throws.
    /// </summary>
    public override string Description
    {
      get
      {
        ThreadOperationalDataset parsed;
        return ThreadOperationalDataset.TryParse(OperationalDataset, out parsed)
          ? $"Thread '{parsed.NetworkName}' (channel {parsed.Channel}, PAN {parsed.PanId:X4})"
          : "Thread network";
      }
    }

    /// <summary>
    /// The Extended PAN ID, read out of the dataset.
    /// </summary>
    public override byte[] NetworkId
    {
      // Throws instead of returning null when the dataset does not parse or lacks an Extended PAN
      // ID.
      get
      {
        ThreadOperationalDataset parsed;
        if (!ThreadOperationalDataset.TryParse(OperationalDataset, out parsed) || parsed.ExtendedPanId == null)
        {
          throw new InvalidOperationException("The Thread dataset does not contain an Extended PAN ID.");
        }
        return parsed.ExtendedPanId;
      }
    }

    public override void Validate()
    {
      // A null or empty dataset is rejected first, with its own message, before any parsing.
      if (OperationalDataset == null || OperationalDataset.Length == 0)
      {
        throw new ArgumentException("A Thread operational dataset is required.");
      }
      ThreadOperationalDataset parsed;
      if (!ThreadOperationalDataset.TryParse(OperationalDataset, out parsed))
      {
        throw new ArgumentException("The Thread operational dataset could not be parsed.");
      }
      if (parsed.ExtendedPanId == null)
      {
        throw new ArgumentException("The Thread operational dataset has no Extended PAN ID.");
      }
      // TryParse accepts a dataset without a network key, so this check is what makes the key
      // mandatory for commissioning.
      if (parsed.NetworkKey == null)
      {
        throw new ArgumentException("The Thread operational dataset has no network key.");
      }
    }
  }
}
