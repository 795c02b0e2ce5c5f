/*
 * Keeps the last reported illuminance measurement attributes and forwards each new value to its
 * display callback. ProcessData is the only entry point and no commands are sent. It ignores a
 * null element and maps the attribute id to one of five cached ushort fields. It then converts the
 * TLV payload, stores it and calls BasicStatusReceiver with the stored value.
 */
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.IlluminanceMeasurement;

public class IlluminanceMeasurementCluster : AMatterCluster, IClusterDataProcessor
{
    /// <summary>
    /// Each cached field stays 0 until its first report arrives. The class reads it back only to
    /// pass it to its own callback.
    /// </summary>
    private ushort _measuredValue;

    private IntDisplayDelegate _callbackMax;

    private IntDisplayDelegate _callbackMeasured;

    private ushort _maxMeasuredValue;

    private IntDisplayDelegate _callbackMin;

    private IntDisplayDelegate _callbackTolerance;

    private IntDisplayDelegate _callbackLightSensorType;

    private ushort _minMeasuredValue;

    private ushort _tolerance;

    private ushort _lightSensorType;

    public IlluminanceMeasurementCluster()
    {
        Cluster = Cluster.IlluminanceMeasurement;
    }

    public IntDisplayDelegate MeasuredValueCallback
    {
        get => _callbackMeasured;
        set => _callbackMeasured = value;
    }

    public IntDisplayDelegate MinMeasuredValueCallback
    {
        get => _callbackMin;
        set => _callbackMin = value;
    }

    public IntDisplayDelegate MaxMeasuredValueCallback
    {
        get => _callbackMax;
        set => _callbackMax = value;
    }

    public IntDisplayDelegate ToleranceCallback
    {
        get => _callbackTolerance;
        set => _callbackTolerance = value;
    }

    public IntDisplayDelegate LightSensorTypeCallback
    {
        get => _callbackLightSensorType;
        set => _callbackLightSensorType = value;
    }

    public void ProcessData(ushort attribute, ATlvElement data)
    {
        // A null element leaves every field and callback untouched.
        if (data == null)
        {
            return;
        }

        var result = (IlluminanceAttribute)attribute;

        // Every case converts to ushort, and ids outside the five cases fall through with no
        // error. Min, max and measured values are stored independently, so a measured value
        // outside the reported min and max is still stored and passed on unchanged.
        switch (result)
        {
            case IlluminanceAttribute.MeasuredValue:
                _measuredValue = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(MeasuredValueCallback, _measuredValue);

                break;
            case IlluminanceAttribute.MinMeasuredValue:
                _minMeasuredValue = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(MinMeasuredValueCallback, _minMeasuredValue);

                break;
            case IlluminanceAttribute.MaxMeasuredValue:
                _maxMeasuredValue = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(MaxMeasuredValueCallback, _maxMeasuredValue);

                break;
            case IlluminanceAttribute.Tolerance:
                _tolerance = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(ToleranceCallback, _tolerance);

                break;
            case IlluminanceAttribute.LightSensorType:
                _lightSensorType = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(LightSensorTypeCallback, _lightSensorType);

                break;
        }
    }
}
