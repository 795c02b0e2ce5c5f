/*
 * Forwards the service-area cluster's readings and command results to control programs through one
 * settable delegate per value. Each setter records the program's delegate for its getter and sets
 * the matching base callback to a pass-through wrapper, or to null when the program clears it.
 * Because the base callback is assigned and not combined, only the most recent handler for each
 * value is ever called.
 */
namespace Zenvatix.SimplSharp.Matter {
  using Zenvatix.Matter.Control;
  using Zenvatix.Matter.Control.Clusters;
    
  using System.Net.NetworkInformation;
  using Crestron.SimplSharp;
  using Zenvatix.Matter.Control.Clusters.ServiceArea;

  public class SimplServiceAreaCluster : ServiceAreaCluster {

    public SimplServiceAreaCluster() : base() { }

    /// <summary>
    /// The getters return these exact instances; the base cluster sees only the wrappers created in
    /// the setters.
    /// </summary>
    private IntDisplayDelegate _commandEnumDisplay;
    private StringDisplayDelegate _commandResultDisplay;
    private IntDisplayDelegate _currentAreaDisplay;
    private IntDisplayDelegate _estimatedEndTimeDisplay;
    private AreaDisplayDelegate _supportedAreaDisplay;

    #region CommandEnum Callback
    public IntDisplayDelegate CommandEnumDisplay{
        get => this._commandEnumDisplay;
        set {
            this._commandEnumDisplay = value;
            // The null check keeps a cleared handler from leaving behind a wrapper that would call
            // a null delegate and throw.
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

    #region CurrentArea Callback
    public IntDisplayDelegate CurrentAreaDisplay{
        get => this._currentAreaDisplay;
        set {
            this._currentAreaDisplay = value;
            this.CurrentAreaCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region EstimatedEndTime Callback
    public IntDisplayDelegate EstimatedEndTimeDisplay{
        get => this._estimatedEndTimeDisplay;
        set {
            this._estimatedEndTimeDisplay = value;
            // The estimate arrives as a ushort and is passed on unchanged, so it is bounded to
            // 0–65535 on this path.
            this.EstimatedEndTimeCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region SupportedArea Callback
    public AreaDisplayDelegate SupportedAreaDisplay{
        get => this._supportedAreaDisplay;
        set {
            this._supportedAreaDisplay = value;
            // All three values are forwarded positionally, name first, then selection, then map;
            // reordering the parameters here would silently swap what the program receives.
            this.SupportedAreaCallback = value == null ? null : new Zenvatix.Matter.Control.Clusters.ServiceArea.AreaDisplayDelegate(delegate(string areaName, ushort areaSupportedSelection, ushort areaSupportedMap) { value(areaName, areaSupportedSelection, areaSupportedMap); });
        }
    }
    #endregion

  }
}
