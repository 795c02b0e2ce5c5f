/*
 * Holds a Matter mode cluster's current, start-up and on modes and sends its ChangeToMode command.
 * Modes are one-based here and zero-based in the command payload, converted with OFFSET. A
 * successful command updates CurrentMode and reports it through CurrentModeCallback.
 * AvailableModes collects mode names by index, and UpdateModes replays them to ModesCallback.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.ModeBase;

public class ModeBaseCluster : AMatterCluster
{
    /// <summary>
    /// Converts between the one-based mode numbers used here and the zero-based value placed in the
    /// command.
    /// </summary>
    protected const ushort OFFSET = 1;

    protected readonly ConcurrentDictionary<ushort, string> AvailableModes = new();

    private IntDisplayDelegate _callbackCurrentMode;

    private IntDisplayDelegate _callbackOnMode;

    private IntDisplayDelegate _callbackStartupMode;

    private ModeDisplayDelegate _callbackModes;

    private byte _currentMode;

    private byte _startUpMode;

    private byte _onMode;

    public IntDisplayDelegate OnModeCallback
    {
        get => _callbackOnMode;
        set => _callbackOnMode = value;
    }

    public IntDisplayDelegate CurrentModeCallback
    {
        get => _callbackCurrentMode;
        set => _callbackCurrentMode = value;
    }

    public IntDisplayDelegate StartUpModeCallback
    {
        get => _callbackStartupMode;
        set => _callbackStartupMode = value;
    }

    public ModeDisplayDelegate ModesCallback
    {
        get => _callbackModes;
        set => _callbackModes = value;
    }

    protected byte CurrentMode
    {
        get => _currentMode;
        set => _currentMode = value;
    }

    protected byte StartUpMode
    {
        get => _startUpMode;
        set => _startUpMode = value;
    }

    protected byte OnMode
    {
        get => _onMode;
        set => _onMode = value;
    }

    public async void ChangeToModeAsync(ushort newMode)
    {
        // Example: newMode 3 is sent as 2, and on success CurrentMode becomes 2 + OFFSET = 3. A
        // newMode of 0 wraps to 65535 and is sent as byte 255.
        newMode--;

        var tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
                  {
                      Children =
                      {
                          new TlvUnsignedInteger((byte)newMode,
                                                 new TlvTag(TagControl.ContextSpecific, 0))
                      }
                  };

        var message = await SingleParameterCommandRequest(0x00, tlv, "ChangeToMode", false).ConfigureAwait(false);

        var result = CheckStatusResponse("ChangeToMode", message);

        // CurrentMode and the callback change only on Success; any other status leaves them as
        // they were.
        if (result == StatusCode.Success)
        {
            CurrentMode = (byte)(newMode + OFFSET);
            BasicStatusReceiver(CurrentModeCallback, CurrentMode);
        }
    }

    protected void UpdateModes()
    {
        // Enumerating the ConcurrentDictionary takes no lock and follows no set key order.
        foreach (var availableMode in AvailableModes)
        {
            ModesCallback?.Invoke(availableMode.Value, availableMode.Key);
        }
    }

    protected void TryAddMode(string name, ushort index)
    {
        // For a duplicate index, the first name added is kept and later names are ignored.
        if (AvailableModes.ContainsKey(index))
        {
            return;
        }

        AvailableModes.TryAdd(index, name);
    }
}
