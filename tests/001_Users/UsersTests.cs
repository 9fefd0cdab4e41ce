/*
 * Drives UsersManager through the console-side entry points of the native "Users" library and
 * checks the events it raises, in what order, and the user list left behind. Each test resets the
 * console and creates the manager in the constructor, then destroys the manager in Dispose.
 * UsersManager's events are static, so each test unsubscribes its handlers before asserting, and
 * they cannot leak into later tests. The console calls raise their events before they return: the
 * tests assert right after each call, with no frame or wait in between.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Users;
using Xunit;

namespace Tests.UsersPart
{
    // The device's part of the console stand-in (stubs/Users/users.c): what the people at the console do.
    static class XboxConsole
    {
        /// <summary>
        /// Puts the console back to its starting users (ids 1 and 2, with controllers 1001 and 1002
        /// paired, as the tests below expect), so that each test sees the same state.
        /// </summary>
        [DllImport("Users")] public static extern void Console_Reset();
        /// <summary>
        /// Signs user id out as if from the console; the int result is not checked by these tests.
        /// </summary>
        [DllImport("Users")] public static extern int Console_SignOut(int id);
        /// <summary>
        /// Pairs controllerId to userId; a controller already paired to someone else moves, and the
        /// previous owner is reported.
        /// </summary>
        [DllImport("Users")] public static extern void Console_PairController(ulong controllerId, int userId);
        /// <summary>
        /// As the audio test reads it, change 0 is reported as added, 1 as changed and 2 as
        /// removed.
        /// </summary>
        [DllImport("Users")] public static extern void Console_Headset(int change, int userId);
        [DllImport("Users")] public static extern void Console_ChangeGamertag(int id, string gamertag);
        /// <summary>
        /// Returns as an int the trace level the manager last set for that user's live context, so
        /// it is compared with the enum cast to int.
        /// </summary>
        [DllImport("Users")] public static extern int Console_TraceLevel(int id);
    }

    /// <summary>
    /// xUnit runs the tests of one collection one at a time; the native console and UsersManager
    /// hold static state, so these tests must not run in parallel.
    /// </summary>
    [Collection("Users console")]
    public class UsersTests : IDisposable
    {
        /// <summary>
        /// The console is reset before Create so that Create reads the fresh user list rather than
        /// what an earlier test left.
        /// </summary>
        public UsersTests()
        {
            XboxConsole.Console_Reset();
            UsersManager.Create();
        }

        /// <summary>
        /// The last test calls Destroy itself, so by the time Dispose runs there, the manager has
        /// already been destroyed once.
        /// </summary>
        public void Dispose()
        {
            UsersManager.Destroy();
        }

        [Fact]
        public void CreateListsTheUsersWithTheirProfiles()
        {
            Assert.True(UsersManager.IsSomeoneSignedIn);
            Assert.Equal(2, UsersManager.NumUsers);
            // Users[0] has Index 0 and Id 1; Index is the position in Users and Id is the
            // console's user id, and the two differ by one at the start.
            User first = UsersManager.Users[0];
            Assert.Equal(new object[] { 0, 1, "RiverRunner", "2533274800000001", true }, new object[] { first.Index, first.Id, first.OnlineID, first.UID, first.IsSignedIn });
            // SponsorId is -1 for this non-guest user, while the sponsored guest in a later test
            // gets its sponsor's id.
            Assert.Equal(new object[] { "Alex Rivera", "RiverRunner", XboxOneAgeGroup.Adult, 12450u, 75, false, -1 },
                new object[] { first.ApplicationDisplayName, first.GameDisplayName, first.AgeGroup, first.GamerScore, first.Reputation, first.IsGuest, first.SponsorId });
            Assert.True(first.IsSignedInLiveUser);
            Assert.Contains(XboxOnePrivileges.MultiplayerSessions, first.Privileges);
            Assert.Equal(new[] { XboxOnePrivileges.GameDvr, XboxOnePrivileges.MultiplayerParties, XboxOnePrivileges.MultiplayerSessions }, UsersManager.Users[1].Privileges);
            Assert.Equal(XboxOneAgeGroup.Teen, UsersManager.Users[1].AgeGroup);
            Assert.Equal(new List<ulong> { 1002 }, UsersManager.Users[1].pairedControllerIds);
        }

        [Fact]
        public void SignInRequestSignsAUserInAndReportsIt()
        {
            List<string> events = new List<string>();
            // Records whether FindUserById already finds the new user, which checks that the user
            // list is updated before OnSignInComplete fires.
            OnSignInCompleteDelegate complete = (result, id) => events.Add("complete " + result + " " + id + " " + (UsersManager.FindUserById(id) != null));
            OnUserChangeDelegate changed = (id, added) => events.Add("changed " + id + " " + added);
            OnUserObjectHasChangedDelegate signedIn = id => events.Add("signed in " + id);
            UsersManager.OnSignInComplete += complete;
            UsersManager.OnUsersChanged += changed;
            UsersManager.OnUserSignIn += signedIn;

            // Controller 1003 is unpaired at the start, so the sign-in succeeds, and the new user
            // gets id 3 with that controller paired.
            Assert.True(UsersManager.RequestSignIn(AccountPickerOptions.None, 1003));

            UsersManager.OnSignInComplete -= complete;
            UsersManager.OnUsersChanged -= changed;
            UsersManager.OnUserSignIn -= signedIn;
            // Order kept: OnUsersChanged with added true, then OnUserSignIn, then OnSignInComplete
            // with result 0 and the new id.
            Assert.Equal(new[] { "changed 3 True", "signed in 3", "complete 0 3 True" }, events);
            Assert.Equal(3, UsersManager.NumUsers);
            User user = UsersManager.FindUserById(3);
            Assert.Equal("NightOwl", user.OnlineID);
            Assert.Equal(new List<ulong> { 1003 }, UsersManager.GetPairedControllerIds(user.Index));
        }

        [Fact]
        public void SignInWithAControllerThatHasAUserFailsWithUserMinusOne()
        {
            List<int> completed = new List<int>();
            OnSignInCompleteDelegate complete = (result, id) => completed.Add(id);
            UsersManager.OnSignInComplete += complete;

            // Controller 1001 already belongs to user 1, so the request returns false and the
            // completion reports user -1 with the list unchanged.
            Assert.False(UsersManager.RequestSignIn(AccountPickerOptions.None, 1001));

            UsersManager.OnSignInComplete -= complete;
            Assert.Equal(new[] { -1 }, completed);
            Assert.Equal(2, UsersManager.NumUsers);
        }

        [Fact]
        public void AccountPickerSignsGuestsInOnlyWhenAllowed()
        {
            List<int> completed = new List<int>();
            OnSignInCompleteDelegate complete = (result, id) => completed.Add(id);
            UsersManager.OnSignInComplete += complete;

            // The first call signs user 3 in. The second is accepted (true) but completes with -1,
            // as no further account is picked. Only the third, with AllowGuests, brings in guest
            // id 4.
            UsersManager.RequestSignIn(AccountPickerOptions.None);
            Assert.True(UsersManager.RequestSignIn(AccountPickerOptions.None));
            UsersManager.RequestSignIn(AccountPickerOptions.AllowGuests);

            UsersManager.OnSignInComplete -= complete;
            Assert.Equal(new[] { 3, -1, 4 }, completed);
            User guest = UsersManager.FindUserById(4);
            Assert.True(guest.IsSponsoredGuest);
            Assert.Equal(1, guest.SponsorId);
        }

        [Fact]
        public void SignOutWaitsForTheDeferralAndKeepsTheUsersWhoStay()
        {
            User stays = UsersManager.FindUserById(1);
            User leaves = UsersManager.FindUserById(2);
            SignOutDeferral deferral = null;
            List<string> events = new List<string>();
            // Wraps the raw deferral handle; the sign-out stays pending until Complete is called
            // on it.
            OnUserSignOutStartedDelegate started = (id, d) => { events.Add("started " + id); deferral = new SignOutDeferral(d); };
            OnUserObjectHasChangedDelegate signedOut = id => events.Add("signed out " + id);
            OnUserChangeDelegate changed = (id, added) => events.Add("changed " + id + " " + added);
            UsersManager.OnSignOutStarted += started;
            UsersManager.OnUserSignOut += signedOut;
            UsersManager.OnUsersChanged += changed;
            leaves.OnUserRemoved += () => events.Add("removed");

            XboxConsole.Console_SignOut(2);
            // While the deferral is pending only the start is seen, and the leaving user is still
            // counted.
            Assert.Equal(new[] { "started 2" }, events);
            Assert.Equal(2, UsersManager.NumUsers);
            deferral.Complete();

            UsersManager.OnSignOutStarted -= started;
            UsersManager.OnUserSignOut -= signedOut;
            UsersManager.OnUsersChanged -= changed;
            // After Complete: OnUserSignOut, then the user's own OnUserRemoved, then
            // OnUsersChanged with added false.
            Assert.Equal(new[] { "started 2", "signed out 2", "removed", "changed 2 False" }, events);
            // The staying user is the same User object, not a rebuilt one.
            Assert.Equal(new[] { stays }, UsersManager.Users);
        }

        [Fact]
        public void DisplayInfoChangeRefreshesTheUser()
        {
            User user = UsersManager.FindUserById(1);
            List<string> seen = new List<string>();
            // The user's own event fires before the manager's, and by then OnlineID already holds
            // the new gamertag.
            user.OnDisplayInfoChanged += () => seen.Add(user.OnlineID);
            OnUserObjectHasChangedDelegate changed = id => seen.Add("changed " + id);
            UsersManager.OnDisplayInfoChanged += changed;

            XboxConsole.Console_ChangeGamertag(1, "RiverKing");

            UsersManager.OnDisplayInfoChanged -= changed;
            Assert.Equal(new[] { "RiverKing", "changed 1" }, seen);
            Assert.Equal("RiverKing", user.GameDisplayName);
        }

        [Fact]
        public void FindsUsersAndFollowsTheAppCurrentUser()
        {
            User second = UsersManager.Users[1];
            Assert.Same(second, UsersManager.FindUserById(2));
            // FindUserIdxById and FindUserIndexById both return the position in Users: id 2 sits
            // at index 1.
            Assert.Equal(1, UsersManager.FindUserIdxById(2));
            Assert.Equal(1, UsersManager.FindUserIndexById(2));
            // Controller ids serve as tracking ids here: 1002 finds its owner, while the unpaired
            // 1003 finds no one.
            Assert.Same(second, UsersManager.FindUserByTrackingId(1002));
            Assert.Null(UsersManager.FindUserByTrackingId(1003));
            Assert.Same(second, UsersManager.FindUserByXUID("2533274800000002"));
            // The first user starts as the app's current user; a new sign-in makes the new user
            // current and fires OnAppCurrentUserChanged exactly once.
            Assert.Same(UsersManager.Users[0], UsersManager.GetAppCurrentUser());
            int changes = 0;
            AppCurrentUserChangedCallback changed = () => changes++;
            UsersManager.OnAppCurrentUserChanged += changed;

            UsersManager.RequestSignIn(AccountPickerOptions.None);

            UsersManager.OnAppCurrentUserChanged -= changed;
            Assert.Equal(1, changes);
            Assert.Same(UsersManager.FindUserById(3), UsersManager.GetAppCurrentUser());
        }

        [Fact]
        public void CurrentUserSigningOutLeavesNoCurrentUserAndFreesTheirController()
        {
            User first = UsersManager.FindUserById(1);
            List<string> events = new List<string>();
            // Logs the controller, whether its previous owner was the first user, and whether it
            // now has no user.
            UsersManager.OnControllerPairingChangedDelegate paired = (type, controller, previous, user) => events.Add(controller + " " + (previous == first) + " " + (user == null));
            AppCurrentUserChangedCallback changed = () => events.Add("current " + (UsersManager.GetAppCurrentUser() == null));
            UsersManager.OnControllerPairingChanged += paired;
            UsersManager.OnAppCurrentUserChanged += changed;

            XboxConsole.Console_SignOut(1);

            UsersManager.OnControllerPairingChanged -= paired;
            UsersManager.OnAppCurrentUserChanged -= changed;
            // The freed controller is reported before the current-user change, and afterwards
            // there is no current user. Controller 1001 can then sign someone in again.
            Assert.Equal(new[] { "1001 True True", "current True" }, events);
            Assert.Null(UsersManager.FindUserById(1));
            Assert.True(UsersManager.RequestSignIn(AccountPickerOptions.None, 1001));
        }

        [Fact]
        public void PairedControllersFollowPairingChanges()
        {
            User first = UsersManager.FindUserById(1);
            User second = UsersManager.FindUserById(2);
            List<string> events = new List<string>();
            UsersManager.OnControllerPairingChangedDelegate paired = (type, controller, previous, user) =>
                events.Add(type + " " + controller + " " + (previous == null ? "none" : previous.OnlineID) + " " + user.OnlineID);
            UsersManager.OnControllerPairingChanged += paired;

            // The first call pairs the free 1003 to user 2 (previous none); the second moves 1002
            // from user 2 to user 1, naming user 2 as previous.
            XboxConsole.Console_PairController(1003, 2);
            XboxConsole.Console_PairController(1002, 1);

            UsersManager.OnControllerPairingChanged -= paired;
            Assert.Equal(new[] { "Gamepad 1003 none SkyTeen", "Gamepad 1002 SkyTeen RiverRunner" }, events);
            Assert.Equal(new List<ulong> { 1001, 1002 }, first.pairedControllerIds);
            Assert.Equal(new List<ulong> { 1003 }, second.pairedControllerIds);
            // After RefreshUsersList the pairing read back for user 1 is unchanged.
            UsersManager.RefreshUsersList();
            Assert.Equal(new List<ulong> { 1001, 1002 }, UsersManager.FindUserById(1).pairedControllerIds);
        }

        [Fact]
        public void AudioDeviceEventsCarryTheirUser()
        {
            List<string> events = new List<string>();
            UsersManager.OnAudioDeviceAddedDelegate added = args => events.Add("added " + args.UserId + " " + args.User.OnlineID);
            UsersManager.OnAudioDeviceChangedDelegate changed = args => events.Add("changed " + args.UserId + " " + args.User.OnlineID);
            UsersManager.OnAudioDeviceRemovedDelegate removed = args => events.Add("removed " + args.UserId + " " + args.User.OnlineID);
            UsersManager.OnAudioDeviceAdded += added;
            UsersManager.OnAudioDeviceChanged += changed;
            UsersManager.OnAudioDeviceRemoved += removed;

            // Each headset event carries both the user id and the matching User object.
            XboxConsole.Console_Headset(0, 1);
            XboxConsole.Console_Headset(1, 1);
            XboxConsole.Console_Headset(2, 2);

            UsersManager.OnAudioDeviceAdded -= added;
            UsersManager.OnAudioDeviceChanged -= changed;
            UsersManager.OnAudioDeviceRemoved -= removed;
            Assert.Equal(new[] { "added 1 RiverRunner", "changed 1 RiverRunner", "removed 2 SkyTeen" }, events);
        }

        [Fact]
        public void PictureRequestsCallBackOnceOnTheRenderEvent()
        {
            // The manager's render-thread callback as a native function pointer, wrapped so the
            // test can play the render thread by calling it with event ids.
            UsersPlugin.OnRenderThreadEventRequestRequired renderEvent =
                Marshal.GetDelegateForFunctionPointer<UsersPlugin.OnRenderThreadEventRequestRequired>(UsersManager.GetGamerPicRenderThreadEventRequestEventCallback());
            List<int> eventIds = new List<int>();
            List<string> loaded = new List<string>();
            UsersManager.OnRenderThreadEventRequestRequiredDelegate request = eventIds.Add;
            UsersManager.OnRenderThreadEventRequestRequired += request;

            // The first argument is a user index: index 1 reports user id 2 and index 0 reports id
            // 1. Index 5 has no user, so that request returns false and never calls back.
            Assert.True(UsersManager.GetGamerPictureAsync(1, 0, (IntPtr)11, (hresult, texture, userId) => loaded.Add("gamer " + hresult + " " + texture + " " + userId)));
            Assert.True(UsersManager.GetApplicationPictureAsync(0, 2, (IntPtr)12, (hresult, texture, userId) => loaded.Add("app " + hresult + " " + texture + " " + userId)));
            Assert.False(UsersManager.GetGamerPictureAsync(5, 0, (IntPtr)13, (hresult, texture, userId) => loaded.Add("none")));
            Assert.True(UsersManager.GetApplicationPictureAsync(1, 0, (IntPtr)13, (hresult, texture, userId) => loaded.Add("app " + hresult + " " + texture + " " + userId)));
            // Nothing is delivered until the render event runs for the requested ids.
            Assert.Empty(loaded);
            // Each event id is run twice, but each callback appears once in the results, so a
            // request is delivered only once.
            foreach (int id in eventIds)
            {
                renderEvent(id);
                renderEvent(id);
            }

            UsersManager.OnRenderThreadEventRequestRequired -= request;
            // One render-event request per accepted picture request: three of the four calls.
            Assert.Equal(3, eventIds.Count);
            Assert.Equal(new[] { "gamer 0 11 2", "app 0 12 1", "app 0 13 2" }, loaded);
        }

        [Fact]
        public void TraceLevelReachesTheConsoleAndNoEventArrivesAfterDestroy()
        {
            // The level set through the manager is what the console reports for that user.
            UsersManager.SetTraceLevelForUsersLiveContext(2, XboxServicesDiagnosticsTraceLevel.Verbose);
            Assert.Equal((int)XboxServicesDiagnosticsTraceLevel.Verbose, XboxConsole.Console_TraceLevel(2));
            int events = 0;
            OnUserObjectHasChangedDelegate counted = id => events++;
            OnUserChangeDelegate changed = (id, added) => events++;
            UsersManager.OnControllerPairingChangedDelegate paired = (type, controller, previous, user) => events++;
            UsersManager.OnAudioDeviceAddedDelegate added = args => events++;
            OnUserSignOutStartedDelegate started = (id, deferral) => events++;
            UsersManager.OnUserSignOut += counted;
            UsersManager.OnDisplayInfoChanged += counted;
            UsersManager.OnUsersChanged += changed;
            UsersManager.OnControllerPairingChanged += paired;
            UsersManager.OnAudioDeviceAdded += added;
            UsersManager.OnSignOutStarted += started;

            // After Destroy, console-side sign-out, pairing, headset and gamertag changes raise
            // none of the manager's events, even with the handlers still subscribed.
            UsersManager.Destroy();
            XboxConsole.Console_SignOut(1);
            XboxConsole.Console_PairController(1003, 2);
            XboxConsole.Console_Headset(0, 2);
            XboxConsole.Console_ChangeGamertag(2, "Sky");

            UsersManager.OnUserSignOut -= counted;
            UsersManager.OnDisplayInfoChanged -= counted;
            UsersManager.OnUsersChanged -= changed;
            UsersManager.OnControllerPairingChanged -= paired;
            UsersManager.OnAudioDeviceAdded -= added;
            UsersManager.OnSignOutStarted -= started;
            Assert.Equal(0, events);
        }
    }
}
