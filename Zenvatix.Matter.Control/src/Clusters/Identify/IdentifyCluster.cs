/*
 * Mirrors a device's identify attributes into two cached fields and their display callbacks, and
 * sends the identify and trigger-effect commands. Attribute reports enter through ProcessData,
 * which converts the TLV value, stores it and then passes the stored value to the matching
 * callback. Each command method wraps its arguments in a TLV structure tagged context 1. It sends
 * that structure through the base cluster's command request and hands the reply to
 * CheckStatusResponse. Neither command reads or writes the cached fields.
 */
using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.Identify;

public class IdentifyCluster : AMatterCluster, IClusterDataProcessor
{
    private ushort _time;

    private IntDisplayDelegate _callbackTime;

    private IntDisplayDelegate _callbackType;

    private IdentifyType _type;

    public IdentifyCluster()
    {
        Cluster = Cluster.Identify;
    }

    public IntDisplayDelegate IdentifyTimeCallback
    {
        get => _callbackTime;
        set => _callbackTime = value;
    }

    public IntDisplayDelegate IdentifyTypeCallback
    {
        get => _callbackType;
        set => _callbackType = value;
    }

    public void ProcessData(ushort attribute, ATlvElement data)
    {
        var result = (IdentifyAttribute)attribute;

        if (data == null)
        {
            return;
        }

        // Attribute ids without a case here are dropped without any error.
        switch (result)
        {
            case IdentifyAttribute.IdentifyTime:
                _time = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(IdentifyTimeCallback, _time);
                break;
            case IdentifyAttribute.IdentifyType:
                // The value is read as a ushort, cast to IdentifyType and then narrowed to a byte
                // for the callback, so a report of 0x0102 reaches the callback as 0x02.
                _type = (IdentifyType)TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(IdentifyTypeCallback, (byte)_type);
                break;
        }
    }

    /// <summary>
    /// Being async void, callers cannot await the send or see its outcome, and the reply is only
    /// checked inside. identifyTime goes out under context tag 0.
    /// </summary>
    public async void IdentifyCommandAsync(ushort identifyTime)
    {
        var tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
                  {
                      Children =
                      {
                          new TlvUnsignedInteger(identifyTime,
                                                 new TlvTag(TagControl.ContextSpecific, 0))
                      }
                  };

        var message = await SingleParameterCommandRequest(0x00, tlv, "IdentifyCommandAsync", false).ConfigureAwait(false);

        CheckStatusResponse("IdentifyCommandAsync", message);
    }
    
    public async void TriggerEffectCommandAsync(ushort effectId)
    {
        // effectId is narrowed to a byte before encoding, so only its low 8 bits go out (0x0101 is
        // sent as 1). The second field, under context tag 1, is always 0.
        var tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
                  {
                      Children =
                      {
                          new TlvUnsignedInteger((byte)effectId,
                                                 new TlvTag(TagControl.ContextSpecific, 0)),
                          new TlvUnsignedInteger(0,
                                                 new TlvTag(TagControl.ContextSpecific, 1))
                      }
                  };

        // Command id 0x40 selects trigger-effect here, while 0x00 in IdentifyCommandAsync selects
        // identify.
        var message = await SingleParameterCommandRequest(0x40, tlv, "TriggerEffectCommandAsync", false).ConfigureAwait(false);

        CheckStatusResponse("TriggerEffectCommandAsync", message);
    }
}
