/*
 * Tracks a device's level attributes and sends move-to-level commands. Levels pass through
 * SafeDataConversions.ScaleValue with 65535 on the caller's side and _maxValue on the device's
 * side. ProcessData stores each report and fires its callback. Because CurrentLevel is scaled with
 * _maxValue, a MaxLevel report received earlier changes how later current levels are reported.
 * MoveToLevelCommandAsync scales the caller's level the other way and sends it. On success it
 * updates _current and reports the caller's level to the current-level callback.
 */
using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.LevelControl;

public class LevelControlCluster : AMatterCluster, IClusterDataProcessor
{
    private byte _current;

    private IntDisplayDelegate _callbackCurrent;

    private IntDisplayDelegate _callbackMax;

    private IntDisplayDelegate _callbackMin;

    private IntDisplayDelegate _callbackTime;

    /// <summary>
    /// Starts at 254 so scaling works before any MaxLevel report. A reported 0 is stored, but 254
    /// is used in its place wherever scaling happens.
    /// </summary>
    private byte _maxValue = 254;

    private byte _minValue;

    private ushort _remainingTime;

    public LevelControlCluster()
    {
        Cluster = Cluster.LevelControl;
    }

    public IntDisplayDelegate CurrentLevelCallback
    {
        get => _callbackCurrent;
        set => _callbackCurrent = value;
    }

    public IntDisplayDelegate RemainingTimeCallback
    {
        get => _callbackTime;
        set => _callbackTime = value;
    }

    public IntDisplayDelegate MinLevelCallback
    {
        get => _callbackMin;
        set => _callbackMin = value;
    }

    public IntDisplayDelegate MaxLevelCallback
    {
        get => _callbackMax;
        set => _callbackMax = value;
    }

    public void ProcessData(ushort attribute, ATlvElement data)
    {
        if (data == null)
        {
            return;
        }

        var result = (LevelControlAttribute)attribute;

        switch (result)
        {
            case LevelControlAttribute.CurrentLevel:
                // The device level is narrowed to a byte, so a value of 300 would be kept as 44.
                _current = (byte)TlvConverter.ConvertToUshort(data);

                // Only the current level is scaled, with _maxValue as the source limit and 65535
                // as the target. The callback gets the scaled result, not _current, while min and
                // max reach their callbacks unscaled.
                var current = SafeDataConversions.ScaleValue(_current, _maxValue != 0 ? _maxValue : (ushort)254, 65535);
                BasicStatusReceiver(CurrentLevelCallback, current);

                break;
            case LevelControlAttribute.RemainingTime:
                _remainingTime = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(RemainingTimeCallback, _remainingTime);

                break;
            case LevelControlAttribute.MinLevel:
                _minValue = (byte)TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(MinLevelCallback, _minValue);

                break;
            case LevelControlAttribute.MaxLevel:
                // A new max affects only later CurrentLevel reports and commands, and the current
                // value already reported is not rescaled.
                _maxValue = (byte)TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(MaxLevelCallback, _maxValue);

                break;
        }
    }

    public async void MoveToLevelCommandAsync(ushort level, ushort transitionTime, ushort withOnOff)
    {
        // When the awaited DelayCommand result is true, the method returns before building or
        // sending anything.
        if (await CommandHelper.DelayCommand().ConfigureAwait(false))
        {
            return;
        }

        // Uses the same two limits as ProcessData in reverse order, turning the caller's level
        // into a device level.
        var value = SafeDataConversions.ScaleValue(level, 65535, _maxValue != 0 ? _maxValue : (ushort)254);

        // Fields 2 and 3 are always sent as 0.
        var tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
                  {
                      Children =
                      {
                          new TlvUnsignedInteger(value,
                                                 new TlvTag(TagControl.ContextSpecific, 0)),
                          new TlvUnsignedInteger(transitionTime,
                                                 new TlvTag(TagControl.ContextSpecific, 1)),
                          new TlvUnsignedInteger(0,
                                                 new TlvTag(TagControl.ContextSpecific, 2)),
                          new TlvUnsignedInteger(0,
                                                 new TlvTag(TagControl.ContextSpecific, 3))
                      }
                  };

        // Only exactly 1 selects the with-on/off variant. A value of 0, 2 or anything else sends
        // plain MoveToLevel.
        var command = withOnOff == 1
                                                ? // this value is a boolean so convert from uint to boolean
                                                LevelControlCommand.MoveToLevelWithOnOff
                                                : LevelControlCommand.MoveToLevel;

        // The chosen command enum is narrowed to a byte and used as the command id.
        var message = await SingleParameterCommandRequest((byte)command, tlv, "MoveToLevelCommandAsync", false).ConfigureAwait(false);

        var result = CheckStatusResponse("MoveToLevelCommandAsync", message);

        // Local state changes only on Success, so any other status leaves _current and the
        // callback as they were.
        if (result == StatusCode.Success)
        {
            // _current receives the scaled device level while the callback receives the caller's
            // unscaled level. That is the same scale the callback gets from CurrentLevel reports.
            _current = (byte)SafeDataConversions.ScaleValue(level, 65535, _maxValue != 0 ? _maxValue : (ushort)254);
            BasicStatusReceiver(CurrentLevelCallback, level);
        }
    }
}
