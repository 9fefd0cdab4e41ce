/*
 * Builds a fixed table of event templates, each mapping an abbreviation key to the ordered list of
 * typed fields that event carries. InitializeTemplates must run before Templates is read, because
 * the static dictionary stays null until CreateTemplatesXml assigns it. That method repeats one
 * pattern for each event: it starts a new field list, adds the fields in order, stores the list in
 * the dictionary under its abbreviation, and records the same list in an XCETemplate with a
 * readable name on a local XCETemplates instance. It registers twenty-two templates; every one
 * except MAUMU starts with UserId and also has a PlayerSessionId GUID field.
 */
using System;
using System.Collections.Generic;
namespace UnityEtx
{
	//contains the fields for each IGB event
	public class XCETemplates
	{
		/// <summary>
		/// Pairs a readable event name with the abbreviation used as the dictionary key and the
		/// field list stored under that key; all three are public fields, set here through object
		/// initializers.
		/// </summary>
		public class XCETemplate
		{
			public string name;
			public string abbreviation;
			public List<XCEField> fields;
		};
		/// <summary>
		/// Holds this instance's templates in creation order; unlike gTemplates it is not static,
		/// so each XCETemplates object keeps its own entries.
		/// </summary>
		public List<XCETemplate> templateList = new List<XCETemplate>();
		/// <summary>
		/// Shared by all instances and keyed by abbreviation; null until CreateTemplatesXml runs,
		/// and replaced by a new dictionary on each run.
		/// </summary>
		static private Dictionary<string, List<XCEField> > gTemplates;
		/// <summary>
		/// The property has no setter, but it returns the live dictionary, so a caller that adds or
		/// removes entries changes it for every other reader. A reference taken before a later
		/// InitializeTemplates call still points at the old dictionary.
		/// </summary>
		public static Dictionary<string, List<XCEField> > Templates { 
			get { 
				return gTemplates;
			} 
		}
		/// <summary>
		/// Call this once before reading Templates, or Templates returns null; calling it again
		/// rebuilds the table from scratch instead of failing on duplicate keys.
		/// </summary>
		public static void InitializeTemplates()
		{
			CreateTemplatesXml();
		}
		/// <summary>
		/// Builds every template in code; nothing here reads or writes XML. The order of steps
		/// matters: the dictionary has to exist before the first Templates.Add, which reaches
		/// gTemplates through the property.
		/// </summary>
		static void CreateTemplatesXml()
		{
			// This local instance collects the named XCETemplate entries in its templateList as
			// the method runs.
			XCETemplates xt = new XCETemplates();
			// Assigned before the first Add below. Because each run creates a new dictionary,
			// repeat calls do not hit keys left by an earlier run.
			gTemplates = new Dictionary<string, List<XCEField> >();
			
			// abbrev and fields are scratch variables reused for each template in turn; the
			// current value of abbrev becomes the dictionary key.
			string abbrev = "IGB";
			List<XCEField> fields = new List<XCEField>();
			// Only UserId entries pass a non-empty third argument; every other field passes an
			// empty description string.
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			// Dictionary.Add throws ArgumentException when the key already exists, so every
			// abbreviation in this method must be unique. A copied block that keeps an old abbrev
			// would stop initialization at that point.
			Templates.Add(abbrev, fields);
			
			// The XCETemplate gets the same List reference that was stored in the dictionary, not
			// a copy, so both always show the same fields.
			xt.templateList.Add (new XCETemplate(){name="Base", abbreviation = abbrev, fields=fields});
			abbrev = "IGGP";
			// A new list is needed here because the dictionary stores a reference; clearing and
			// refilling the previous list would also change the IGB entry.
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			// Lists keep insertion order, so each field's index follows these Add calls;
			// CompletionPercent is index 2, after UserId and PlayerSessionId.
			fields.Add(new XCEField("CompletionPercent", EtxFieldType.Float, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="GameProgress", abbreviation = abbrev, fields=fields});
			abbrev = "IGED";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			// From this template on, SectionId sits between UserId and PlayerSessionId, so
			// PlayerSessionId moves from index 1 to index 2.
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("RoundId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("PlayerRoleId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerWeaponId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("EnemyRoleId", EtxFieldType.Int32, ""));
			// This template has fifteen fields: LocationX, LocationY and LocationZ are indexes 11
			// to 13, and EnemyWeaponId comes last at index 14, after the location fields.
			fields.Add(new XCEField("KillTypeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("LocationX", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationY", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationZ", EtxFieldType.Float, ""));
			fields.Add(new XCEField("EnemyWeaponId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="EnemyDefeated", abbreviation = abbrev, fields=fields});
			abbrev = "IGPD";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("RoundId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("PlayerRoleId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerWeaponId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("EnemyRoleId", EtxFieldType.Int32, ""));
			// PlayerDefeated has the IGED fields minus KillTypeId, but EnemyWeaponId comes before
			// the location fields at index 10. The two lists share indexes only up to EnemyRoleId
			// at index 9.
			fields.Add(new XCEField("EnemyWeaponId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("LocationX", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationY", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationZ", EtxFieldType.Float, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PlayerDefeated", abbreviation = abbrev, fields=fields});
			abbrev = "IGIA";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			// ItemAcquired and ItemUsed share their first seven fields. ItemAcquired adds
			// AcquisitionMethodId at index 7, which moves its location fields to indexes 8 to 10,
			// against 7 to 9 in IGIU.
			fields.Add(new XCEField("ItemId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("AcquisitionMethodId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("LocationX", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationY", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationZ", EtxFieldType.Float, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="ItemAcquired", abbreviation = abbrev, fields=fields});
			abbrev = "IGIU";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("ItemId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("LocationX", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationY", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationZ", EtxFieldType.Float, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="ItemUsed", abbreviation = abbrev, fields=fields});

			abbrev = "IGSS";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			// SectionStart holds only the six-field common prefix; SectionEnd below adds
			// ExitStatusId as index 6.
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="SectionStart", abbreviation = abbrev, fields=fields});
			abbrev = "IGSE";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("ExitStatusId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="SectionEnd", abbreviation = abbrev, fields=fields});
			// This is the only template whose key lacks the IG prefix and whose UserId is neither
			// first nor described. It has 26 fields, with UserIdType at index 2 just before UserId
			// at index 3.
			abbrev = "MAUMU";
			fields = new List<XCEField>();
			fields.Add(new XCEField("AppSessionId", EtxFieldType.UnicodeString, ""));
			// AppSessionStartDateTime is typed UnicodeString, not FILETIME or SYSTEMTIME, so it
			// carries text.
			fields.Add(new XCEField("AppSessionStartDateTime", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("UserIdType", EtxFieldType.UInt32, ""));
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("SubscriptionTierType", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("SubscriptionTier", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("MediaType", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("ProviderId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("ProviderMediaId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("ProviderMediaInstanceId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("BingId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MediaLengthMs", EtxFieldType.UInt64, ""));
			fields.Add(new XCEField("MediaControlAction", EtxFieldType.UInt32, ""));
			fields.Add(new XCEField("PlaybackSpeed", EtxFieldType.Float, ""));
			fields.Add(new XCEField("MediaPositionMs", EtxFieldType.UInt64, ""));
			fields.Add(new XCEField("PlaybackDurationMs", EtxFieldType.UInt64, ""));
			fields.Add(new XCEField("AcquisitionType", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("AcquisitionContext", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("AcquisitionContextType", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("AcquisitionContextId", EtxFieldType.UnicodeString, ""));
			// PlaybackIsStream and PlaybackIsTethered are Int32 rather than Boolean, so they take
			// integer values.
			fields.Add(new XCEField("PlaybackIsStream", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlaybackIsTethered", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("MarketplaceLocation", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("ContentLocale", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("TimeZoneOffset", EtxFieldType.Float, ""));
			fields.Add(new XCEField("ScreenState", EtxFieldType.UInt32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="MediaUsage", abbreviation = abbrev, fields=fields});
			abbrev = "IGMRS";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			// The round templates put RoundId at index 1, ahead of SectionId; in IGED, IGPD and
			// IGPSP, RoundId follows DifficultyLevelId at index 6.
			fields.Add(new XCEField("RoundId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("MatchTypeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="MultiplayerRoundStart", abbreviation = abbrev, fields=fields});
			abbrev = "IGMRE";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("RoundId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("MatchTypeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			// IGMRE repeats all eight IGMRS fields in the same order and adds TimeInSeconds and
			// ExitStatusId at indexes 8 and 9.
			fields.Add(new XCEField("TimeInSeconds", EtxFieldType.Float, ""));
			fields.Add(new XCEField("ExitStatusId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="MultiplayerRoundEnd", abbreviation = abbrev, fields=fields});
			abbrev = "IGOS";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			// ObjectiveStart and ObjectiveEnd share seven fields ending with ObjectiveId at index
			// 6; the end event adds ExitStatusId at index 7.
			fields.Add(new XCEField("ObjectiveId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="ObjectiveStart", abbreviation = abbrev, fields=fields});
			abbrev = "IGOE";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("ObjectiveId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("ExitStatusId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="ObjectiveEnd", abbreviation = abbrev, fields=fields});
			abbrev = "IGPA";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			// The page templates have no SectionId or gameplay fields. PageAction and PageView
			// both end with TemplateId and Content, but PageAction places DestinationPage between
			// the two.
			fields.Add(new XCEField("ActionTypeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("ActionInputMethodId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("Page", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("TemplateId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("DestinationPage", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("Content", EtxFieldType.UnicodeString, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PageAction", abbreviation = abbrev, fields=fields});
			abbrev = "IGPV";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("Page", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("RefererPage", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("PageTypeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PageTags", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("TemplateId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("Content", EtxFieldType.UnicodeString, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PageView", abbreviation = abbrev, fields=fields});
			// IGPS, IGPSS, IGPSE, IGPSP, IGPSPA and IGPSR are separate keys that differ only in
			// their last letters. IGPSP is PlayerSpawned and IGPSPA is PlayerSessionPause, so a
			// typo here finds a real template with different fields instead of failing the lookup.
			abbrev = "IGPSS";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PlayerSessionStart", abbreviation = abbrev, fields=fields});
			abbrev = "IGPSE";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("ExitStatusId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PlayerSessionEnd", abbreviation = abbrev, fields=fields});
			abbrev = "IGPSPA";
			// PlayerSessionPause has only three fields; it lacks the GameplayModeId and
			// DifficultyLevelId that the Start, End and Resume session templates carry.
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PlayerSessionPause", abbreviation = abbrev, fields=fields});
			abbrev = "IGPSR";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PlayerSessionResume", abbreviation = abbrev, fields=fields});
			abbrev = "IGPSP";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("RoundId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("PlayerRoleId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("LocationX", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationY", EtxFieldType.Float, ""));
			fields.Add(new XCEField("LocationZ", EtxFieldType.Float, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PlayerSpawned", abbreviation = abbrev, fields=fields});
			// Although it shares the IGPS prefix with the session keys, this key is registered as
			// PuzzleSolved and carries TimeInSeconds at index 6.
			abbrev = "IGPS";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("SectionId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("MultiplayerCorrelationId", EtxFieldType.UnicodeString, ""));
			fields.Add(new XCEField("GameplayModeId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("DifficultyLevelId", EtxFieldType.Int32, ""));
			fields.Add(new XCEField("TimeInSeconds", EtxFieldType.Float, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="PuzzleSolved", abbreviation = abbrev, fields=fields});
			abbrev = "IGVO";
			fields = new List<XCEField>();
			fields.Add(new XCEField("UserId", EtxFieldType.UnicodeString, "XUID of the user to whom this event belongs"));
			fields.Add(new XCEField("PlayerSessionId", EtxFieldType.GUID, ""));
			// The last template has four fields, three of them GUIDs; after this block the method
			// returns with all twenty-two keys in gTemplates.
			fields.Add(new XCEField("OfferGuid", EtxFieldType.GUID, ""));
			fields.Add(new XCEField("ProductGuid", EtxFieldType.GUID, ""));
			Templates.Add(abbrev, fields);
			
			xt.templateList.Add (new XCETemplate(){name="ViewOffer", abbreviation = abbrev, fields=fields});
		}		
	}		
}
