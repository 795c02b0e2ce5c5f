/*
 * Tag forms for TLV elements, numbered 0 to 4 by declaration order.
 */
namespace Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

public enum TagControl
{
    Anonymous = 0,
    ContextSpecific = 1,
    CommonProfile = 2,
    ImplicitProfile = 3,
    FullyQualified = 4
}
