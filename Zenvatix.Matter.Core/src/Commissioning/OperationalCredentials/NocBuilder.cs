/*
 * Keeps process-wide counters for the next node ID and certificate serial number to issue,
 * starting from fixed values. Callers either advance their own copies through IncrementIds, which
 * mirrors the new values into the properties, or overwrite the properties directly. Nothing here
 * persists the counters.
 */
using System;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials
{
    public static class NocBuilder
    {
        private const string MOD = "Matter/NocBuilder";
        
        // start number
        private const UInt64 NODE_ID           = 0xABABABAB_22222222;  // 12370169553003618850
        /// <summary>
        /// The core node certificate's fixed serial equals this value plus one, which is also what
        /// the first IncrementIds call yields.
        /// </summary>
        private const UInt64 NOC_SERIAL_NUMBER = 4628173592084719235;

        public static UInt64 LatestNodeId { get; private set;} = NODE_ID;

        public static UInt64 LatestNodeSerialNumber { get; private set;} = NOC_SERIAL_NUMBER;

        /// <summary>
        /// Increments the caller's variables, then copies them into the properties. Example: a
        /// nodeId of 0xABABABAB_22222222 becomes 0xABABABAB_22222223 in both places.
        /// </summary>
        public static void IncrementIds(ref UInt64 nodeId, ref UInt64 serialNumber)
        {
            nodeId++;
            LatestNodeId = nodeId;
            serialNumber++;
            LatestNodeSerialNumber = serialNumber;
        }

        public static void UpdateNodeId(UInt64 latestNodeId)
        {
            LatestNodeId = latestNodeId;

            Logger.Debug(MOD, nameof(UpdateNodeId), "Latest nodeId is {0}", LatestNodeId);
        }

        /// <summary>
        /// Unlike UpdateNodeId, this update is not logged.
        /// </summary>
        public static void UpdateNodeSerialNumber(UInt64 latestNodeSerialNumber)
        {
            LatestNodeSerialNumber = latestNodeSerialNumber;
        }
    }
}
