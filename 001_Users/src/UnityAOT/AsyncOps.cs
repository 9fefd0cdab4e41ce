/*
 * Turns a native asynchronous call into a managed object. The caller creates an op with its
 * callback, passes GetHandle() as userData, and passes the native call's bool return to Validate.
 * When native code calls back, GetMyObject resolves userData to the op, Complete stores the
 * result, sets IsComplete and runs the callback, and FreeHandle releases the GCHandle. The handle
 * keeps the op reachable while only native code refers to it. ActionAsyncOp and GetStringAsyncOp
 * carry their own static thunks; the other two ops are completed by callers outside these classes.
 */
using System;
using System.Runtime.InteropServices;
using UnityPlugin;

namespace UnityAOT
{
    // An asynchronous native call: the op travels to native code as userData (a GCHandle) and comes back in the thunk.
    public class AsyncOp<T> where T : class
    {
        /// <summary>
        /// Allocated lazily by GetHandle and released by FreeHandle; both check IsAllocated, so
        /// repeating either call does nothing extra.
        /// </summary>
        private GCHandle handle;

        public uint Result;
        public bool IsComplete;
        /// <summary>
        /// Result starts at 0, so IsComplete is needed: an op still waiting is never reported as a
        /// success.
        /// </summary>
        public bool Success { get { return IsComplete && Result == 0; } }

        /// <summary>
        /// Allocates once, so every call before FreeHandle returns the same pointer.
        /// </summary>
        public IntPtr GetHandle()
        {
            if (!handle.IsAllocated)
            {
                handle = GCHandle.Alloc(this);
            }
            return GCHandle.ToIntPtr(handle);
        }

        /// <summary>
        /// After this, the pointer handed out no longer resolves, so it must run only once native
        /// code will not call back with it.
        /// </summary>
        public void FreeHandle()
        {
            if (handle.IsAllocated)
            {
                handle.Free();
            }
        }

        // the native call returns false when it did not start the operation: no callback will come
        public T Validate(bool started)
        {
            if (started)
            {
                // T is the derived op type itself, as in ActionAsyncOp : AsyncOp<ActionAsyncOp>,
                // so the caller gets the concrete op back.
                return this as T;
            }
            // No callback will come to free the handle, so it is freed here; the null return is
            // how the caller learns the call was refused.
            FreeHandle();
            return null;
        }

        /// <summary>
        /// A zero userData gives null, and so does a handle whose target is not a T.
        /// </summary>
        public static T GetMyObject(IntPtr userData)
        {
            if (userData == IntPtr.Zero)
            {
                return null;
            }
            return GCHandle.FromIntPtr(userData).Target as T;
        }
    }

    public class ActionAsyncOp : AsyncOp<ActionAsyncOp>
    {
        public delegate void ActionAsyncCallback(ActionAsyncOp op);

        private ActionAsyncCallback callback;
        private Action<string> logger;
        public uint Status;

        /// <summary>
        /// Held in a static field so the delegate stays reachable while native code keeps its
        /// function pointer.
        /// </summary>
        public static GenericActionCallback GenericActionThunk = OnGenericAction;

        public ActionAsyncOp(ActionAsyncCallback callback, Action<string> logger)
        {
            this.callback = callback;
            this.logger = logger;
        }

        public void Complete(uint result, uint status)
        {
            // Result and Status are set before IsComplete, so the callback already sees Success
            // and Status.
            Result = result;
            Status = status;
            IsComplete = true;
            if (callback != null)
            {
                callback(this);
            }
        }

        /// <summary>
        /// Exceptions from the user's callback are caught and logged, not thrown back into the
        /// native caller. An unknown or zero userData is ignored.
        /// </summary>
        [MonoPInvokeCallback(typeof(GenericActionCallback))]
        private static void OnGenericAction(uint result, uint status, IntPtr userData)
        {
            ActionAsyncOp op = GetMyObject(userData);
            if (op == null)
            {
                return;
            }
            try
            {
                op.Complete(result, status);
            }
            catch (Exception ex)
            {
                if (op.logger != null)
                {
                    op.logger(Utils.FormatException(ex));
                }
            }
            // Placed after the try/catch so the handle is released even when the callback threw.
            op.FreeHandle();
        }
    }

    // T is built from the native object that the operation returns
    public class GetObjectAsyncOp<T> : AsyncOp<GetObjectAsyncOp<T>> where T : class
    {
        public delegate void GetObjectAsyncCallback(GetObjectAsyncOp<T> op);

        private GetObjectAsyncCallback callback;
        public T Value;

        public GetObjectAsyncOp(GetObjectAsyncCallback callback)
        {
            this.callback = callback;
        }

        public void Complete(uint result, IntPtr lresult)
        {
            Result = result;
            // T must have a constructor taking one IntPtr, as PeopleList and ListingInformation
            // do. A zero pointer leaves Value null, but the callback still runs.
            Value = lresult == IntPtr.Zero ? null : (T)Activator.CreateInstance(typeof(T), lresult);
            IsComplete = true;
            if (callback != null)
            {
                callback(this);
            }
        }
    }

    public class GetPODAsyncOp<T> : AsyncOp<GetPODAsyncOp<T>> where T : struct
    {
        public delegate void GetPODAsyncCallback(GetPODAsyncOp<T> op);

        private GetPODAsyncCallback callback;
        public T Value;

        public GetPODAsyncOp(GetPODAsyncCallback callback)
        {
            this.callback = callback;
        }

        public void Complete(uint result, T value)
        {
            Result = result;
            Value = value;
            IsComplete = true;
            if (callback != null)
            {
                callback(this);
            }
        }
    }

    public class GetStringAsyncOp : AsyncOp<GetStringAsyncOp>
    {
        public delegate void GetStringAsyncCallback(GetStringAsyncOp op);

        private GetStringAsyncCallback callback;
        public string Value;

        /// <summary>
        /// Kept static for the same reason as GenericActionThunk.
        /// </summary>
        public static GenericStringCallback GetStringAsyncThunk = OnGetString;

        public GetStringAsyncOp(GetStringAsyncCallback callback)
        {
            this.callback = callback;
        }

        public void Complete(uint result, string value)
        {
            Result = result;
            Value = value;
            IsComplete = true;
            if (callback != null)
            {
                callback(this);
            }
        }

        [MonoPInvokeCallback(typeof(GenericStringCallback))]
        private static void OnGetString(uint result, IntPtr lresult, IntPtr userData)
        {
            GetStringAsyncOp op = GetMyObject(userData);
            if (op != null)
            {
                // The native string is read as UTF-16 and copied before the handle is released.
                op.Complete(result, Marshal.PtrToStringUni(lresult));
                op.FreeHandle();
            }
        }
    }
}
