/*
 * Checks that XCEFile turns an XML event manifest into a provider, its default settings and a
 * numbered list of events with their fields. It also checks that
 * UnityCSLiveServicesDynamicEventWrapper writes C# send methods from the parsed result. Each test
 * builds its XCEFile through Parse, which initializes the templates before constructing the file
 * and fails the test with the collected Errors when ParseXml returns false. Generation tests write
 * to a temporary file, read it back as text and delete it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEtx;
using Xunit;

public class UnityEtxTests
{
    /// <summary>
    /// Start sets every per-event attribute, has a description, both schema parts and Binary and
    /// CountedUnicodeString fields. Land sets only Latency and has no PartB and no description, so
    /// its checks show the values left when those are absent.
    /// </summary>
    const string Manifest = @"<?xml version=""1.0"" encoding=""utf-8""?>
<EtxManifest>
  <Provider><Name>Game</Name><Guid>{11111111-2222-3333-4444-555555555555}</Guid></Provider>
  <DefaultSettings>
    <Latency>RealTime</Latency><Priority>Critical</Priority><UploadEnabled>OffByDefault</UploadEnabled><PopulationSampleRate>25</PopulationSampleRate>
  </DefaultSettings>
  <Events>
    <Event Name=""Start"" Latency=""Normal"" Priority=""ProviderDefault"" UploadEnabled=""On"" PopulationSampleRate=""SystemDefault"">
      <Description>Session starts</Description>
      <PartB Version=""2"" Abbreviation=""IGB"" />
      <PartC Version=""3"">
        <Field Name=""Mode"" Type=""Int32""><Description>Game mode</Description></Field>
        <Field Name=""Blob"" Type=""Binary"" />
        <Field Name=""Tag"" Type=""CountedUnicodeString"" />
      </PartC>
    </Event>
    <Event Name=""Land"" Latency=""RealTime"">
      <PartC><Field Name=""Planet"" Type=""UnicodeString"" /></PartC>
    </Event>
  </Events>
</EtxManifest>";

    /// <summary>
    /// templates goes straight to the XCEFile constructor. The failure message joins every error
    /// with "; ", so a failed parse shows all its reasons at once.
    /// </summary>
    static XCEFile Parse(string xml, bool templates)
    {
        XCETemplates.InitializeTemplates();
        XCEFile file = new XCEFile(templates);
        Assert.True(file.ParseXml(xml), string.Join("; ", file.Errors));
        return file;
    }

    [Fact]
    public void ParsesProviderDefaultsEventsAndFields()
    {
        XCEFile file = Parse(Manifest, false);

        Assert.Equal("Game", file.Name);
        Assert.Equal("{11111111-2222-3333-4444-555555555555}", file.GUID);
        Assert.Equal(EtxProviderLatency.EtxProviderLatency_RealTime, file.DefaultLatency);
        Assert.Equal(EtxProviderPriority.Critical, file.DefaultPriority);
        Assert.Equal(EtxProviderEnabledState.OffByDefault, file.DefaultUploadEnabledState);
        Assert.Equal((EtxPopulationSample)25, file.DefaultPopulationSample);

        // The manifest gives no Id attribute, yet the events come out numbered 1 and 2 in document
        // order.
        Assert.Equal(new uint[] { 1, 2 }, file.Events.Select(e => e.Id));
        XCEEvent start = file.Events[0];
        Assert.Equal("Start", start.Name);
        Assert.Equal(EtxEventLatency.Normal, start.Latency);
        Assert.Equal(EtxEventPriority.ProviderDefault, start.Priority);
        Assert.Equal(EtxEventEnabledState.On, start.UploadEnabled);
        Assert.Equal(EtxPopulationSample.UseSystemPopulationSample, start.PopulationSampleRate);
        Assert.Equal("Session starts", start.Description);
        Assert.Equal("2", start.PartB.Version);
        Assert.Equal("IGB", start.PartB.Abbreviation);
        Assert.Equal("3", start.PartC.Version);
        // The expected value carries PartB's abbreviation and version and PartC's version. Land,
        // with no PartB and no PartC Version, expects "0.70.0" instead.
        Assert.Equal("0.7IGB-2.3", start.SchemaVersion);
        // Each Binary and CountedUnicodeString field is preceded by a generated field named with a
        // _length suffix, so three declared fields become five; the Int32 field gets none.
        Assert.Equal(new[] { "Mode", "Blob_length", "Blob", "Tag_length", "Tag" }, start.Fields.Select(f => f.Name));
        Assert.Equal("Game mode", start.Fields[0].Description);
        Assert.True(start.Fields[1].IsLengthField);
        // The generated length field is flagged as such and typed UInt32, whatever the type of the
        // field it measures.
        Assert.Equal(EtxFieldType.UInt32, start.Fields[1].Type);
        Assert.Equal(EtxFieldType.CountedUnicodeString, start.Fields[4].Type);

        XCEEvent land = file.Events[1];
        Assert.Equal(EtxEventLatency.RealTime, land.Latency);
        // Without a Description element the value stays null, not an empty string.
        Assert.Null(land.Description);
        Assert.Equal("0.70.0", land.SchemaVersion);
        Assert.Equal("Planet", land.Fields.Single().Name);
    }

    [Fact]
    public void TemplateFieldsGoInFrontOfTheEventsOwn()
    {
        XCEFile file = Parse(Manifest, true);

        // With templates on, UserId and PlayerSessionId come before Start's own Mode field. Land's
        // field list stays as declared, so the template fields do not go into every event.
        Assert.Equal(new[] { "UserId", "PlayerSessionId", "Mode" }, file.Events[0].Fields.Take(3).Select(f => f.Name));
        Assert.Equal(new[] { "Planet" }, file.Events[1].Fields.Select(f => f.Name));
    }

    [Fact]
    public void MalformedManifestFailsWithReasons()
    {
        // Built without InitializeTemplates and with the parameterless constructor, since parsing
        // is expected to fail before templates matter.
        XCEFile file = new XCEFile();

        // the last event has no end tag of its own: the parser runs to the end of the manifest looking for it
        Assert.False(file.ParseXml("<EtxManifest><Events><Event Name=\"Land\" /></Events></EtxManifest>"));
        // Errors are recorded from the innermost failure outward: the missing end tag, then the
        // event, the Events block and the Events tag.
        Assert.Equal(new[] { "No matching end tag for:  Event", "Failed parsing one of our Schema Parts in Event: Land",
            "Parsing Events block failed", "Parsing Events tag had errors" }, file.Errors);
    }

    [Fact]
    public void GeneratesOneSendMethodPerEvent()
    {
        string path = Path.GetTempFileName();
        // Binary and CountedUnicodeString become GUID and UInt64, so every field has a generator
        // mapping; as the expected SendStart signature shows, no _length parameters appear then.
        XCEFile file = Parse(Manifest.Replace("Binary", "GUID").Replace("CountedUnicodeString", "UInt64"), false);

        new UnityCSLiveServicesDynamicEventWrapper(file).Generate(path);
        string code = File.ReadAllText(path);

        Assert.StartsWith("// ====", code);
        Assert.Contains("namespace DataPlatform", code);
        Assert.Contains("public partial class Events", code);
        Assert.Contains("// Session starts", code);
        // The GUID field is passed by ref, and Land's UnicodeString field becomes a plain string
        // parameter in SendLand.
        Assert.Contains("public static void SendStart(Int32 Mode, ref Guid Blob, UInt64 Tag)", code);
        Assert.Contains("evt.AddParamInt32(\"Mode\", Mode);", code);
        Assert.Contains("evt.AddParamGUID(\"Blob\", Blob);", code);
        Assert.Contains("public static void SendLand(string Planet)", code);
        File.Delete(path);
    }

    [Fact]
    public void UnmappedFieldTypeStopsGeneration()
    {
        string path = Path.GetTempFileName();
        // The unchanged manifest keeps the Binary field, which the generator cannot map, so
        // Generate throws a plain Exception naming the field and its type.
        XCEFile file = Parse(Manifest, false);

        Exception ex = Assert.Throws<Exception>(() => new UnityCSLiveServicesDynamicEventWrapper(file).Generate(path));
        Assert.Contains("Field [Blob] Type[Binary]", ex.Message);
        File.Delete(path);
    }
}
