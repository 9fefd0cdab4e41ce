using System;
using System.Runtime.InteropServices;

namespace Users {
    /// <summary>
    /// Data common to all platforms
    /// </summary>
    public struct CommonProfile {
        /// <summary>
        /// These pointers are only read, never freed here. Each getter reads the native memory as
        /// it is at the time of the call.
        /// </summary>
        private IntPtr _onlineID;
        private IntPtr _UID;
        private int UIDSize;

        /// <summary>
        /// This is the same value you get from XboxOneUser.Id once you construct it
        /// </summary>
        public int Id;

        /// <summary>
        /// True if the user is signed in locally, false if user is in the enrollment process or is a remote-user
        /// </summary>
        public bool IsSignedIn;

        /// <summary>
        /// This is the user's gamertag on Xbox One, or PSN username on PlayStation
        /// </summary>
        public string OnlineID {
            get { return Marshal.PtrToStringAnsi(_onlineID); }
        }

        /// <summary>
        /// Copies exactly UIDSize bytes of the native buffer. The UID property instead decodes ANSI
        /// and stops at the first zero byte.
        /// </summary>
        public byte[] GetUIDAsByteArray() {
            byte[] uidBytes = new byte[UIDSize];
            Marshal.Copy(_UID, uidBytes, 0, UIDSize);
            return uidBytes;
        }

        public string UID {
            get { return Marshal.PtrToStringAnsi(_UID); }
        }
    }
}
