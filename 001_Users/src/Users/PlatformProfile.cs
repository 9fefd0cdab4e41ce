/*
 * Filled by UsersPlugin.GetPlatformProfile through an out parameter. A plain struct marshals
 * sequentially, so field order and types must mirror the native struct. The string and array
 * members stay native pointers and are read on each property get.
 */
using System;
using System.Runtime.InteropServices;

namespace Users {
    /// <summary>
    /// Data specific to Xbox One
    /// </summary>
    public struct PlatformProfile {
        /// <summary>
        /// These private fields are part of the layout, so they cannot be reordered or removed even
        /// though only properties read them.
        /// </summary>
        private IntPtr _onlineHash;
        private IntPtr _applicationDisplayName;
        private IntPtr _gameDisplayName;
        private IntPtr _privileges;
        /// <summary>
        /// The number of ints at _privileges.
        /// </summary>
        private int PrivilegesCount;

        public int AgeGroup;
        public uint GamerScore;
        public int Reputation;
        /// <summary>
        /// A bool field marshals by default as a four-byte Win32 BOOL.
        /// </summary>
        public bool IsGuest;

        /// <summary>
        /// The id of the user who sponsors this one, -1 if none
        /// </summary>
        public int SponsorId;

        public string OnlineHash {
            // Reads the native string anew on each get; a zero pointer gives null.
            get { return Marshal.PtrToStringAnsi(_onlineHash); }
        }

        public string ApplicationDisplayName {
            get { return Marshal.PtrToStringAnsi(_applicationDisplayName); }
        }

        public string GameDisplayName {
            get { return Marshal.PtrToStringAnsi(_gameDisplayName); }
        }

        public int[] Privileges {
            get {
                // A zero pointer gives null, not an empty array. Otherwise a new array of
                // PrivilegesCount ints is copied; a count of 3 copies 3 ints.
                if (_privileges == IntPtr.Zero)
                    return null;
                int[] privileges = new int[PrivilegesCount];
                Marshal.Copy(_privileges, privileges, 0, PrivilegesCount);
                return privileges;
            }
        }
    }
}
