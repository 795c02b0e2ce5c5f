/*
 * Exposes the run-mode cluster's callbacks to control programs. Each property stores the delegate
 * a program assigns and installs on the base cluster a wrapper, of the Zenvatix.Matter.Control
 * delegate type, that passes every argument through unchanged. Reading a property returns the
 * program's own delegate, never the wrapper. Assigning null clears the base callback, and a later
 * assignment replaces an earlier one rather than adding to it.
 */
namespace Zenvatix.SimplSharp.Matter {
  using Zenvatix.Matter.Control;
  using Zenvatix.Matter.Control.Clusters;
    
  using System.Net.NetworkInformation;
  using Crestron.SimplSharp;
  using Zenvatix.Matter.Control.Clusters.RvcRunMode;

  public class SimplRvcRunModeCluster : RvcRunModeCluster {

    public SimplRvcRunModeCluster() : base() { }

    /// <summary>
    /// Kept so each getter can hand back exactly what was assigned, since the base cluster only
    /// holds wrappers built around these delegates.
    /// </summary>
    private IntDisplayDelegate _commandEnumDisplay;
    private StringDisplayDelegate _commandResultDisplay;
    private IntDisplayDelegate _currentModeDisplay;
    private ModeDisplayDelegate _modesDisplay;
    private IntDisplayDelegate _onModeDisplay;
    private IntDisplayDelegate _startUpModeDisplay;

    #region CommandEnum Callback
    public IntDisplayDelegate CommandEnumDisplay{
        get => this._commandEnumDisplay;
        set {
            this._commandEnumDisplay = value;
            // The anonymous method captures this call's value, so every assignment builds a fresh
            // wrapper; wrapping a null value instead would throw NullReferenceException once the
            // base invoked it.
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

    #region CurrentMode Callback
    public IntDisplayDelegate CurrentModeDisplay{
        get => this._currentModeDisplay;
        set {
            this._currentModeDisplay = value;
            // A reported mode of 2 reaches the program as value(2), as the same ushort with no
            // conversion.
            this.CurrentModeCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region Modes Callback
    public ModeDisplayDelegate ModesDisplay{
        get => this._modesDisplay;
        set {
            this._modesDisplay = value;
            // Label and mode are forwarded as a pair in the same order, so (label, 3) from the
            // base arrives as value(label, 3).
            this.ModesCallback = value == null ? null : new Zenvatix.Matter.Control.Clusters.ModeBase.ModeDisplayDelegate(delegate(string label, ushort modesMode) { value(label, modesMode); });
        }
    }
    #endregion

    #region OnMode Callback
    public IntDisplayDelegate OnModeDisplay{
        get => this._onModeDisplay;
        set {
            this._onModeDisplay = value;
            this.OnModeCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region StartUpMode Callback
    public IntDisplayDelegate StartUpModeDisplay{
        get => this._startUpModeDisplay;
        set {
            this._startUpModeDisplay = value;
            this.StartUpModeCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

  }
}
