/*
 * Collects what a BLE commissioning run produced: the operational certificate, fabric, device
 * information and fabric counts before and after.
 */
using Zenvatix.Matter.Core.Commissioning.DeviceInformation;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;

namespace Zenvatix.Matter.Core.Commissioning
{
    public class BleCommissioningResult
    {
        public NodeOperationalCertificate Noc { get; set; }
        public ushort FabricId { get; set; }
        public DeviceGeneralInformation GeneralInformation { get; set; }
        public uint CommissionedFabricsBefore { get; set; }
        public uint CommissionedFabricsAfter { get; set; }
        public bool SupportsConcurrentConnection { get; set; }
        public CommunicationType CommunicationType { get; set; }

        public override string ToString()
        {
            // A missing certificate prints "null"; otherwise the node id appears as 16 hex digits.
            return
                $"NodeId: {(Noc != null ? Noc.NodeId.ToString("X16") : "null")}, " +
                $"FabricId: {FabricId}, " +
                $"CommissionedFabrics: {CommissionedFabricsBefore} -> {CommissionedFabricsAfter}, " +
                $"SupportsConcurrent: {SupportsConcurrentConnection}, " +
                $"CommunicationType: {CommunicationType}";
        }
    }
}
