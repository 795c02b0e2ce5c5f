/*
 * Serialises TLV elements with TlvSerialiser and reads them back, checking that tag control, tag
 * identifier and value all come through. It also checks that a dash-separated path string walks
 * nested structures by context tag.
 */
using Xunit;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Tests.Core
{
    public class TlvTests
    {
        [Fact]
        public void ACommonProfileTagComesBackFromItsOwnBytes()
        {
            var structure = new TlvStructure { Children = { new TlvUnsignedInteger(5, new TlvTag(TagControl.CommonProfile, 0x12)) } };

            // Deserialise hands back the top-level structure; the cast to ATlvContainer gives its
            // indexer, and [0] is the single child.
            var element = ((ATlvContainer)TlvSerialiser.Deserialise(TlvSerialiser.Serialise(structure)))[0];

            Assert.Equal(TagControl.CommonProfile, element.Tag.Control);
            Assert.Equal(0x12UL, element.Tag.Identifier);
            Assert.Equal(5UL, TlvConverter.ConvertToUlong(element));
        }

        [Fact]
        public void APathKeepsAZeroSegmentAfterTheFirst()
        {
            var inner = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 0)) { Children = { new TlvUnsignedInteger(7, new TlvTag(TagControl.ContextSpecific, 3)) } };
            var structure = new TlvStructure { Children = { new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) { Children = { inner } } } };

            // "1-0-3" picks child tag 1, then its child tag 0, then tag 3 inside that, so 7 is
            // read only if the zero segment is kept.
            Assert.Equal(7UL, TlvConverter.ConvertToUlong(structure["1-0-3"]));
        }
    }
}
