/*
 * Forwards the thermostat cluster's setpoints, limits, temperatures, operating modes and command
 * results to delegates set by control programs. All numeric values travel as ushort and string
 * results as text, and none are converted, scaled or checked on the way through. Each setter first
 * stores the program's delegate so the getter can return it, then replaces the base callback with
 * a wrapper that calls that delegate, or with null when the program clears it. Assigning a
 * callback again discards the previous handler, so each value has exactly one receiver or none.
 */
namespace Zenvatix.SimplSharp.Matter {
  using Zenvatix.Matter.Control;
  using Zenvatix.Matter.Control.Clusters;
    
  using System.Net.NetworkInformation;
  using Crestron.SimplSharp;
  using Zenvatix.Matter.Control.Clusters.Temperature;

  public class SimplThermostatCluster : ThermostatCluster {

    public SimplThermostatCluster() : base() { }

    /// <summary>
    /// The four absolute-limit fields, like the rest, are returned by the getters exactly as
    /// assigned and never reach the base cluster directly.
    /// </summary>
    private IntDisplayDelegate _absMaxCoolDisplay;
    private IntDisplayDelegate _absMaxHeatDisplay;
    private IntDisplayDelegate _absMinCoolDisplay;
    private IntDisplayDelegate _absMinHeatDisplay;
    private IntDisplayDelegate _commandEnumDisplay;
    private StringDisplayDelegate _commandResultDisplay;
    private IntDisplayDelegate _controlSequenceOfOperationDisplay;
    private IntDisplayDelegate _localTempDisplay;
    private IntDisplayDelegate _occupiedCoolSettingPointDisplay;
    private IntDisplayDelegate _occupiedHeatSettingPointDisplay;
    private IntDisplayDelegate _outdoorTempDisplay;
    private IntDisplayDelegate _systemModeDisplay;

    #region AbsMaxCool Callback
    public IntDisplayDelegate AbsMaxCoolDisplay{
        get => this._absMaxCoolDisplay;
        set {
            this._absMaxCoolDisplay = value;
            // The null test keeps a cleared handler from leaving a wrapper that would throw
            // NullReferenceException when the base reported a limit.
            this.AbsMaxCoolCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region AbsMaxHeat Callback
    public IntDisplayDelegate AbsMaxHeatDisplay{
        get => this._absMaxHeatDisplay;
        set {
            this._absMaxHeatDisplay = value;
            this.AbsMaxHeatCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region AbsMinCool Callback
    public IntDisplayDelegate AbsMinCoolDisplay{
        get => this._absMinCoolDisplay;
        set {
            this._absMinCoolDisplay = value;
            // Heat and cool limits arrive on separate callbacks, and this class makes no check
            // that a minimum stays below its maximum.
            this.AbsMinCoolCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region AbsMinHeat Callback
    public IntDisplayDelegate AbsMinHeatDisplay{
        get => this._absMinHeatDisplay;
        set {
            this._absMinHeatDisplay = value;
            this.AbsMinHeatCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region CommandEnum Callback
    public IntDisplayDelegate CommandEnumDisplay{
        get => this._commandEnumDisplay;
        set {
            this._commandEnumDisplay = value;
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

    #region ControlSequenceOfOperation Callback
    public IntDisplayDelegate ControlSequenceOfOperationDisplay{
        get => this._controlSequenceOfOperationDisplay;
        set {
            this._controlSequenceOfOperationDisplay = value;
            // The sequence value is forwarded as a raw ushort, so the program receives the same
            // number the base reports.
            this.ControlSequenceOfOperationCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region LocalTemp Callback
    public IntDisplayDelegate LocalTempDisplay{
        get => this._localTempDisplay;
        set {
            this._localTempDisplay = value;
            // Local and outdoor temperatures use separate callbacks, so a program can subscribe to
            // one without the other.
            this.LocalTempCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region OccupiedCoolSettingPoint Callback
    public IntDisplayDelegate OccupiedCoolSettingPointDisplay{
        get => this._occupiedCoolSettingPointDisplay;
        set {
            this._occupiedCoolSettingPointDisplay = value;
            // A base report of 2600 for the cooling setpoint arrives as value(2600), the same
            // ushort with no unit conversion.
            this.OccupiedCoolSettingPointCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region OccupiedHeatSettingPoint Callback
    public IntDisplayDelegate OccupiedHeatSettingPointDisplay{
        get => this._occupiedHeatSettingPointDisplay;
        set {
            this._occupiedHeatSettingPointDisplay = value;
            // Heating and cooling setpoints are independent callbacks, and no relationship between
            // them is enforced in this class.
            this.OccupiedHeatSettingPointCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region OutdoorTemp Callback
    public IntDisplayDelegate OutdoorTempDisplay{
        get => this._outdoorTempDisplay;
        set {
            this._outdoorTempDisplay = value;
            // Clearing this property with null removes the base callback outright instead of
            // leaving a wrapper behind.
            this.OutdoorTempCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region SystemMode Callback
    public IntDisplayDelegate SystemModeDisplay{
        get => this._systemModeDisplay;
        set {
            this._systemModeDisplay = value;
            // The system mode is passed on as its ushort code, leaving its meaning to the
            // receiving program.
            this.SystemModeCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

  }
}
