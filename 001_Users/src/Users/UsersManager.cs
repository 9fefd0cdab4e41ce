using System;
using UnityAOT;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Users {
    /// <summary>
    /// Provides managed access to the local user state (users and controllers) and their current members.
    /// </summary>
    public class UsersManager : IDisposable {
        #region Public Properties

        /// <summary>
        /// Event is raised when the plugin requests a render thread event.
        /// </summary>
        public static event UsersManager.OnRenderThreadEventRequestRequiredDelegate OnRenderThreadEventRequestRequired;

        /// <summary>
        /// Event is raised when any user is added or removed. Added users are not fully signed in and will remain in a guest state until their WasAdded code is resolved completely.
        /// </summary>
        public static event OnUserChangeDelegate OnUsersChanged; // Invoked after the users dictionary has been updated.


        /// <summary>
        /// Event is raised when a new user signs in.
        /// </summary>
        public static event OnUserObjectHasChangedDelegate OnUserSignIn;

        /// <summary>
        /// Event is raised when a user signs out. All relevant native handles have already been destroyed.
        /// </summary>
        public static event OnUserObjectHasChangedDelegate OnUserSignOut;

        /// <summary>
        /// Event is raised when one of the values in a user object changes. The user object has already been refreshed when this event is raised.
        /// </summary>
        public static event OnUserObjectHasChangedDelegate OnDisplayInfoChanged;

        /// <summary>
        /// Event is raised when a sign in has been completed.
        /// </summary>
        public static event OnSignInCompleteDelegate OnSignInComplete;

        public static event OnUserSignOutStartedDelegate OnSignOutStarted; // Will be invoked when a user is about to be signed out.  Allows user to defer the signout.

        public static event OnAudioDeviceAddedDelegate OnAudioDeviceAdded;

        public static event OnAudioDeviceChangedDelegate OnAudioDeviceChanged;

        public static event OnAudioDeviceRemovedDelegate OnAudioDeviceRemoved;

        /// <summary>
        /// Handles the OS user sign-in process (console UI).  This function is asynchronous
        /// </summary>
        /// <param name="options"></param>
        /// <param name="controllerId"></param>
        /// <returns>False if controllerId is invalid, or controllerId already belongs to a user. You do not need to set controllerId (and should not modify it's behavior in that case).</returns>
        public static bool RequestSignIn(AccountPickerOptions options, ulong controllerId = 0xFFFFFFFFFFFFFFFF) {
            // On immediate rejection OnSignInComplete fires synchronously with resultType 0 and
            // userId -1. No native completion follows in that case.
            bool returnStatus = UsersPlugin.RequestSignIn(options, controllerId, RequestSignInOnSignInCompleteThunk);
            if (!returnStatus) {
                if (OnSignInComplete != null)
                    OnSignInComplete(0, -1);
            }
            return returnStatus;
        }

        /// <summary>
        /// Returns true if someone is signed in.
        /// </summary>
        public static bool IsSomeoneSignedIn {
            get {
                return UsersPlugin.IsSignedIn();
            }
        }

        /// <summary>
        /// Gets the user for the given id. Returns a null pointer if the user doesn't exist
        /// </summary>
        /// <param name="id">The id of the user. On other platforms besides Xbox One, this is arbitrary session-only id.</param>
        /// <returns></returns>
        public static User FindUserById(int id) {
            // Returns the first match in Users, or null. The lookup depends on the list having
            // been updated first.
            for (int i = 0; i < Users.Count; i++) {
                if (Users[i].Id == id) {
                    return Users[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the position in Users, not the native Index. Returns -1 when no user has that
        /// Id.
        /// </summary>
        public static int FindUserIdxById(int id) {
            for (int i = 0; i < Users.Count; i++) {
                if (Users[i].Id == id) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps the tracking id to a native index, then finds the User whose Index matches. Returns
        /// null if none matches.
        /// </summary>
        public static User FindUserByTrackingId(UInt64 trackingId) {
            return FindUserWithIndex(UsersPlugin.FindUserIndexByTrackingId(trackingId));
        }

        public static bool GetCommonProfile(int idx, out CommonProfile profile)
        {
            return UsersPlugin.GetCommonProfile(idx, out profile);
        }

        /// <summary>
        /// Asks the plugin for the native index, unlike FindUserIdxById, which searches the managed
        /// list.
        /// </summary>
        public static int FindUserIndexById(int id)
        {
            return UsersPlugin.FindUserIndexById(id);
        }

        /// <summary>
        /// Each read asks the plugin, so the value can differ between reads. Callers read it once
        /// per pass.
        /// </summary>
        public static int NumUsers { get { return UsersPlugin.GetNumUsers(); } }

        /// <summary>
        /// The users.
        /// </summary>
        public static List<User> Users;

        /// <summary>
        /// Destroys and fully unloads the plugin. Please call this when exiting the app.
        /// </summary> 
        public static void Destroy() {
            // gInstance is cleared so that Create can be called again.
            if (gInstance != null) {
                gInstance.Dispose();
                gInstance = null;
            }
        }

        /// <summary>
        /// Initializes and loads the plugin. Call this before any other interactions with the users manager occur.
        /// </summary>
        public static void Create(int creationFlags = 0) {
            // Order matters. The plugin must be initialized before the constructor registers
            // callbacks, and the constructor creates Users, which RefreshUsersList needs.
            UsersPlugin.InitializePlugin(creationFlags);
            gInstance = new UsersManager();
            UsersManager.RefreshUsersList();
        }

        /// <summary>
        /// Destroys all users and reloads them. Mostly for debugging purposes, but can also be used if you want to avoid their adverse memory overhead
        /// </summary>
        public static void RefreshUsersList() {
            // Users is null until Create. Clearing drops existing User objects without raising
            // OnUserRemoved.
            Users.Clear();
            int num = NumUsers;
            for (int i = 0; i < num; i++) {
                // Users are built by position 0..NumUsers-1, and each reads its profile on
                // construction.
                User user = new User(i);
                Users.Add(user);
            }
        }

        public static IntPtr GetGamerPicRenderThreadEventRequestEventCallback() {
            return UsersPlugin.GetGamerPicRenderThreadEventRequestEvent();
        }
        #endregion

        #region Private Members
        private UsersManager() {
            UsersPlugin.RegisterUsersChangedCallback(gOnUserChangedThunk);
            UsersPlugin.RegisterUserSignedInCallback(gOnUserSignInThunk);
            UsersPlugin.RegisterUserSignedOutCallback(gOnUserSignOutThunk);
            UsersPlugin.RegisterUserDisplayInfoChangedCallback(gOnDisplayInfoChangedThunk);
            UsersPlugin.RegisterUserSignOutStartedCallback(gOnUserSignOutStartedThunk);
            UsersPlugin.RegisterAudioDeviceAddedCallback(gOnAudioDeviceAddedThunk);
            UsersPlugin.RegisterAudioDeviceChangedCallback(gOnAudioDeviceChangedThunk);
            UsersPlugin.RegisterAudioDeviceRemovedCallback(gOnAudioDeviceRemovedThunk);

            UsersPlugin.RegisterOnRenderRequestRequiredCallback(gOnRenderThreadEventRequestRequiredThunk);
            Users = new List<User>();
            PlatformSpecificInit();
        }

        public void Dispose() {
            // Platform callbacks are removed first. Users is left as it was.
            PlatformSpecificCleanup();
            UsersPlugin.RemoveUsersChangedCallback(gOnUserChangedThunk);
            UsersPlugin.RemoveUserSignedInCallback(gOnUserSignInThunk);
            UsersPlugin.RemoveUserSignedOutCallback(gOnUserSignOutThunk);
            UsersPlugin.RemoveUserDisplayInfoChangedCallback(gOnDisplayInfoChangedThunk);
            UsersPlugin.RemoveUserSignOutStartedCallback(gOnUserSignOutStartedThunk);
            UsersPlugin.RemoveAudioDeviceAddedCallback(gOnAudioDeviceAddedThunk);
            UsersPlugin.RemoveAudioDeviceChangedCallback(gOnAudioDeviceChangedThunk);
            UsersPlugin.RemoveAudioDeviceRemovedCallback(gOnAudioDeviceRemovedThunk);
        }

        private static UsersManager gInstance = null;
        /// <summary>
        /// Each native callback is held in a static field so the delegate stays reachable while
        /// native code keeps its pointer. Dispose must pass these same instances to unregister
        /// them.
        /// </summary>
        private static OnUserChangeDelegate gOnUserChangedThunk = OnUsersChangedThunk;
        private static OnUserObjectHasChangedDelegate gOnUserSignInThunk = OnUserSignInThunk;
        private static OnUserObjectHasChangedDelegate gOnUserSignOutThunk = OnUserSignOutThunk;
        private static OnUserObjectHasChangedDelegate gOnDisplayInfoChangedThunk = OnDisplayInfoChangedThunk;
        private static OnUserSignOutStartedDelegate gOnUserSignOutStartedThunk = OnUserSignOutStartedThunk;
        private static ObjectResultCallback gOnAudioDeviceAddedThunk = OnAudioDeviceAddedThunk;
        private static ObjectResultCallback gOnAudioDeviceChangedThunk = OnAudioDeviceChangedThunk;
        private static ObjectResultCallback gOnAudioDeviceRemovedThunk = OnAudioDeviceRemovedThunk;
        private static UsersPlugin.OnRenderThreadEventRequestRequired gOnRenderThreadEventRequestRequiredThunk = OnRenderThreadEventRequestRequiredThunk;

        #region Delegates
        /// <summary>
        /// Raised when a headset is added.
        /// </summary>
        /// <param name="args"></param>
        public delegate void OnAudioDeviceAddedDelegate(AudioDeviceAddedEventArgs args);

        /// <summary>
        /// Raised when the audio device changes its default endpoint ID or device state.
        /// Unity's Microphone class does not currently expose this functionality. It knows immediately at the time AudioSettings.OnAudioConfigurationChange is called which device will be used,
        /// so as a consequence most games should treat mic headsets as if they do not exist entirely.
        /// </summary>
        /// <param name="args"></param>
        public delegate void OnAudioDeviceChangedDelegate(AudioDeviceChangedEventArgs args);

        /// <summary>
        /// Raised when a headset is removed.
        /// </summary>
        /// <param name="args"></param>
        public delegate void OnAudioDeviceRemovedDelegate(AudioDeviceRemovedEventArgs args);

        /// <summary>
        /// Raised when a controller is paired to a different user, or when a controller disconnects on Xbox One.
        /// </summary>
        /// <param name="controllerType">A simple stringified version of the vendor-id or something similar. Useful for debugging to see your controllers</param>
        /// <param name="controllerId">This is what all Xbox One APIs take as an argument to identify a controller</param>
        /// <param name="previousUser">Always null on Win32, on Xbox One can be null if wan't paired to a user before</param>
        /// <param name="user">Always null on Win32, on Xbox One will be null if controller disconnected</param>
        public delegate void OnControllerPairingChangedDelegate(string controllerType, ulong controllerId, User previousUser, User user);

        public delegate void OnRenderThreadEventRequestRequiredDelegate(Int32 eventId);

        public delegate void OnSignOutStartedDelegate(int userId, SignOutDeferral deferral);

        #endregion
        #endregion

        #region Thunks
        [MonoPInvokeCallback(typeof(UsersPlugin.OnRenderThreadEventRequestRequired))]
        public static void OnRenderThreadEventRequestRequiredThunk(Int32 eventId)
        {
            if (OnRenderThreadEventRequestRequired != null)
            {
                OnRenderThreadEventRequestRequired(eventId);
            }
        }

        [MonoPInvokeCallback(typeof(ObjectResultCallback))]
        public static void OnAudioDeviceAddedThunk(uint hresult, IntPtr lresult, IntPtr userData) {
            // Exceptions are caught and logged so none propagates back into the native caller.
            try
            {
                if (OnAudioDeviceAdded != null)
                {
                    // Args are built from lresult only when a handler exists. The matching User is
                    // refreshed first, and it is null if the id is not in Users.
                    AudioDeviceAddedEventArgs args = new AudioDeviceAddedEventArgs(lresult);
                    args.User = UsersManager.FindUserById(args.UserId);
                    if (args.User != null)
                        args.User.Refresh();
                    OnAudioDeviceAdded(args);
                }
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }

        [MonoPInvokeCallback(typeof(ObjectResultCallback))]
        public static void OnAudioDeviceChangedThunk(uint hresult, IntPtr lresult, IntPtr userData) {
            try
            {
                if (OnAudioDeviceChanged != null)
                {
                    AudioDeviceChangedEventArgs args = new AudioDeviceChangedEventArgs(lresult);
                    args.User = UsersManager.FindUserById(args.UserId);
                    if (args.User != null)
                        args.User.Refresh();
                    OnAudioDeviceChanged(args);
                }
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }

        [MonoPInvokeCallback(typeof(ObjectResultCallback))]
        public static void OnAudioDeviceRemovedThunk(uint hresult, IntPtr lresult, IntPtr userData) {
            try
            {
                if (OnAudioDeviceRemoved != null)
                {
                    AudioDeviceRemovedEventArgs args = new AudioDeviceRemovedEventArgs(lresult);
                    args.User = UsersManager.FindUserById(args.UserId);
                    if (args.User != null)
                        args.User.Refresh();
                    OnAudioDeviceRemoved(args);
                }
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }

        [MonoPInvokeCallback(typeof(OnSignInCompleteDelegate))]
        public static void RequestSignInOnSignInCompleteThunk(int resultType, int userId) {
            try
            {
                if (OnSignInComplete != null)
                {
                    // The list is updated before handlers run so that the new user can be found by
                    // id. Both steps are skipped when no one has subscribed.
                    UpdateUserListNonDestructively();
                    OnSignInComplete(resultType, userId);
                }
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }

        [MonoPInvokeCallback(typeof(OnUserChangeDelegate))]
        public static void OnUsersChangedThunk(int id, bool wasAdded) {
            try
            {
                // The list is updated before OnUsersChanged, so handlers see the new state.
                UpdateUserListNonDestructively();
                if (OnUsersChanged != null)
                    OnUsersChanged(id, wasAdded);
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }
        [MonoPInvokeCallback(typeof(OnUserObjectHasChangedDelegate))]
        public static void OnUserSignInThunk(int id) {
            try
            {
                UpdateUserListNonDestructively();
                if (OnUserSignIn != null)
                    OnUserSignIn(id);
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }
        [MonoPInvokeCallback(typeof(OnUserObjectHasChangedDelegate))]
        public static void OnUserSignOutThunk(int id) {
            try
            {
                // Handlers run before the list update, so FindUserById can still return the
                // signing-out user.
                if (OnUserSignOut != null) {
                    OnUserSignOut(id);
                }
                UpdateUserListNonDestructively(); // By doing this here, we allow users to defer (via SignOutDeferal), the OnUserSignOut action.
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }
        [MonoPInvokeCallback(typeof(OnUserObjectHasChangedDelegate))]
        public static void OnDisplayInfoChangedThunk(int id) {
            try
            {
                // The User is refreshed before both the per-user and the static event fire, so
                // handlers read current values.
                User theUser = FindUserById(id);
                if (theUser != null)
                {
                    theUser.Refresh();
                    theUser.NotifyOfDisplayInfoChange();
                }

                if (OnDisplayInfoChanged != null)
                    OnDisplayInfoChanged(id);
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }
        [MonoPInvokeCallback(typeof(OnUserSignOutStartedDelegate))]
        public static void OnUserSignOutStartedThunk(int id, IntPtr deferral) {
            try
            {
                if (OnSignOutStarted != null)
                {
                    // The native deferral pointer is passed through unchanged.
                    OnSignOutStarted(id, deferral);
                }
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Matches the native Index, not the list position. The two agree only after
        /// UpdateUserListNonDestructively.
        /// </summary>
        private static User FindUserWithIndex(int idx) {
            for (int i = 0; i < Users.Count; i++) {
                if (Users[i].Index == idx) {
                    return Users[i];
                }
            }
            return null;
        }


        /// <summary>
        /// Updates current user state. This function preserves any already existing users, and simply ensures that the indices are correct.
        /// If you want a new user list, use UsersManager.RefreshUsersList instead.
        /// You only need to update the users when requested via the UsersManager.OnUsersChanged event (this thunk is already called by the plugin automatically)
        /// </summary>
        public static void UpdateUserListNonDestructively() {
            // Walks backwards so that RemoveAt does not shift entries still to be visited. Index
            // -1 means the plugin no longer knows this Id. OnUserRemoved is raised while the User
            // is still in the list.
            for (int i = Users.Count - 1; i >= 0; i--) {
                Users[i].Index = UsersPlugin.FindUserIndexById(Users[i].Id);
                if (Users[i].Index == -1) {
                    Users[i].NotifyOfUserRemoval();
                    Users.RemoveAt(i);
                }
            }
            // Rebuilds the list in native index order. Existing User objects, and their event
            // subscriptions, are kept; new ones are created only for unmatched indices. For
            // example, if A was at 0 and B at 1, and B leaves while C appears at 1, the result is
            // [A, new C].
            int num = NumUsers;
            List<User> newUsers = new List<User>();
            for (int i = 0; i < num; i++) {
                User current = FindUserWithIndex(i);
                if (current == null)
                    current = new User(i);
                newUsers.Add(current);
            }
            // Users is replaced, not edited, so a reference to the old list held elsewhere goes
            // stale.
            Users = newUsers;
        }


        #region PlatformSpeific Data
        /// <summary>
        /// Raised when a controller is paired to a different user, or when a controller disconnects.
        /// </summary>
        public static event OnControllerPairingChangedDelegate OnControllerPairingChanged;

        /// <summary>
        /// Raised when the current user on this app is changed.
        /// </summary>
        public static event AppCurrentUserChangedCallback OnAppCurrentUserChanged;

        public static bool GetPlatformProfile(int idx, out PlatformProfile profile) {
            return UsersPlugin.GetPlatformProfile(idx, out profile);
        }

        /// <summary>
        /// Returns the controller ids of all paired controllers for the given user
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public static List<UInt64> GetPairedControllerIds(int idx) {
            // Returns null, not an empty list, both off Xbox One and on failure.
            if (UsersPlugin.AmXboxOne) {
                int numPairedControllers;
                // The native side gets a 9-entry buffer and capacity 9. Only the first
                // numPairedControllers entries are copied.
                UInt64[] ret = new UInt64[9];
                bool success = UsersPlugin.GetPairedControllerIds(idx, ret, 9, out numPairedControllers);
                if (!success) {
                    UnityPlugin.UsersLog.LogError("GetPairedControllerIds failed for user idx " + idx);
                    return null;
                }
                List<UInt64> actualRet = new List<UInt64>(numPairedControllers);
                for (int i = 0; i < numPairedControllers; i++) {
                    actualRet.Add(ret[i]);
                }
                return actualRet;
            }
            return null;
        }

        /// <summary>
        /// Gets the gamer picture of this user asynchronously. when the picture is done loading the delegate will be called.
        /// </summary>
        /// <param name="idx">The index of the user to load the gamer picture for</param>
        /// <param name="userPictureSize">The user picture size. this can be XboxOneUserPictureSize.Small, XboxOneUserPictureSize.Medium, or XboxOneUserPictureSize.Large</param>
        /// <param name="texture">the texture to load this picture into. this must point to a IUnityGraphicsD3D11, after that it must be converted to a Microsoft::WRL::ComPtr<T>* or an IUnknown* prior to calling this func.</param>
        /// <param name="callback">The callback thats called when this operation succeeds or fails.</param>
        /// <returns> True if the request for the picture was proccessed successfully, false otherwise.</returns>
        public static bool GetGamerPictureAsync(int idx, int userPictureSize, IntPtr texture, OnAsyncImageLoadedDelegate callback) {
            // Callbacks are keyed by texture pointer. A second request on the same texture before
            // completion replaces the first callback, so only the latest is called.
            ImageLoadingCallbacks[texture] = callback;
            if (UsersPlugin.GetGamerPictureAsync(idx, userPictureSize, texture, gOnPictureThunk)) {
                return true;
            }
            // On immediate failure the entry is removed and the callback is never called; the
            // return value is the only signal.
            ImageLoadingCallbacks.Remove(texture);
            return false;
        }

        /// <summary>
        /// Gets the application picture for the given user asynchronously. when the picture is done loading the delegate will be called.
        /// </summary>
        /// <param name="idx">The index of the user to load the application picture for</param>
        /// <param name="userPictureSize">The user picture size. this can be XboxOneUserPictureSize.Small, XboxOneUserPictureSize.Medium, or XboxOneUserPictureSize.Large</param>
        /// <param name="texture">the texture to load this picture into. this must point to a IUnityGraphicsD3D11, after that it must be converted to a Microsoft::WRL::ComPtr<T>* or an IUnknown* prior to calling this func.</param>
        /// <param name="callback">The callback thats called when this operation succeeds or fails.</param>
        /// <returns> True if the request for the picture was proccessed successfully, false otherwise.</returns>
        public static bool GetApplicationPictureAsync(int idx, int userPictureSize, IntPtr texture, OnAsyncImageLoadedDelegate callback) {
            ImageLoadingCallbacks[texture] = callback;
            if (UsersPlugin.GetApplicationPictureAsync(idx, userPictureSize, texture, gOnPictureThunk)) {
                return true;
            }
            ImageLoadingCallbacks.Remove(texture);
            return false;
        }

        public static void SetTraceLevelForUsersLiveContext(int id, XboxServicesDiagnosticsTraceLevel traceLevel)
        {
            UsersPlugin.SetTraceLevelForUsersLiveContext(id, traceLevel);
        }

        public static User FindUserByXUID(string xuid)
        {
            for (int i = 0; i < Users.Count; i++)
            {
                // Exact string comparison against the cached UID.
                if (Users[i].UID == xuid)
                {
                    return Users[i];
                }
            }
            return null;
        }

        /// <summary>
        /// This returns the current user selected in the custom shell.
        /// </summary>
        /// <returns>Returns null if we do not have a valid user.</returns>
        public static User GetAppCurrentUser()
        {
            // Null when the app's current user id is not in Users.
            return FindUserById(UsersPlugin.GetAppCurrentUserId());
        }


        private static Dictionary<IntPtr, OnAsyncImageLoadedDelegate> ImageLoadingCallbacks = new Dictionary<IntPtr, OnAsyncImageLoadedDelegate>();

        private void PlatformSpecificInit() {
            // These callbacks are registered only on Xbox One, and PlatformSpecificCleanup removes
            // them under the same check.
            if (UsersPlugin.AmXboxOne) {
                UsersPlugin.RegisterControllerPairingChangedNativeCallback(gOnControllerPairingChangedNativeThunk);
                //Register on app user changed to signal the user change of the current user on the shell.
                UsersPlugin.RegisterAppCurrentUserChangedCallback(gAppCurrentUserChangedThunk);
            }
        }

        private void PlatformSpecificCleanup() {
            if (UsersPlugin.AmXboxOne) {
                UsersPlugin.RemoveControllerPairingChangedNativeCallback(gOnControllerPairingChangedNativeThunk);
                UsersPlugin.RemoveAppCurrentUserChangedCallback(gAppCurrentUserChangedThunk);
            }
        }

        /// <summary>
        /// The entry is removed before the call, so each request completes at most once.
        /// Completions for unknown textures are ignored, and a null callback is allowed.
        /// </summary>
        public static void OnPictureAsyncImpl(uint hresult, IntPtr texture, int userId) {
            if (ImageLoadingCallbacks.ContainsKey(texture)) {
                OnAsyncImageLoadedDelegate callback = ImageLoadingCallbacks[texture];
                ImageLoadingCallbacks.Remove(texture);
                if (callback != null) {
                    callback(hresult, texture, userId);
                }
            }
        }


        [MonoPInvokeCallback(typeof(OnAsyncImageLoadedDelegate))]
        public static void OnPictureAsyncThunk(uint hresult, IntPtr texture, int userId) {
            OnPictureAsyncImpl(hresult, texture, userId);
        }

        private static OnAsyncImageLoadedDelegate gOnPictureThunk = OnPictureAsyncThunk;

        [MonoPInvokeCallback(typeof(OnControllerPairingChangedNativeCallback))]
        public static void OnControllerPairingChangedThunk([MarshalAs(UnmanagedType.LPWStr)] string controllerType, UInt64 controllerId, int previousUserId, int userId) {
            try
            {
                // Pairing lists are updated only when a handler is subscribed. Without
                // subscribers, pairedControllerIds are not kept in step.
                if (OnControllerPairingChanged != null) {

                    // Ids not in Users give null. This covers an id with no previous owner and a
                    // disconnect.
                    User previousUser = FindUserById(previousUserId);
                    User user = FindUserById(userId);
                    // We have to maintain the pairedControllerIds ourselves. Unfortunately, Xbox One doesn't add the pairing ID immediately
                    if (previousUser != null)
                        previousUser.pairedControllerIds.Remove(controllerId);
                    if (user != null)
                        user.pairedControllerIds.Add(controllerId);

                    OnControllerPairingChanged(controllerType, controllerId, previousUser, user);
                }
            }
            catch (System.Exception ex)
            {
                UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
            }
        }

         private static OnControllerPairingChangedNativeCallback gOnControllerPairingChangedNativeThunk = OnControllerPairingChangedThunk;

         [MonoPInvokeCallback(typeof(AppCurrentUserChangedCallback))]
         public static void OnAppCurrentUserChangedCallbackThunk()
         {
             try
             {
                 if (OnAppCurrentUserChanged != null)
                 {
                     OnAppCurrentUserChanged();
                 }
             }
             catch (System.Exception ex)
             {
                 UnityPlugin.UsersLog.LogCallbackException(UnityPlugin.Utils.FormatException(ex));
             }
         }

         private static AppCurrentUserChangedCallback gAppCurrentUserChangedThunk = OnAppCurrentUserChangedCallbackThunk;
        #endregion
        #endregion
    }
}
