using System;
using System.Runtime.InteropServices;

namespace Users {
    // The audio device events carry a native struct that starts with the id of the headset's user.
    public class AudioDeviceAddedEventArgs {
        public int UserId;
        public User User;

        public AudioDeviceAddedEventArgs(IntPtr args) {
            UserId = Marshal.ReadInt32(args);
        }
    }

    public class AudioDeviceChangedEventArgs {
        public int UserId;
        public User User;

        public AudioDeviceChangedEventArgs(IntPtr args) {
            UserId = Marshal.ReadInt32(args);
        }
    }

    public class AudioDeviceRemovedEventArgs {
        public int UserId;
        public User User;

        public AudioDeviceRemovedEventArgs(IntPtr args) {
            UserId = Marshal.ReadInt32(args);
        }
    }

    /// <summary>
    /// Taken from the deferral of UsersManager.OnSignOutStarted, holds the user's sign-out until Complete is called.
    /// </summary>
    public class SignOutDeferral {
        private IntPtr deferral;

        public SignOutDeferral(IntPtr deferral) {
            this.deferral = deferral;
            UsersPlugin.TakeSignOutDeferral(deferral);
        }

        public void Complete() {
            UsersPlugin.CompleteSignOutDeferral(deferral);
        }
    }
}
