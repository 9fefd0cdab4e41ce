/*
 * P/Invoke declarations for the native Users library, all stdcall. Profile, controller and picture
 * queries take idx, a position in the native user list, which FindUserIndexById and
 * FindUserIndexByTrackingId derive from ids. Event callbacks come in Register/Remove pairs. Any
 * delegate handed to native code must stay referenced by the caller while native code can still
 * call it, or the garbage collector may reclaim it.
 */
using System;
using System.Runtime.InteropServices;
using UnityAOT;

namespace Users {
    /// <summary>
    /// The native "Users" plug-in of the console.
    /// </summary>
    public static class UsersPlugin {
        /// <summary>
        /// The plug-in raises this to ask for a render-thread event; the example answers with the
        /// function from GetGamerPicRenderThreadEventRequestEvent.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnRenderThreadEventRequestRequired(Int32 eventId);

        /// <summary>
        /// This build of the plug-in is the Xbox One one.
        /// </summary>
        public static bool AmXboxOne { get { return true; } }

        /// <summary>
        /// creationFlags is passed through as given.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void InitializePlugin(int creationFlags);

        /// <summary>
        /// A false return means no sign-in was started. The callback reports the result type and
        /// the new user's id, or -1.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern bool RequestSignIn(AccountPickerOptions options, UInt64 controllerId, OnSignInCompleteDelegate callback);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsSignedIn();

        /// <summary>
        /// The number of users in the native list that idx positions refer to.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetNumUsers();

        /// <summary>
        /// Both profile getters copy a native struct out. PlatformProfile's string and array fields
        /// still point into native memory.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetCommonProfile(int idx, out CommonProfile profile);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetPlatformProfile(int idx, out PlatformProfile profile);

        /// <summary>
        /// Maps a user id to its idx; ids and positions differ, as User carries both Id and Index.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern int FindUserIndexById(int id);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern int FindUserIndexByTrackingId(UInt64 trackingId);

        /// <summary>
        /// The caller supplies an array of capacity entries. Native code writes ids into it, [Out]
        /// copies them back, and numControllerIds says how many were written.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetPairedControllerIds(int idx, [Out] UInt64[] controllerIds, int capacity, out int numControllerIds);

        /// <summary>
        /// The texture pointer goes to native code and comes back in the callback along with the
        /// HRESULT and the user id.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetGamerPictureAsync(int idx, int userPictureSize, IntPtr texture, OnAsyncImageLoadedDelegate callback);

        /// <summary>
        /// Same shape as GetGamerPictureAsync, for the application's picture.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetApplicationPictureAsync(int idx, int userPictureSize, IntPtr texture, OnAsyncImageLoadedDelegate callback);

        /// <summary>
        /// Takes a user id, not an idx.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetTraceLevelForUsersLiveContext(int id, XboxServicesDiagnosticsTraceLevel traceLevel);

        /// <summary>
        /// Returns a user id, which FindUserIndexById turns into an idx.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetAppCurrentUserId();

        /// <summary>
        /// The native function to run on the render thread with the event id that OnRenderThreadEventRequestRequired asks for.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetGamerPicRenderThreadEventRequestEvent();

        /// <summary>
        /// SignOutDeferral's constructor calls Take, and its Complete calls
        /// CompleteSignOutDeferral; the sign-out is held until that second call.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void TakeSignOutDeferral(IntPtr deferral);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void CompleteSignOutDeferral(IntPtr deferral);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterOnRenderRequestRequiredCallback(OnRenderThreadEventRequestRequired callback);

        /// <summary>
        /// wasAdded tells an added user from a removed one. Pass Remove the delegate that was
        /// registered.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterUsersChangedCallback(OnUserChangeDelegate callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveUsersChangedCallback(OnUserChangeDelegate callback);

        /// <summary>
        /// Signed-in, signed-out and display-info callbacks each receive only the user's id.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterUserSignedInCallback(OnUserObjectHasChangedDelegate callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveUserSignedInCallback(OnUserObjectHasChangedDelegate callback);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterUserSignedOutCallback(OnUserObjectHasChangedDelegate callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveUserSignedOutCallback(OnUserObjectHasChangedDelegate callback);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterUserDisplayInfoChangedCallback(OnUserObjectHasChangedDelegate callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveUserDisplayInfoChangedCallback(OnUserObjectHasChangedDelegate callback);

        /// <summary>
        /// deferral is the pointer to wrap in a SignOutDeferral to hold the sign-out.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterUserSignOutStartedCallback(OnUserSignOutStartedDelegate callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveUserSignOutStartedCallback(OnUserSignOutStartedDelegate callback);

        /// <summary>
        /// For the three audio device callbacks, lresult points to native args whose first int32 is
        /// the user id, as the AudioDevice*EventArgs constructors read it.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterAudioDeviceAddedCallback(ObjectResultCallback callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveAudioDeviceAddedCallback(ObjectResultCallback callback);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterAudioDeviceChangedCallback(ObjectResultCallback callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveAudioDeviceChangedCallback(ObjectResultCallback callback);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterAudioDeviceRemovedCallback(ObjectResultCallback callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveAudioDeviceRemovedCallback(ObjectResultCallback callback);

        /// <summary>
        /// controllerType arrives as a UTF-16 string, along with the previous and new user ids.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterControllerPairingChangedNativeCallback(OnControllerPairingChangedNativeCallback callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveControllerPairingChangedNativeCallback(OnControllerPairingChangedNativeCallback callback);

        /// <summary>
        /// Carries no arguments; the new user is read with GetAppCurrentUserId.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterAppCurrentUserChangedCallback(AppCurrentUserChangedCallback callback);
        [DllImport("Users", CallingConvention = CallingConvention.StdCall)]
        public static extern void RemoveAppCurrentUserChangedCallback(AppCurrentUserChangedCallback callback);
    }
}
