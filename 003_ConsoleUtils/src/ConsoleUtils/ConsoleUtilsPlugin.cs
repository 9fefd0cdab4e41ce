/*
 * Declares the raw entry points of the native ConsoleUtils library as static extern methods, with
 * no managed logic between caller and native code. Plugin setup and polling calls sit beside
 * queries that return integers or raw pointers. The UI requests start native work and report back
 * later through a callback delegate plus an opaque userData pointer. Pointer results arrive as
 * IntPtr and are left for callers to marshal, and the PeopleList functions take such a pointer as
 * self.
 */
namespace ConsoleUtils
{
    using System;
    using System.Runtime.InteropServices;

    public class ConsoleUtilsPlugin
    {
        [DllImport("ConsoleUtils", EntryPoint = "InitializePlugin")]
        public static extern int InitializePlugin(
            int creationFlags);

        [DllImport("ConsoleUtils", EntryPoint = "UpdatePlugin")]
        public static extern int UpdatePlugin();

        [DllImport("ConsoleUtils", EntryPoint = "GetConsoleOnlineState")]
        public static extern int GetConsoleOnlineState();

        /// <summary>
        /// The marshaler keeps the delegate alive only for the duration of this call, so the caller
        /// must hold its own reference for as long as the callback stays registered, and pass that
        /// same instance to RemoveOnlineStateChangedCallback.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "RegisterOnlineStateChangedCallback")]
        public static extern void RegisterOnlineStateChangedCallback(OnOnlineStateChangedDelegate callback);

        [DllImport("ConsoleUtils", EntryPoint = "RemoveOnlineStateChangedCallback")]
        public static extern void RemoveOnlineStateChangedCallback(OnOnlineStateChangedDelegate callback);

        /// <summary>
        /// The bool result has no MarshalAs, so it is read as a four-byte Win32 BOOL, the P/Invoke
        /// default for returns; the same holds for every bool-returning import here that has no
        /// attribute on its return.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "RequestBandwidthMeasurement")]
        public static extern bool RequestBandwidthMeasurement(OnBandwidthMeasurementRequestDelegate callback);
        
        /// <summary>
        /// userData is opaque to the native side. CurrentApp uses the same pattern: it passes an op
        /// handle as userData and looks the op up again inside the callback.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "ShowMiniGuide", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowMiniGuide(int userid, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "ShowEpg", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowEpg(int userid, UnityAOT.GenericActionCallback callback, IntPtr userData);

        /// <summary>
        /// These identity queries return a raw native pointer rather than a string, so converting
        /// it, and handling its memory, is left to the caller.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "PrimaryServiceConfigId", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr PrimaryServiceConfigId();
        
        [DllImport("ConsoleUtils", EntryPoint = "SandboxId", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr SandboxId();
        
        [DllImport("ConsoleUtils", EntryPoint = "TitleId", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TitleId();
        
        [DllImport("ConsoleUtils", EntryPoint = "GetLanguageRegion")]
        public static extern IntPtr GetLanguageRegion();

        [DllImport("ConsoleUtils", EntryPoint = "Version", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr Version();

        [DllImport("ConsoleUtils", EntryPoint = "ShowHelp", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowHelp(int userId, UnityAOT.GenericActionCallback callback, IntPtr userData);

        /// <summary>
        /// appContext crosses as a null-terminated UTF-16 string, and hResult as an unsigned 32-bit
        /// value, so an HRESULT held in a negative int must be cast before the call.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "ShowForError", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowForError([MarshalAs(UnmanagedType.LPWStr)] string appContext, UInt32 hResult, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "LaunchKinectSetupUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool LaunchKinectSetupUIAsync(UInt32 userId, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "LaunchPartyUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool LaunchPartyUIAsync(UInt32 userId, UnityAOT.GenericActionCallback callback, IntPtr userData);

        /// <summary>
        /// The recipient ids go across as an array of UTF-16 string pointers marked [In] only, so
        /// nothing is copied back. The native side sees just a pointer, which is why
        /// numRecipientUserIdList carries the count; it should equal the array length.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "ShowComposeMessageUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowComposeMessageUIAsync(UInt32 userId, [MarshalAs(UnmanagedType.LPWStr)] string defaultMessageText, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] recipientUserIdList, Int32 numRecipientUserIdList, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "ShowMiniGuideWithCommandUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowMiniGuideWithCommandUIAsync(int userId, MiniguideCommand command, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "ShowProfileCardUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowProfileCardUIAsync(int userId, [MarshalAs(UnmanagedType.LPWStr)] string targetXuid, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "ShowSendInvitesUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowSendInvitesUIAsync(Int32 userId, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "SnapDefaultBroadcastApp", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SnapDefaultBroadcastApp(Int32 userId, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "LaunchAchievementsUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool LaunchAchievementsUIAsync(UInt32 userId, UInt32 titleId, UnityAOT.GenericActionCallback callback, IntPtr userData);

        [DllImport("ConsoleUtils", EntryPoint = "LaunchRecentPlayersUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool LaunchRecentPlayersUIAsync(UInt32 userId, UnityAOT.GenericActionCallback callback, IntPtr userData);

        /// <summary>
        /// Both id lists follow the same array-plus-count convention as ShowComposeMessageUIAsync.
        /// This is the only UI call here that reports through ObjectResultCallback, whose IntPtr
        /// result is left for the caller to read.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "ShowPeoplePickerUIAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowPeoplePickerUIAsync(uint userId, [MarshalAs(UnmanagedType.LPWStr)] string promptText,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] selectFromUserIdList, int numSelectFrom,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] preselectedUserIdList, int numPreselected,
            uint minimumSelectionCount, uint maximumSelectionCount, UnityAOT.ObjectResultCallback callback, IntPtr userData);
        
        /// <summary>
        /// Gives TrySnapOther and TrySnapSelf a StdCall function pointer type, with lresult
        /// marshaled as a one-byte bool. The caller must keep the delegate referenced until it
        /// fires.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SnapThunk(uint result, [MarshalAs(UnmanagedType.I1)] bool lresult, IntPtr userData);
        
        [DllImport("ConsoleUtils", EntryPoint = "TrySnapOther", CallingConvention = CallingConvention.StdCall)]
        public static extern bool TrySnapOther(uint userId, [MarshalAs(UnmanagedType.LPWStr)] string uri, SnapThunk callback, IntPtr userData);
        
        
        [DllImport("ConsoleUtils", EntryPoint = "TrySnapSelf", CallingConvention = CallingConvention.StdCall)]
        public static extern bool TrySnapSelf(SnapThunk callback, IntPtr userData);
        
        
        
        /// <summary>
        /// The three PeopleList functions share the native list pointer passed as self. A reader
        /// takes PeopleList_Length, fetches each index below it with PeopleList_GetAt, and calls
        /// PeopleList_Dispose last, after which self must not be used again.
        /// </summary>
        [DllImport("ConsoleUtils", EntryPoint = "PeopleList_GetAt", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr PeopleList_GetAt(IntPtr self, uint idx);
        
        
        
        [DllImport("ConsoleUtils", EntryPoint = "PeopleList_Length", CallingConvention = CallingConvention.StdCall)]
        public static extern uint PeopleList_Length(IntPtr self);
        
        
        
        
        
        [DllImport("ConsoleUtils", EntryPoint = "PeopleList_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void PeopleList_Dispose(IntPtr self);
        
        
        
    }
}
