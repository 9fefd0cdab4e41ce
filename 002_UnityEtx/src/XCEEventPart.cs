/*
 * Parses a PartB or PartC element into its Version and Abbreviation attributes plus its Field
 * children. Each field is appended to a list owned by the enclosing event, not to a list of the
 * part's own.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace UnityEtx
{
    public class XCEEventPart
    {
        // fill directly into the "Fields"
        public XCEEventPart(List<XCEField> fields)
        {
            // The list is shared by reference, so several parts built on one list all append to
            // it.
            Fields = fields;
            Version = "0";
            Abbreviation = "";
        }

        public bool Parse(ParserContext ctx, XmlReader reader, string name)
        {
            // Attributes are optional here, unlike in XCEField and XCEEvent, because
            // ProcessAttributes is only called when some exist.
            if (reader.HasAttributes && !XCEEvent.ProcessAttributes(ctx, reader, new XCEEvent.ProcessAttributeCallback(ProcessAttribute)))
            {
                return false;
            }

            // this will stop at the end of nodes within PartC -- PartB
            if (!XCEFile.ProcessElements(ctx, reader.ReadSubtree(), name, new XCEFile.ProcessElementCallback(ProcessFields), true))
            {
                return false;
            }

            return true;
        }


        private bool ProcessAttribute(ParserContext ctx, string name, string val)
        {
            if (name == "Version")
            {
                Version = val;
            }
            else if (name == "Abbreviation")
            {
                Abbreviation = val;
            }
            return true;
        }

        private bool ProcessFields(ParserContext ctx, XmlReader reader, string parentElement)
        {
            // Other elements are ignored, including the part's own start tag, which the subtree
            // reader returns first.
            if (parentElement == "Field")
            {
                XCEField field = new XCEField();

                if (!field.Parse(ctx, reader, parentElement))
                {
                    ctx.Errors.Add("Failed to parse field");
                    return false;
                }

                // These types get a UInt32 companion placed just before them: a Binary field named
                // Payload yields Payload_length, then Payload.
                if (field.Type == EtxFieldType.Binary || field.Type == EtxFieldType.CountedUnicodeString)
                {
                    XCEField lengthField = new XCEField();
                    lengthField.Name = field.Name + "_length";
                    lengthField.Type = EtxFieldType.UInt32;
                    lengthField.IsLengthField = true;
                    Fields.Add(lengthField);
                }

                Fields.Add(field);
            }
            return true;
        }

        public string Version;
        public string Abbreviation;
        public List<XCEField> Fields;
    }
}
