/*
 * Enums that cross to the native Users plug-in as their numbers, so the values must stay as they
 * are. AccountPickerOptions goes to RequestSignIn, and the trace level goes to
 * SetTraceLevelForUsersLiveContext.
 */
namespace Users {
    public enum AccountPickerOptions {
        None = 0,
        AllowGuests = 1,
    }

    public enum XboxOneAgeGroup {
        Unknown = 0,
        Child = 1,
        Teen = 2,
        Adult = 3,
    }

    /// <summary>
    /// The Xbox Live privileges a user may hold.
    /// </summary>
    public enum XboxOnePrivileges {
        /// <summary>
        /// PlatformProfile.Privileges yields raw ints; a cast to this enum names only the values
        /// listed here.
        /// </summary>
        Broadcast = 190,
        ViewFriendsList = 197,
        GameDvr = 198,
        MultiplayerParties = 203,
        CommunicationVoiceInGame = 205,
        PurchaseContent = 245,
        UserCreatedContent = 247,
        ProfileViewing = 249,
        Communications = 252,
        MultiplayerSessions = 254,
        AddFriend = 255,
    }

    public enum XboxServicesDiagnosticsTraceLevel {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
    }
}
