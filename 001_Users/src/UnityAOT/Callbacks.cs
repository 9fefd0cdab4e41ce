/*
 * Declares the marker attribute for static methods that native code calls, and the stdcall
 * delegate shapes of those calls. In each shape userData is the last argument and carries an op's
 * GCHandle. Every shape except GenericNoticeCallback starts with a result code.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityAOT
{
    // Marks a static method that native code calls back through a delegate.
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public Type DelegateType;

        /// <summary>
        /// Records which delegate type the marked method matches.
        /// </summary>
        public MonoPInvokeCallbackAttribute(Type delegateType)
        {
            DelegateType = delegateType;
        }
    }

    /// <summary>
    /// lresult points to a native object; the Users plug-in passes its audio device event arguments
    /// this way.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ObjectResultCallback(uint result, IntPtr lresult, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GenericActionCallback(uint result, uint status, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GenericNoticeCallback(IntPtr userData);

    /// <summary>
    /// Same shape as ObjectResultCallback, but OnGetString reads lresult as a UTF-16 string.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GenericStringCallback(uint result, IntPtr lresult, IntPtr userData);
}
