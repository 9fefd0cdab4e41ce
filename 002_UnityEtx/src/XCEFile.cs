/*
 * Parses an XML manifest into provider settings and a list of XCEEvent objects, collecting
 * problems as strings in Errors. ParseXml reads the root EtxManifest element with ProcessElements.
 * Its callback sends Provider and DefaultSettings to ProcessTextElements and Events to
 * ParseEvents, which hands each child element to XCEEvent.Parse. Every layer shares one
 * forward-only XmlReader, so each handler must leave the reader at the end of what it consumed for
 * the caller's loop to resume. ParserContext carries this object's Errors list through all these
 * calls, so nested messages accumulate there.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace UnityEtx
{
    public class ParserContext
    {
        /// <summary>
        /// Keeps the caller's list by reference, so errors added through any context appear in that
        /// list.
        /// </summary>
        public ParserContext( List<string> errors ) { Errors = errors; }
        public List<string> Errors;
    }

    public class XCEFile
    {
        public delegate bool ProcessElementCallback( ParserContext ctx, XmlReader reader, string element );
        public delegate bool ProcessTextElement(ParserContext ctx, string key, string val);

        // Results
        public List<string> Errors = new List<string>();

        // Fields
        public List<XCEEvent> Events;
        public string Name;
        public string GUID;
        public string Company;
        public string Application;
        public string Contact;
        public string Description;
        public EtxProviderLatency DefaultLatency;
        public EtxProviderPriority DefaultPriority;
        public EtxProviderEnabledState DefaultUploadEnabledState;
        public EtxPopulationSample DefaultPopulationSample;

        /// <summary>
        /// Passed to every XCEEvent.Parse call; when true, each event's fields get its template's
        /// fields placed in front.
        /// </summary>
        private bool fillOutTemplateData;
        public XCEFile(bool shouldFillOutTemplateData = false) {
            fillOutTemplateData = shouldFillOutTemplateData;
            Events = new List<XCEEvent>();
        }
        // initializers
        public bool ParseFile(string filename)
        {
            // File.ReadAllText decodes the file into a string, which ParseXml then re-encodes as
            // UTF-8 bytes for the reader.
            string contents = File.ReadAllText(filename);
            return ParseXml(contents);
        }

        /// <summary>
        /// Returns false when EtxManifest has no end tag or any handler fails; malformed XML makes
        /// XmlTextReader throw XmlException instead of adding to Errors.
        /// </summary>
        public bool ParseXml(string xml)
        {
            MemoryStream fs = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml));
            XmlTextReader reader =  new XmlTextReader(fs);
            // A null XmlResolver stops the reader from fetching external resources, such as DTDs
            // or entities the document references.
            reader.XmlResolver = null;

            // We're inside here and loop until we get to an error or End tag
            ParserContext ctx = new ParserContext(Errors);
            // The EtxManifest start tag itself also reaches ProcessElement, which ignores it, and
            // parsing ends at its end tag.
            return ProcessElements(ctx, reader, "EtxManifest", new ProcessElementCallback(ProcessElement));
        }

        // process element will recursively parse until the end of its element
        // for the process text element, it calls your function once for the first text element it finds and then assumes there is a "ParentEndTag" EndElement
        // There is a noEndTagOk flag for cases where, for example, schema Fields may not have comments, but (some) fields may have an End paired Tag
        // The DOM kind of handles all of this for us, but this parser (clearly) doesn't check that end tag numbers match
        public static bool ProcessElements( ParserContext ctx, XmlReader reader, string parentElement, ProcessElementCallback processElementCallback, bool allowNoEndTag = false )
        {
            // Each element is handed to the callback by name; one the callback does not consume is
            // simply stepped into, so its children reach the same callback.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // this call back will handle sub tags and should read to its end tag
                    string name = reader.LocalName;
                    if ( ! processElementCallback(ctx, reader, name ) )
                    {
                        return false;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == parentElement)
                {
                    return true;
                }
            }

            // Running out of input counts as success only when allowNoEndTag is set, which is how
            // subtree readers over self-closing elements finish; otherwise an error is logged.
            if ( ! allowNoEndTag )
            {
                ctx.Errors.Add("No matching end tag for:  " + parentElement);
            }
            return allowNoEndTag;
        }

        /// <summary>
        /// Passes each text node to the callback paired with the most recently opened element name,
        /// so &lt;Provider&gt;&lt;Name&gt;A&lt;/Name&gt;&lt;Guid&gt;B&lt;/Guid&gt;&lt;/Provider&gt;
        /// gives (Name, A) then (Guid, B). Text before any child element pairs with null. Inner end
        /// tags are skipped; only parentElement's end tag returns true, and reaching end of input
        /// is an error.
        /// </summary>
        public static bool ProcessTextElements( ParserContext ctx, XmlReader reader, string parentElement, ProcessTextElement processTextElement )
        {
            string element = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    element = reader.LocalName;
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (parentElement == reader.LocalName )
                    {
                        return true;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    if ( ! processTextElement(ctx, element, reader.Value) )
                    {
                        return false;
                    }
                }
            }
            ctx.Errors.Add("No matching end tag for:  " + parentElement);
            return false;
        }

        // this is the main etx djinn
        private bool ProcessElement( ParserContext ctx, XmlReader reader, string name )
        {
            // these nodes contain mostly text elements
           if (name == "Provider")
            {
                // Recognised sections are Provider, DefaultSettings and Events, and other elements
                // fall through to true. Each handler reads through its section's end tag, and a
                // failure adds a section-level message after the handler's own.
                if ( ! ProcessTextElements(ctx, reader, "Provider", new ProcessTextElement(ProcessProviderTextElement)) )
                {
                    ctx.Errors.Add("Provider block had errors");
                    return false;
                }
            }
            else if (name == "DefaultSettings")
            {
                if (!ProcessTextElements(ctx, reader, "DefaultSettings", new ProcessTextElement(this.ProcessDefaultSettingsTextElement)))
                {
                    ctx.Errors.Add("DefaultSettings block had errors");
                    return false;
                }
            }
            else if (name == "Events")
            {
                if ( ! ParseEvents(ctx, reader) )
                {
                    ctx.Errors.Add("Parsing Events tag had errors");
                    return false;
                }
            }
            return true;
        }

        // this is dumb because the events are embedded events within themselves, and this basically
        // peels off the start tag... maybe we should restructure this function to be recursive but
        // for now the stupidest thing we can do is skip the enclosing tag
        private bool ParseEvents(ParserContext ctx, XmlReader reader)
        {
            // Ids start at 1 for each Events block and go up once per child element, so three
            // events get 1, 2 and 3.
            UInt32 nextAvailEventId = 1;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.LocalName == "Events")
                    {
                        return true;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    // Every child element is treated as an event whatever its name; XCEEvent.Parse
                    // reads through the Event end tag, so this loop resumes at the next sibling.
                    XCEEvent toParse = new XCEEvent();

                    if (!toParse.Parse(ctx, fillOutTemplateData, nextAvailEventId++, reader))
                    {
                        ctx.Errors.Add("Parsing Events block failed");
                        return false;
                    }
                    Events.Add(toParse);
                }
            }
            // Reaching end of input without an Events end tag still returns true.
            return true;
        }

        /// <summary>
        /// Only Name and Guid children are stored; other Provider children are ignored, and this
        /// always returns true.
        /// </summary>
        private bool ProcessProviderTextElement(ParserContext ctx, string name, string val)
        {
            if (name == "Name")
            {
                Name = val;
            }
            if (name == "Guid")
            {
                GUID = val;
            }
            return true;
        }

        /// <summary>
        /// The provider parsers match exact, case-sensitive strings and return Undefined for
        /// anything else.
        /// </summary>
        public static EtxProviderEnabledState ParseProviderEnabledState(string val)
        {
            if (val == "ForceOff")
            {
                return EtxProviderEnabledState.ForceOff;
            }
            if (val == "OffByDefault" )
            {
                return EtxProviderEnabledState.OffByDefault;
            }
            if (val == "OnByDefault")
            {
                return EtxProviderEnabledState.OnByDefault;
            }
            if (val == "ForceOn")
            {
                return EtxProviderEnabledState.ForceOn;
            }
            return EtxProviderEnabledState.Undefined;
        }

        public static EtxProviderLatency ParseProviderLatency(string val)
        {
            if (val == "Normal")
            {
                return EtxProviderLatency.EtxProviderLatency_Normal;
            }
            if (val == "RealTime")
            {
                return EtxProviderLatency.EtxProviderLatency_RealTime;
            }
            return EtxProviderLatency.EtxProviderLatency_Undefined;
        }

        public static EtxProviderPriority ParseProviderPriority(string val)
        {
            if (val == "Normal")
            {
                return EtxProviderPriority.Normal;
            }
            if (val == "Critical")
            {
                return EtxProviderPriority.Critical;
            }
            return EtxProviderPriority.Undefined;
        }

        /// <summary>
        /// The two keywords map to special enum members; any other value is parsed as an unsigned
        /// number and cast, so "25" becomes (EtxPopulationSample)25. Non-numeric text throws
        /// FormatException, and values outside UInt32 range throw OverflowException.
        /// </summary>
        public static EtxPopulationSample ParsePopulationSample(string val)
        {
            if (val == "ProviderDefault")
            {
                return EtxPopulationSample.UseProviderPopulationSample;
            }

            if (val == "SystemDefault")
            {
                return EtxPopulationSample.UseSystemPopulationSample;
            }

            return (EtxPopulationSample)Convert.ToUInt32(val);
        }

        /// <summary>
        /// Each DefaultSettings child sets one default, unknown children are ignored, and a
        /// repeated child's last value wins.
        /// </summary>
        private bool ProcessDefaultSettingsTextElement(ParserContext ctx, string name, string val)
        {
            if (name == "Latency")
            {
                DefaultLatency = XCEFile.ParseProviderLatency(val);
            }
            else if (name == "Priority")
            {
                DefaultPriority = XCEFile.ParseProviderPriority(val);
            }
            else if (name == "UploadEnabled")
            {
                DefaultUploadEnabledState = XCEFile.ParseProviderEnabledState(val);
            }
            else if (name == "PopulationSampleRate")
            {
                DefaultPopulationSample = XCEFile.ParsePopulationSample(val);
            }

            return true;
        }
    }
}
