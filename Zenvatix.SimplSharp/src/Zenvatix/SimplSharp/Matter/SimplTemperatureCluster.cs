/*
 * Passes the temperature cluster's measured value, its minimum and maximum bounds, its tolerance,
 * and command results on to control programs. Each property's setter stores the program delegate
 * for reading back and points the corresponding base callback at a wrapper that forwards the
 * ushort or string unchanged. Clearing a property with null removes the base callback entirely
 * instead of wrapping a null delegate. Since callbacks are assigned, not combined, each value has
 * at most one program handler.
 */
namespace Zenvatix.SimplSharp.Matter {
  using Zenvatix.Matter.Control;
  using Zenvatix.Matter.Control.Clusters;
    
  using System.Net.NetworkInformation;
  using Crestron.SimplSharp;
  using Zenvatix.Matter.Control.Clusters.TemperatureMeasurement;

  public class SimplTemperatureCluster : TemperatureCluster {

    public SimplTemperatureCluster() : base() { }

    /// <summary>
    /// These fields are what the getters return; the wrappers given to the base cluster are
    /// separate delegate objects.
    /// </summary>
    private IntDisplayDelegate _commandEnumDisplay;
    private StringDisplayDelegate _commandResultDisplay;
    private IntDisplayDelegate _maxMeasuredDisplay;
    private IntDisplayDelegate _measuredDisplay;
    private IntDisplayDelegate _minMeasuredDisplay;
    private IntDisplayDelegate _toleranceDisplay;

    #region CommandEnum Callback
    public IntDisplayDelegate CommandEnumDisplay{
        get => this._commandEnumDisplay;
        set {
            this._commandEnumDisplay = value;
            // The anonymous method closes over this setter's value, so replacing the handler later
            // leaves the old wrapper unreferenced by the base.
            this.CommandEnumCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region CommandResult Callback
    public StringDisplayDelegate CommandResultDisplay{
        get => this._commandResultDisplay;
        set {
            this._commandResultDisplay = value;
            // Command results arrive as text and are forwarded unchanged, so an empty string
            // reaches the program as an empty string.
            this.CommandResultCallback = value == null ? null : new Zenvatix.Matter.Control.StringDisplayDelegate(delegate(string text) { value(text); });
        }
    }
    #endregion

    #region MaxMeasured Callback
    public IntDisplayDelegate MaxMeasuredDisplay{
        get => this._maxMeasuredDisplay;
        set {
            this._maxMeasuredDisplay = value;
            this.MaxMeasuredCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region Measured Callback
    public IntDisplayDelegate MeasuredDisplay{
        get => this._measuredDisplay;
        set {
            this._measuredDisplay = value;
            // A base report of 2150 is delivered as value(2150); no scaling or sign handling
            // happens in this class.
            this.MeasuredCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region MinMeasured Callback
    public IntDisplayDelegate MinMeasuredDisplay{
        get => this._minMeasuredDisplay;
        set {
            this._minMeasuredDisplay = value;
            // Min, max and measured values come through separate callbacks, so this class does not
            // check that a measured value lies between the reported bounds.
            this.MinMeasuredCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

    #region Tolerance Callback
    public IntDisplayDelegate ToleranceDisplay{
        get => this._toleranceDisplay;
        set {
            this._toleranceDisplay = value;
            // Tolerance is forwarded as delivered, under the same one-handler-per-callback rule as
            // the other values.
            this.ToleranceCallback = value == null ? null : new Zenvatix.Matter.Control.IntDisplayDelegate(delegate(ushort number) { value(number); });
        }
    }
    #endregion

  }
}
