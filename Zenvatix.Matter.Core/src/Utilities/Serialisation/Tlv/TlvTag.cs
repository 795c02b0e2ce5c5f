/*
 * Models a TLV tree in memory. A tag pairs a control kind with a numeric identifier, and every
 * element carries a type and a tag. Primitive elements hold a typed Value, and containers
 * (structure, array, list) hold an ordered child list. Children can be looked up by position, by
 * numeric tag, or by a dash-separated tag path. Every constructor replaces a null tag with an
 * anonymous one, and ToString delegates to TlvPrinter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

public class TlvTag
{
    public TagControl Control { get; set; }
    public UInt64 Identifier { get; set; }

    public TlvTag(TagControl control = TagControl.Anonymous, UInt64 id = 0)
    {
        this.Control = control;
        this.Identifier = id;
    }

    public override string ToString()
    {
        return $"{Control}:{Identifier}";
    }
}

public abstract class ATlvElement
{
    public TlvTag Tag { get; set; }
    public TlvType Type { get; protected set; }

    protected ATlvElement(TlvType type, TlvTag tag = null)
    {
        this.Type = type;
        // An anonymous tag has identifier 0, so tag-0 lookups can also match anonymous children.
        this.Tag = tag ?? new TlvTag(TagControl.Anonymous);
    }

    public override string ToString()
    {
        return TlvPrinter.PrettyPrint(this, 0);
    }
}

public class TlvNull : ATlvElement
{
    public TlvNull(TlvTag tag = null)
        : base(TlvType.Null, tag ?? new TlvTag(TagControl.Anonymous))
    {
        // Null has no payload
    }
}

public abstract class ATlvPrimitive<T> : ATlvElement
{
    public T Value { get; set; }

    protected ATlvPrimitive(T value, TlvType type, TlvTag tag)
        : base(type, tag)
    {
        this.Value = value;
    }
}

public class TlvUnsignedInteger : ATlvPrimitive<ulong>
{
    public TlvUnsignedInteger(ulong value, TlvTag tag = null)
        : base(value, TlvType.UnsignedInt, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public class TlvSignedInteger : ATlvPrimitive<long>
{
    public TlvSignedInteger(long value, TlvTag tag = null)
        : base(value, TlvType.SignedInt, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public class TlvFloat : ATlvPrimitive<double>
{
    public TlvFloat(double value, TlvTag tag = null)
        : base(value, TlvType.Float, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public class TlvBoolean : ATlvPrimitive<bool>
{
    public TlvBoolean(bool value, TlvTag tag = null)
        : base(value, TlvType.Boolean, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public class TlvUtf8String : ATlvPrimitive<string>
{
    public TlvUtf8String(string value, TlvTag tag = null)
        : base(value, TlvType.Utf8String, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public class TlvOctetString : ATlvPrimitive<byte[]>
{
    public TlvOctetString(byte[] value, TlvTag tag = null)
        : base(value, TlvType.OctetString, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public abstract class ATlvContainer : ATlvElement
{
    /// <summary>
    /// The list itself is never replaced, but its contents can be changed through Add or the list
    /// directly.
    /// </summary>
    public List<ATlvElement> Children { get; private set; }

    protected ATlvContainer(TlvType type, TlvTag tag)
        : base(type, tag)
    {
        Children = new List<ATlvElement>();
    }

    public void Add(ATlvElement element) => Children.Add(element);
    public int Count => Children.Count;

    public ATlvElement this[int index]
    {
        get
        {
            // The explicit check throws IndexOutOfRangeException rather than the list's own
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= Children.Count)
                throw new IndexOutOfRangeException($"Index {index} is out of range for Children with count {Children.Count}");
            return Children[index];
        }
    }

    /// <summary>
    /// Resolves a dash-separated path of tag identifiers, with an optional leading "0-" stripped.
    /// For example, "1-3" finds the child tagged 1, which must be a container, then its child
    /// tagged 3, and "0-1-3" resolves the same way.
    /// </summary>
    public ATlvElement this[string tag]
    {
        get
        {
            if (tag.StartsWith("0-"))
                tag = tag.Substring(2);

            var idx = tag.IndexOf("-");
            if (idx > 0)
            {
                string childTag = tag.Substring(0, idx);
                // The segment is looked up through this indexer with no dash left, so a missing
                // child yields null, fails the pattern, and throws like a non-container.
                if ( !(this[childTag] is ATlvContainer childContainer))
                    throw new Exception($"Tag '{childTag}' does not reference a valid TLV Container");

                // The rest of the path is passed with a "0-" prefix so that only this prefix is
                // stripped and a leading zero segment in the rest is kept.
                return childContainer?["0-" + tag.Substring(idx+1)];
            }
            else
            {
                // Matching compares only Identifier, ignoring the tag control, and returns the
                // first match, so later duplicates are unreachable. A non-numeric or empty segment
                // makes ulong.Parse throw.
                ulong searchTag = ulong.Parse(tag);

                foreach (var child in this.Children)
                {
                    if (child.Tag.Identifier == searchTag)
                        return child;
                }

                return null;
            }

        }
    }
    
    /// <summary>
    /// Returns the first child with this identifier, or null if there is none. TryGetTlvElement
    /// uses the same match and reports success as a bool.
    /// </summary>
    public ATlvElement GetTlvElement(ulong tag)
    {
        return Children.Where(d => d.Tag.Identifier == tag).FirstOrDefault();
    }

    public bool TryGetTlvElement(ulong tag, out ATlvElement tlvElement)
    {
        tlvElement = Children.Where(d => d.Tag.Identifier == tag).FirstOrDefault();
        return tlvElement != null;
    }
}

public class TlvStructure : ATlvContainer
{
    public TlvStructure() : this(null) { }
    public TlvStructure(TlvTag tag = null)
        : base(TlvType.Structure, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public class TlvArray : ATlvContainer
{
    public TlvArray() : this(null) { }
    public TlvArray(TlvTag tag=null)
        : base(TlvType.Array, tag ?? new TlvTag(TagControl.Anonymous)) { }
}

public class TlvList : ATlvContainer
{
    public TlvList() : this(null) { }
    public TlvList(TlvTag tag = null)
        : base(TlvType.List, tag ?? new TlvTag(TagControl.Anonymous)) { }
}
