/*
 * Exercises ConsoleUtilsManager against the ConsoleUtils native library. ConsoleDevice changes the
 * network, closes system UI and picks people, and the tests check what the manager reports and
 * which callbacks fire. Completion is driven synchronously: a ConsoleDevice call such as CloseUI
 * is expected to have run the manager's callbacks and finished its async op by the time it
 * returns. The collection attribute groups these tests with CurrentAppTests, so xUnit does not run
 * them in parallel against the one console both classes drive.
 */
using System;
using System.Collections.Generic;
using ConsoleUtils;
using UnityAOT;
using Xunit;

namespace Tests.ConsoleUtilsPart
{
    [Collection("ConsoleUtils console")]
    public class ConsoleUtilsManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every one. Reset closes
        /// any UI a previous test left open and restores an online network before the manager is
        /// created.
        /// </summary>
        public ConsoleUtilsManagerTests()
        {
            ConsoleDevice.Reset();
            ConsoleUtilsManager.Create();
        }

        [Fact]
        public void OnlineStateIsReadAndItsChangeIsAnnounced()
        {
            List<XboxOneOnlineState> seen = new List<XboxOneOnlineState>();
            // Holding the handler in a variable lets the same delegate be removed afterwards, so
            // later tests do not keep appending to this list.
            ConsoleUtilsManager.OnlineStateChangedDelegate onChange = seen.Add;
            Assert.Equal(XboxOneOnlineState.Online, ConsoleUtilsManager.GetOnlineState());
            ConsoleUtilsManager.OnOnlineStateChanged += onChange;
            // The change has to be announced from inside SetNetwork, while the handler is still
            // attached, for the list to hold exactly this one state.
            ConsoleDevice.SetNetwork((int)XboxOneOnlineState.NoNetwork, 0, 0);
            ConsoleUtilsManager.OnOnlineStateChanged -= onChange;
            Assert.Equal(new[] { XboxOneOnlineState.NoNetwork }, seen);
            Assert.Equal(XboxOneOnlineState.NoNetwork, ConsoleUtilsManager.GetOnlineState());
        }

        [Fact]
        public void BandwidthMeasurementReportsTheRates()
        {
            BandwidthMeasurements got = null;
            ConsoleUtilsManager.OnNewBandwidthDataAvailableDelegate onData = delegate(BandwidthMeasurements b) { got = b; };
            // The rates are set before subscribing. RequestBandwidthInfoRefresh must deliver them
            // before it returns, otherwise got stays null and the next assertion throws.
            ConsoleDevice.SetNetwork(0, 3000f, 40000f);
            ConsoleUtilsManager.OnNewBandwidthDataAvailable += onData;
            ConsoleUtilsManager.RequestBandwidthInfoRefresh();
            ConsoleUtilsManager.OnNewBandwidthDataAvailable -= onData;
            Assert.Equal(3000f, got.uploadBPS);
            Assert.Equal(40000f, got.downloadBPS);
        }

