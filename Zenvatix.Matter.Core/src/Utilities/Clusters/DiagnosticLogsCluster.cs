/*
 * Command ids 0x00 and 0x01 for the logs request and its reply.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

public enum DiagnosticLogsCluster : byte
{
    RetrieveLogsRequest = 0x00, 
    RetrieveLogsResponse = 0x01, 
}
