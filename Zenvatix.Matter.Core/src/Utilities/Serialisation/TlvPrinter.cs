/*
 * Renders a TLV element tree as indented text, one line per element. Each line shows the type, the
 * tag, and the value for primitives. Containers end their own line and recurse into each child one
 * level deeper, adding two spaces of indent per level.
 */
using System;
using System.Text;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.Serialisation;

public static class TlvPrinter
{
    private const int INDENT_SIZE = 2;

    /// <summary>
    /// Converts the nested structure to a readable string which lines up each nested element with the appropriate tag
    /// Makes the TLV structure much clearer and easier to read
    /// </summary>
    public static string PrettyPrint(ATlvElement element, int indentLevel = 0)
    {
        // A null child therefore prints as an empty line inside its container.
        if (element == null)
            return string.Empty;

        StringBuilder sb = new StringBuilder();
        string indentStr = new string(' ', indentLevel * INDENT_SIZE);

        // Write out the Type and basic tag info
        sb.Append(indentStr);
        // The type is left-aligned in 12 characters so the separators line up across lines.
        // TlvNull and any other unmatched type stop after this text.
        sb.Append($"{element.Type,-12} | Tag = {element.Tag.Control}:{element.Tag.Identifier}");

        // Print the value for primitive types
        if (element is TlvUnsignedInteger uintElement)
        {
            sb.Append($" | Value = {uintElement.Value}");
        }
        else if (element is TlvSignedInteger intElement)
        {
            sb.Append($" | Value = {intElement.Value}");
        }
        else if (element is TlvFloat floatElement)
        {
            sb.Append($" | Value = {floatElement.Value}");
        }
        else if (element is TlvBoolean boolElement)
        {
            sb.Append($" | Value = {boolElement.Value}");
        }
        else if (element is TlvUtf8String strElement)
        {
            sb.Append($" | Value = \"{strElement.Value}\"");
        }
        else if (element is TlvOctetString octetElement)
        {
            // Show bytes in hex
            string hex = BitConverter.ToString(octetElement.Value);
            // BitConverter.ToString gives dash-separated hex, for example [0A-FF].
            sb.Append($" | Value = [{hex}]");
        }
        // For containers (Structure, Array, List), print child elements
        else if (element is ATlvContainer container)
        {
            sb.AppendLine();  // End current line, then print children
            foreach (var child in container.Children)
            {
                sb.AppendLine(PrettyPrint(child, indentLevel + 1));
            }

            // TrimEnd drops the newline left after the last child, so a nested container's text
            // sits on its parent's lines with no blank gap.
            return sb.ToString().TrimEnd();  
        }

        return sb.ToString();
    }
}