        [Fact]
        public void EachSystemUiCompletesItsOpOnceWhenClosed()
        {
            // Eleven ways to open a system UI, each taking the callback to run on completion. The
            // first four are the ones with a visibility flag and a closing event, in the same
            // order as flags and the expected closing list.
            Func<ActionAsyncOp.ActionAsyncCallback, ActionAsyncOp>[] shows =
            {
                cb => ConsoleUtilsManager.ShowEpg(0, cb),
                cb => ConsoleUtilsManager.ShowMiniGuide(0, cb),
                cb => ConsoleUtilsManager.ShowProfileCardUIAsync(0, "1002", cb),
                cb => ConsoleUtilsManager.ShowSendInvitesUIAsync(0, cb),
                cb => ConsoleUtilsManager.ShowMiniGuideWithCommandUIAsync(0, MiniguideCommand.Snap, cb),
                cb => ConsoleUtilsManager.LaunchPartyUIAsync(0, cb),
                cb => ConsoleUtilsManager.ShowComposeMessageUIAsync(0, "hi", new[] { "1002" }, cb),
                cb => ConsoleUtilsManager.LaunchAchievementsUIAsync(0, 1234u, cb),
                cb => ConsoleUtilsManager.LaunchRecentPlayersUIAsync(0, cb),
                cb => ConsoleUtilsManager.LaunchKinectSetupUIAsync(0, cb),
                cb => ConsoleUtilsManager.SnapDefaultBroadcastApp(0, cb),
            };
            // Parallel to the first four entries of shows; index i checks the flag of the UI just
            // opened.
            Func<bool>[] flags =
            {
                () => ConsoleUtilsManager.IsEpgUp, () => ConsoleUtilsManager.IsMiniGuideUp,
                () => ConsoleUtilsManager.IsProfileCardUp, () => ConsoleUtilsManager.IsSendInvitesUp,
            };
            List<string> closing = new List<string>();
            // Each closing handler records which UI closed and the status it was given.
            OnConsoleUtilsPopupClosingCallback epg = (s, r) => closing.Add("epg " + s), mini = (s, r) => closing.Add("mini " + s),
                card = (s, r) => closing.Add("card " + s), invites = (s, r) => closing.Add("invites " + s);
            ConsoleUtilsManager.OnEpgClosing += epg;
            ConsoleUtilsManager.OnMiniGuideClosing += mini;
            ConsoleUtilsManager.OnProfileCardClosing += card;
            ConsoleUtilsManager.OnSendInvitesClosing += invites;
            for (int i = 0; i < shows.Length; i++)
            {
                // A fresh counter per iteration, captured by that iteration's callback, so one
                // UI's completions cannot be counted against another.
                int calls = 0;
                ActionAsyncOp op = shows[i](o => calls++);
                Assert.NotNull(op);
                // Only the first four set IsPopupVisible. For i of 4 or more the expected value is
                // false, and the short-circuit skips the flag check.
                Assert.Equal(i < flags.Length, ConsoleUtilsManager.IsPopupVisible);
                Assert.True(i >= flags.Length || flags[i]());
                // Closing twice checks that the second close neither completes the op again nor
                // calls its callback again. Status 5 must reach op.Status unchanged.
                ConsoleDevice.CloseUI(0, 5);
                ConsoleDevice.CloseUI(0, 5);
                Assert.Equal(1, calls);
                Assert.True(op.Success);
                Assert.Equal(5u, op.Status);
                Assert.False(ConsoleUtilsManager.IsPopupVisible);
            }
            ConsoleUtilsManager.OnEpgClosing -= epg;
            ConsoleUtilsManager.OnMiniGuideClosing -= mini;
            ConsoleUtilsManager.OnProfileCardClosing -= card;
            ConsoleUtilsManager.OnSendInvitesClosing -= invites;
            // Each closing event fired exactly once, from its own UI, with the status passed to
            // CloseUI.
            Assert.Equal(new[] { "epg 5", "mini 5", "card 5", "invites 5" }, closing);
        }

        [Fact]
        public void PeoplePickerReturnsThePeopleChosen()
        {
            // 1001 is passed as already selected, so choosing 1003 on the device yields a list of
            // two, in that order.
            GetObjectAsyncOp<PeopleList> op = ConsoleUtilsManager.ShowPeoplePickerUIAsync(0, "Who?", new[] { "1001", "1002", "1003" }, new[] { "1001" }, 1, 2);
            Assert.True(ConsoleUtilsManager.IsPeoplePickerUp && ConsoleUtilsManager.IsPopupVisible);
            Assert.True(ConsoleDevice.ChoosePerson("1003"));
            ConsoleDevice.CloseUI(0, 0);
            Assert.False(ConsoleUtilsManager.IsPeoplePickerUp);
            Assert.True(op.Success);
            Assert.Equal(2, op.Value.Length);
            Assert.Equal("1001", op.Value[0]);
            Assert.Equal("1003", op.Value[1]);
        }

        [Fact]
        public void CancelledPeoplePickerGivesNoList()
        {
            GetObjectAsyncOp<PeopleList> op = ConsoleUtilsManager.ShowPeoplePickerUIAsync(0, "Who?", new[] { "1001" }, new string[0], 1, 1);
            // A nonzero first argument to CloseUI completes the op without success, leaving Value
            // null and the picker flag down.
            ConsoleDevice.CloseUI(0x800704C7, 0);
            Assert.True(op.IsComplete);
            Assert.False(op.Success);
            Assert.Null(op.Value);
            Assert.False(ConsoleUtilsManager.IsPeoplePickerUp);
        }

