/*
 * Connects the wall-switch cluster's position readings, press events and command results to
 * delegates set by control programs. Value callbacks carry a single ushort, while the press,
 * release, multi-press and latch callbacks carry no data and only signal that the event happened.
 * Every setter follows the same two steps: remember the program's delegate for the getter, then
 * replace the base cluster's callback with a wrapper around it, or with null when cleared. The
 * getter therefore always returns the program's delegate and never the wrapper, and assigning a
 * handler discards any earlier one for that callback.
 */
namespace Zenvatix.SimplSharp.Matter {
  using Zenvatix.Matter.Control;
  using Zenvatix.Matter.Control.Clusters;
    
  using System.Net.NetworkInformation;
  using Crestron.SimplSharp;
  using Zenvatix.Matter.Control.Clusters.Switch;

  public class SimplSwitchCluster : SwitchCluster {

    public SimplSwitchCluster() : base() { }

    /// <summary>
    /// One field backs each public property; the base cluster's own callback properties hold only
    /// the wrappers.
    /// </summary>
    private IntDisplayDelegate _commandEnumDisplay;
    private StringDisplayDelegate _commandResultDisplay;
    private IntDisplayDelegate _currentPositionDisplay;
    private EventDisplayDelegate _initialPressEvent;
    private EventDisplayDelegate _longPressEvent;
    private EventDisplayDelegate _longReleaseEvent;
    private EventDisplayDelegate _multiPressComplete;
    private IntDisplayDelegate _multiPressMaxDisplay;
    private EventDisplayDelegate _multiPressOngoingEvent;
    private IntDisplayDelegate _numPositionDisplay;
    private EventDisplayDelegate _shortReleaseEvent;
    private EventDisplayDelegate _switchLatchedEvent;

    #region CommandEnum Callback
    public IntDisplayDelegate CommandEnumDisplay{
        get => this._commandEnumDisplay;
        set {
            this._commandEnumDisplay = value;
            // Setting the base callback to null on a null value avoids installing a wrapper that
            // would throw NullReferenceException when invoked.
            this.CommandEnumCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region CommandResult Callback
    public StringDisplayDelegate CommandResultDisplay{
        get => this._commandResultDisplay;
        set {
            this._commandResultDisplay = value;
            this.CommandResultCallback = value == null ? null : new Zenvatix.Matter.Control.StringDisplayDelegate(delegate(string text) { value(text); });
        }
    }
    #endregion

    #region CurrentPosition Callback
    public IntDisplayDelegate CurrentPositionDisplay{
        get => this._currentPositionDisplay;
        set {
            this._currentPositionDisplay = value;
            // With NumPositionDisplay reporting 3, the program can expect CurrentPositionDisplay
            // values such as 0, 1 or 2 passed through as plain ushorts.
            this.CurrentPositionCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region InitialPress Callback
    public EventDisplayDelegate InitialPressEvent{
        get => this._initialPressEvent;
        set {
            this._initialPressEvent = value;
            // Event wrappers take no arguments, so the program learns only that an initial press
            // occurred, not which position or how many presses.
            this.InitialPressEventCallback = value == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(delegate() { value(); });
        }
    }
    #endregion

    #region LongPress Callback
    public EventDisplayDelegate LongPressEvent{
        get => this._longPressEvent;
        set {
            this._longPressEvent = value;
            this.LongPressEventCallback = value == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(delegate() { value(); });
        }
    }
    #endregion

    #region LongRelease Callback
    public EventDisplayDelegate LongReleaseEvent{
        get => this._longReleaseEvent;
        set {
            this._longReleaseEvent = value;
            this.LongReleaseEventCallback = value == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(delegate() { value(); });
        }
    }
    #endregion

    #region MultiPressComplete Callback
    /// <summary>
    /// This property has no Event suffix, unlike its siblings, but it is wired the same way to
    /// MultiPressCompleteCallback.
    /// </summary>
    public EventDisplayDelegate MultiPressComplete{
        get => this._multiPressComplete;
        set {
            this._multiPressComplete = value;
            this.MultiPressCompleteCallback = value == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(delegate() { value(); });
        }
    }
    #endregion

    #region MultiPressMax Callback
    public IntDisplayDelegate MultiPressMaxDisplay{
        get => this._multiPressMaxDisplay;
        set {
            this._multiPressMaxDisplay = value;
            // The ushort limit is forwarded unchanged and is not applied anywhere in this class.
            this.MultiPressMaxCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region MultiPressOngoing Callback
    public EventDisplayDelegate MultiPressOngoingEvent{
        get => this._multiPressOngoingEvent;
        set {
            this._multiPressOngoingEvent = value;
            this.MultiPressOngoingEventCallback = value == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(delegate() { value(); });
        }
    }
    #endregion

    #region NumPosition Callback
    public IntDisplayDelegate NumPositionDisplay{
        get => this._numPositionDisplay;
        set {
            this._numPositionDisplay = value;
            this.NumPositionCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region ShortRelease Callback
    public EventDisplayDelegate ShortReleaseEvent{
        get => this._shortReleaseEvent;
        set {
            this._shortReleaseEvent = value;
            this.ShortReleaseEventCallback = value == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(delegate() { value(); });
        }
    }
    #endregion

    #region SwitchLatched Callback
    public EventDisplayDelegate SwitchLatchedEvent{
        get => this._switchLatchedEvent;
        set {
            this._switchLatchedEvent = value;
            // Only one latched handler exists at a time; assigning a second delegate replaces the
            // first one's wrapper in the base cluster.
            this.SwitchLatchedEventCallback = value == null ? null : new Zenvatix.Matter.Control.EventDisplayDelegate(delegate() { value(); });
        }
    }
    #endregion

  }
}
