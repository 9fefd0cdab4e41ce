/*
 * Helpers that turn native results into managed values. FormatException produces loggable text.
 * The other helpers read strings and URIs from pointers that a getter delegate returns.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityPlugin
{
    public class Utils
    {
        public static string FormatException(Exception ex)
        {
            return ex.GetType().Name + ": " + ex.Message + Environment.NewLine + ex.StackTrace;
        }

        // the native side owns the string it returns (a WCHAR*)
        public static string MarshalString(Func<IntPtr> getter)
        {
            // A zero pointer gives null rather than an empty string.
            IntPtr str = getter();
            return str == IntPtr.Zero ? null : Marshal.PtrToStringUni(str);
        }

        public static string MarshalCachedString(ref string cache, Func<IntPtr> getter)
        {
            // The getter runs only while the cache is null, so a null result is not remembered and
            // is fetched again on the next call.
            if (cache == null)
            {
                cache = MarshalString(getter);
            }
            return cache;
        }

        public static Uri MarshalUri(Func<IntPtr> getter)
        {
            string str = MarshalString(getter);
            // Null or empty gives null; a string that is not an absolute URI makes the Uri
            // constructor throw.
            return string.IsNullOrEmpty(str) ? null : new Uri(str);
        }
    }
}
