/*
 * Caches a device's occupancy, sensor type and hold time reports and forwards each to its display
 * callback. ProcessData ignores null elements and converts the TLV payload according to the
 * attribute id. It stores the value and then calls BasicStatusReceiver with it, while unknown ids
 * are ignored.
 */
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.OccupancySensing;

public class OccupancySensingCluster : AMatterCluster, IClusterDataProcessor
{
    private bool _occupied;

    private OccupancySensorType _type;

    private ushort _holdTime;

    private IntDisplayDelegate _callbackOccupied;

    private IntDisplayDelegate _callbackType;

    private IntDisplayDelegate _callbackHold;

    public OccupancySensingCluster()
    {
        Cluster = Cluster.OccupancySensing;
    }

    public IntDisplayDelegate OccupiedCallback
    {
        get => _callbackOccupied;
        set => _callbackOccupied = value;
    }

    public IntDisplayDelegate TypeCallback
    {
        get => _callbackType;
        set => _callbackType = value;
    }

    public IntDisplayDelegate HoldTimeCallback
    {
        get => _callbackHold;
        set => _callbackHold = value;
    }

    public void ProcessData(ushort attribute, ATlvElement data)
    {
        if (data == null)
        {
            return;
        }

        var result = (OccupancyAttribute)attribute;

        switch (result)
        {
            case OccupancyAttribute.Occupancy:
                // Only a value of exactly 1 counts as occupied, so 0, 2 or any other value stores
                // false.
                _occupied = TlvConverter.ConvertToUshort(data) == 1;
                BasicStatusReceiver(OccupiedCallback, _occupied);

                break;
            case OccupancyAttribute.OccupancySensorType:
                _type = (OccupancySensorType)TlvConverter.ConvertToUshort(data);
                // The enum reaches the callback as its int value.
                BasicStatusReceiver(TypeCallback, (int)_type);

                break;
            case OccupancyAttribute.HoldTime:
                _holdTime = TlvConverter.ConvertToUshort(data);
                BasicStatusReceiver(HoldTimeCallback, _holdTime);

                break;
        }
    }
}
