/*
 * Builds one event definition from an Event element of an XML manifest, reading its attributes
 * first and then its Description, PartB and PartC children. The event owns one Fields list and
 * hands it to both XCEEventPart objects, so fields from both parts land in that single list in
 * document order. Once the children are consumed, Parse derives SchemaVersion from both parts and,
 * when asked, prepends a template's fields to the list. The reader must be on the Event start tag,
 * since attributes are read from the current node.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace UnityEtx
{
    public class XCEEvent
    {
        /// <summary>
        /// Handlers get each attribute's local name and value; ProcessAttributes ignores the bool
        /// they return.
        /// </summary>
        public delegate bool ProcessAttributeCallback( ParserContext ctx, string name, string val );

        // these fields might need to be accessed by Etx file parser :(
        public UInt32 Id;
        public string Name;
        public EtxPopulationSample PopulationSampleRate;
        public EtxEventLatency Latency;
        public EtxEventPriority Priority;
        public EtxEventEnabledState UploadEnabled;
        public string Description;
        public string SchemaVersion;
        public List<XCEField> Fields;
        
        public List<XCEField> TemplateFields;
        public XCEEventPart PartB;
        public XCEEventPart PartC;

        /// <summary>
        /// PartB and PartC share this one Fields instance, so anything either part adds shows up
        /// through Fields; assigning a new list to Fields later would break that link.
        /// </summary>
        public XCEEvent()
        {
            Fields = new List<XCEField>();
            PartB = new XCEEventPart(Fields);
            PartC = new XCEEventPart(Fields);
        }

        /// <summary>
        /// Returns false with a message in ctx.Errors if the element has no attributes, or if a
        /// child part fails or no Event end tag is found; Id and SchemaVersion are set only on
        /// success.
        /// </summary>
        public bool Parse(ParserContext ctx, bool fillOutTemplateFields, UInt32 id, XmlReader reader)
        {
            if ( ! ProcessAttributes(ctx, reader, new ProcessAttributeCallback(ProcessEventAttribute)) )
            {
                ctx.Errors.Add("Event attributes are not well formed");
                return false;
            }

            if ( ! XCEFile.ProcessElements(ctx, reader, "Event", new XCEFile.ProcessElementCallback(ProcessSchemaPart), false))
            {
                ctx.Errors.Add("Failed parsing one of our Schema Parts in Event: " + this.Name);
                return false;
            }

            this.Id = id;
            // Built by concatenation: with Abbreviation "Foo", PartB Version "1" and PartC Version
            // "2" this becomes "0.7Foo-1.2"; a part without a Version attribute contributes its
            // default "0".
            this.SchemaVersion = "0.7";
            if (PartB.Abbreviation != null && PartB.Abbreviation != "")
            {
                this.SchemaVersion += PartB.Abbreviation + "-";
            }
            this.SchemaVersion += PartB.Version + "." + PartC.Version;

            // ProcessTemplate's result is ignored, so when no template matches PartB's
            // Abbreviation, Parse still succeeds with Fields as parsed.
            if (fillOutTemplateFields)
            {
                TemplateFields = new List<XCEField>();
                ProcessTemplate();
            }

            return true;
        }

        // the PartB/PartC parser fills in our Fields directly
        private bool ProcessSchemaPart(ParserContext ctx, XmlReader reader, string name)
        {
            // Other child elements are ignored here, but ProcessElements keeps reading, so their
            // own descendants still reach this callback by name.
            if (name == "Description")
            {
                Description = reader.ReadString();
            }
            else if (name == "PartB")
            {
                if (!PartB.Parse(ctx, reader, "PartB"))
                {
                    return false;
                }
            }
            else if (name == "PartC")
            {
                if (!PartC.Parse(ctx, reader, "PartC"))
                {
                    return false;
                }
            }
            return true;
        }

        // read attributes (we're in the Event node) and call back for each one
        public static bool ProcessAttributes(ParserContext ctx, XmlReader reader, ProcessAttributeCallback processAttributeCallback)
        {
            // An element with no attributes counts as malformed, so Event and Field elements
            // without attributes fail to parse.
            if (!reader.MoveToFirstAttribute())
            {
                return false;
            }
            do
            {
                processAttributeCallback(ctx, reader.LocalName, reader.Value);
            } while (reader.MoveToNextAttribute()); // skip the current one as we can step off the end
            // Moves the reader from the last attribute back to the owning element, so the caller
            // can read children or call ReadSubtree from there.
            return reader.MoveToElement();
        }
        
        private bool ProcessEventAttribute(ParserContext ctx, string name, string val)
        {
            // Unknown attribute names are skipped and this always returns true; only
            // PopulationSampleRate can throw, through Convert.ToUInt32, on a value that is neither
            // a number nor a keyword.
            if (name == "Name")
            {
                Name = val;
            }
            else if (name == "Latency")
            {
                Latency = ParseEventLatency(val);
            }
            else if (name == "Priority")
            {
                Priority = ParseEventPriority(val);
            }
            else if (name == "UploadEnabled")
            {
                UploadEnabled = ParseEventEnabledState(val);
            }
            else if (name == "PopulationSampleRate")
            {
                PopulationSampleRate = XCEFile.ParsePopulationSample(val);
            }
            return true;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so any other string, such as "off", maps to
        /// Undefined; the latency and priority parsers below work the same way.
        /// </summary>
        public static EtxEventEnabledState ParseEventEnabledState(string val)
        {
            if (val == "Off")
            {
                return EtxEventEnabledState.Off;
            }
            else if (val == "ProviderDefault")
            {
                return EtxEventEnabledState.ProviderDefault;
            }
            else if (val == "On")
            {
                return EtxEventEnabledState.On;
            }
            else
            {
                return EtxEventEnabledState.Undefined;
            }
        }

        public static EtxEventLatency ParseEventLatency(string val)
        {
            if (val == "Normal")
            {
                return EtxEventLatency.Normal;
            }
            if (val == "RealTime")
            {
                return EtxEventLatency.RealTime;
            }
            if (val == "ProviderDefault")
            {
                return EtxEventLatency.ProviderDefault;
            }
            return EtxEventLatency.Undefined;
        }

        private EtxEventPriority ParseEventPriority(string val)
        {
            if (val == "Normal")
            {
                return EtxEventPriority.Normal;
            }
            if (val == "Critical")
            {
                return EtxEventPriority.Critical;
            }
            if (val == "ProviderDefault")
            {
                return EtxEventPriority.ProviderDefault;
            }
            return EtxEventPriority.Undefined;
        }

        /// <summary>
        /// Inserts the template's fields at index 0, so they come before the event's own fields;
        /// checking ContainsKey first makes a missing key return false.
        /// </summary>
        private bool ProcessTemplate()
        {
            // does the template exist
            string key = PartB.Abbreviation;
            if ( ! XCETemplates.Templates.ContainsKey(key))
            {
                return false;
            }
            Fields.InsertRange(0, XCETemplates.Templates[key]);
            return true;
        }
    }
}