        [Fact]
        public void RefusedRequestGivesNullOpAndLeavesItsFlagDown()
        {
            int calls = 0;
            // While the EPG is open, other requests are refused and return null instead of an op.
            // The refused callback adds 10, so a final count of 1 proves it never ran.
            ActionAsyncOp epg = ConsoleUtilsManager.ShowEpg(0, o => calls++);
            Assert.Null(ConsoleUtilsManager.ShowMiniGuide(0, o => calls += 10));
            Assert.Null(ConsoleUtilsManager.ShowPeoplePickerUIAsync(0, "Who?", new[] { "1001" }, new string[0], 1, 1));
            Assert.False(ConsoleUtilsManager.IsMiniGuideUp || ConsoleUtilsManager.IsPeoplePickerUp);
            Assert.True(ConsoleUtilsManager.IsEpgUp);
            ConsoleDevice.CloseUI(0, 0);
            Assert.Equal(1, calls);
            Assert.True(epg.IsComplete);
        }

        [Fact]
        public void ThrowingCallbackDoesNotStopTheUiClosing()
        {
            // The callback throws, yet CloseUI returns normally and the EPG flag still drops. The
            // manager is expected to keep a caller's exception from escaping or blocking the
            // close.
            ConsoleUtilsManager.ShowEpg(0, o => { throw new InvalidOperationException("caller's bug"); });
            ConsoleDevice.CloseUI(0, 0);
            Assert.False(ConsoleUtilsManager.IsEpgUp);
            ActionAsyncOp party = ConsoleUtilsManager.LaunchPartyUIAsync(0, o => { throw new InvalidOperationException("caller's bug"); });
            ConsoleDevice.CloseUI(0, 0);
            Assert.True(party.IsComplete);
        }

        [Fact]
        public void SnapCompletesWithTheConsolesAnswer()
        {
            // TrySnapOther completes at once with true. TrySnapSelf completes too, but answers
            // false while that snapped app is up and true once CloseUI has closed it.
            GetPODAsyncOp<bool> other = ConsoleUtilsManager.TrySnapOther(0, new Uri("ms-xbl-multiplayer://broadcast"));
            GetPODAsyncOp<bool> self = ConsoleUtilsManager.TrySnapSelf();
            Assert.True(other.Success && other.Value);
            Assert.True(self.IsComplete);
            Assert.False(self.Value);
            ConsoleDevice.CloseUI(0, 0);
            Assert.True(ConsoleUtilsManager.TrySnapSelf().Value);
        }

        [Fact]
        public void TitleInformationIsReadAndCachedWhereTheCodeCaches()
        {
            uint id = ConsoleUtilsManager.TitleIdInt();
            Assert.NotEqual(0u, id);
            Assert.Equal(id.ToString(), ConsoleUtilsManager.TitleId());
            // X8 gives eight upper-case hex digits with leading zeros; for example, 1234 becomes
            // "000004D2".
            Assert.Equal(id.ToString("X8"), ConsoleUtilsManager.TitleIdHex());
            Assert.True(Guid.TryParse(ConsoleUtilsManager.PrimaryServiceConfigId(), out Guid scid));
            Assert.False(string.IsNullOrEmpty(ConsoleUtilsManager.SandboxId()));
            // Two lower-case letters, a hyphen and two upper-case letters, as in "en-US".
            Assert.Matches("^[a-z]{2}-[A-Z]{2}$", ConsoleUtilsManager.GetLanguageRegion());
            Assert.True(System.Version.TryParse(ConsoleUtilsManager.Version(), out System.Version v));
            // Assert.Same checks reference identity, so these three values must come from a cache
            // rather than being rebuilt. Sandbox, language region and the numeric id are only
            // checked for format.
            Assert.Same(ConsoleUtilsManager.TitleId(), ConsoleUtilsManager.TitleId());
            Assert.Same(ConsoleUtilsManager.Version(), ConsoleUtilsManager.Version());
            Assert.Same(ConsoleUtilsManager.PrimaryServiceConfigId(), ConsoleUtilsManager.PrimaryServiceConfigId());
        }
    }
}
