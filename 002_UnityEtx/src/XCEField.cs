/*
 * Holds one field of an event: its name, type, description, and whether it is a generated length
 * field. Parse reads the attributes, then walks a subtree reader limited to the Field element to
 * pick up an optional Description child. Type strings map to EtxFieldType by exact, case-sensitive
 * match.
 */
using System;
using System.Xml;

namespace UnityEtx
{
    public class XCEField
    {
        public XCEField()
        {
            IsLengthField = false;
        }

        /// <summary>
        /// Used for fields built in code rather than parsed; IsLengthField stays false, so a length
        /// companion must set it itself, as XCEEventPart does.
        /// </summary>
        public XCEField(string name, EtxFieldType typeName, string desc)
        {
            IsLengthField = false;
            Name = name;
            Type = typeName;
            Description = desc;
        }

        /// <summary>
        /// Fails if the element has no attributes. ProcessAttributes leaves the reader on the
        /// element, which ReadSubtree needs as its start. The subtree's first node is the Field
        /// start tag, which ProcessElement ignores. A self-closing Field never yields an
        /// EndElement, and allowNoEndTag turns that case into success instead of a logged error.
        /// </summary>
        public bool Parse(ParserContext ctx, XmlReader reader, string parentName)
        {
            if ( ! XCEEvent.ProcessAttributes(ctx, reader, new XCEEvent.ProcessAttributeCallback(ProcessAttribute)) )
            {
                return false;
            }

            // this will stop at the end of nodes within Field -- Description
            return XCEFile.ProcessElements(ctx, reader.ReadSubtree(), "Field", new XCEFile.ProcessElementCallback(ProcessElement), true);
        }

        // the field calls this
        private bool ProcessElement(ParserContext ctx, XmlReader reader, string name)
        {
            // "Description" is the only element
            if (name == "Description")
            {
                // ReadString collects the element's text content; a Description at any depth
                // inside the Field's subtree reaches this callback.
                this.Description = reader.ReadString();
            }
            return true;
        }

        /// <summary>
        /// Attributes other than Name and Type are ignored; with no Type attribute, Type keeps the
        /// enum's default value.
        /// </summary>
        public bool ProcessAttribute(ParserContext ctx, string name, string val)
        {
            if (name == "Name")
            {
                Name = val;
            }
            else if (name == "Type")
            {
                Type = ParseFieldType(val);
            }

            return true;
        }

        /// <summary>
        /// An unrecognised string maps to EtxFieldType.MaxValue rather than failing, so Parse still
        /// returns true for it.
        /// </summary>
        private EtxFieldType ParseFieldType(string val)
        {
            if (val == "UnicodeString")
            {
                return EtxFieldType.UnicodeString;
            }

            if (val == "Int8")
            {
                return EtxFieldType.Int8;
            }

            if (val == "UInt8")
            {
                return EtxFieldType.UInt8;
            }

            if (val == "Int16")
            {
                return EtxFieldType.Int16;
            }

            if (val == "UInt16")
            {
                return EtxFieldType.UInt16;
            }

            if (val == "Int32")
            {
                return EtxFieldType.Int32;
            }

            if (val == "UInt32")
            {
                return EtxFieldType.UInt32;
            }

            if (val == "Int64")
            {
                return EtxFieldType.Int64;
            }

            if (val == "UInt64")
            {
                return EtxFieldType.UInt64;
            }

            if (val == "Float")
            {
                return EtxFieldType.Float;
            }

            if (val == "Double")
            {
                return EtxFieldType.Double;
            }

            if (val == "Boolean")
            {
                return EtxFieldType.Boolean;
            }

            if (val == "Binary")
            {
                return EtxFieldType.Binary;
            }

            if (val == "GUID")
            {
                return EtxFieldType.GUID;
            }

            if (val == "Pointer")
            {
                return EtxFieldType.Pointer;
            }

            if (val == "FILETIME")
            {
                return EtxFieldType.FILETIME;
            }

            if (val == "SYSTEMTIME")
            {
                return EtxFieldType.SYSTEMTIME;
            }

            if (val == "CountedUnicodeString")
            {
                return EtxFieldType.CountedUnicodeString;
            }

            if (val == "IPv4" )
            {
                return EtxFieldType.IPv4;
            }

            if (val == "IPv6")
            {
                return EtxFieldType.IPv6;
            }

            return EtxFieldType.MaxValue;
        }

        public string Name;
        public EtxFieldType Type;
        public string Description;
        public bool IsLengthField;
    }
}
