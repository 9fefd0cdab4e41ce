/*
 * Forwards log messages as wide strings to two stdcall functions exported by the native Users
 * library, one for callback exceptions and one for errors.
 */
using System.Runtime.InteropServices;

namespace UnityPlugin
{
    public class UsersLog
    {

        /// <summary>
        /// The UsersManager callback thunks call this from their catch blocks with the formatted
        /// exception text.
        /// </summary>
        [DllImport("Users", CallingConvention = CallingConvention.StdCall, EntryPoint = "LogCallbackException")]
        public static extern void LogCallbackException([MarshalAs(UnmanagedType.LPWStr)] string message);

        [DllImport("Users", CallingConvention = CallingConvention.StdCall, EntryPoint = "LogError")]
        public static extern void LogError([MarshalAs(UnmanagedType.LPWStr)] string message);
    }
}
