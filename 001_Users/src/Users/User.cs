using System;
using System.Collections.Generic;
#pragma warning disable 0169

namespace Users {
    /// <summary>
    /// Represents an Xbox One Console User
    /// </summary>
    public class User {
        /// <summary>
        /// Event callback signature for user events.
        /// </summary>
        public delegate void UserEventDelegate();

        /// <summary>
        /// Event is raised when the user is removed. OnUserRemoved is raised in UsersManager.UpdateUserListNonDestructively()
        /// </summary>
        public event UserEventDelegate OnUserRemoved;

        /// <summary>
        /// Event is raised when the user's display info changes.
        /// </summary>
        public event UserEventDelegate OnDisplayInfoChanged;

        public int Index;
        public string OnlineID;
        public string UID;
        public int Id;
        public bool IsSignedIn;

        public string OnlineHash;
        public string ApplicationDisplayName;
        public string GameDisplayName;
        public XboxOnePrivileges[] Privileges;
        public XboxOneAgeGroup AgeGroup;
        public uint GamerScore;
        public int Reputation;
        public bool IsGuest;
        public int SponsorId;

        /// <summary>
        /// Refreshes user's profile.
        /// You should call UsersManager.UpdateUserListNonDestructively() instead of this function in almost all cases, because that function updates all the users at once.
        /// It won't break users that have changed id.
        /// </summary>
        public void Refresh() {
            CommonProfile cp = new CommonProfile();
            // Fields change only when the plugin returns a profile. On failure the previous
            // values, including a stale Index, are kept.
            if (UsersManager.GetCommonProfile(Index, out cp)) {
                OnlineID = cp.OnlineID;
                UID = cp.UID;
                Id = cp.Id;
                IsSignedIn = cp.IsSignedIn;
                // Runs only after a successful common profile read. Otherwise platform fields stay
                // as they were.
                PlatformSpecificRefresh();
            }
        }

        /// <summary>
        /// The constructor reads the profile at once. If no profile exists at that index, the
        /// fields keep their defaults (Id 0, null strings).
        /// </summary>
        internal User(int index) {
            Index = index;
            Refresh();
        }

        internal void NotifyOfUserRemoval() {
            if (OnUserRemoved != null)
                OnUserRemoved();
        }

        internal void NotifyOfDisplayInfoChange() {
            if (OnDisplayInfoChanged != null) {
                OnDisplayInfoChanged();
            }
        }

        ////
        /// Frequently used utility functions
        ////

        /// <summary>
        /// True if the user has a sponsor. False if the user is a Live user. 
        /// * Mislabeled because it's also true for a sponsored guest user
        /// See class union documentation for more information.
        /// </summary>
        public bool HasSponsor {
            get {
                // Zero counts as sponsored. Only a negative SponsorId means no sponsor.
                return SponsorId >= 0;
            }
        }

        /// <summary>
        /// True if the user is a live user.
        /// </summary>
        public bool IsSignedInLiveUser
        {
            get
            {
                return IsSignedIn && !IsGuest && !HasSponsor;
            }
        }

        /// <summary>
        /// True if the user is a sponsored guest user
        /// See class union documentation for more information.
        /// </summary>
        public bool IsSponsoredGuest
        {
            get
            {
                return IsSignedIn && IsGuest && HasSponsor;
            }
        }

        #region Platform specific data and implementation
        ////
        /// Platform Specific Instance Fields
        ////
        public List<ulong> pairedControllerIds = new List<ulong>();
        private bool shouldQueryControllerIdsFromNative = true; // We need to query for them the first time. After the first time, we instead have to keep track ourselves, because
                                                                // under the hood Xbox One doesn't track which users controllers pair with in their API until after the ControllerPairingChanged event has been called.

        public void PlatformSpecificRefresh() {
            PlatformProfile pp = new PlatformProfile();
            UsersManager.GetPlatformProfile(Index, out pp);
            // The flag is cleared even when the query returns null (off Xbox One or on failure).
            // This makes the native list read at most once per User; after that the pairing thunk
            // maintains it.
            if (shouldQueryControllerIdsFromNative) {
                pairedControllerIds = UsersManager.GetPairedControllerIds(Index);
                shouldQueryControllerIdsFromNative = false;
            }
            OnlineHash = pp.OnlineHash;
            ApplicationDisplayName = pp.ApplicationDisplayName;
            GameDisplayName = pp.GameDisplayName;
            // Privileges stays null rather than empty when the profile has none, so callers must
            // check for null.
            if (pp.Privileges != null) {
                Privileges = new XboxOnePrivileges[pp.Privileges.Length];
                for (int i = 0; i < pp.Privileges.Length; i++)
                    Privileges[i] = (XboxOnePrivileges)pp.Privileges[i];
            } else
                Privileges = null;
            AgeGroup = (XboxOneAgeGroup)pp.AgeGroup;
            GamerScore = pp.GamerScore;
            this.Reputation = pp.Reputation;
            IsGuest = pp.IsGuest;
            SponsorId = pp.SponsorId;
        }
        #endregion
    }
}
