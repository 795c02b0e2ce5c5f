/*
 * Severity levels for logged events, from DEBUG up to CRITICAL.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Utilities;

public enum EventPriority
{
    DEBUG,
    INFO,
    CRITICAL
}
