/*
 * Wraps the native CurrentApp license and store functions behind a static managed API. A single
 * CurrentApp instance, made by Create and released by Destroy, holds the native license-changed
 * registration and raises the static OnLicenseChanged event from a thunk. The static properties
 * query the native side on every access. Each Async method creates an op object, passes its handle
 * to native code as userData and returns it; native code later calls a static thunk, which finds
 * the op again by that handle and completes it. The three Plugin classes hold the flat P/Invoke
 * declarations, grouped by the native object they work on.
 */
namespace ConsoleUtils
{
    using UnityAOT;
    using System;
    using System.Runtime.InteropServices;
    using global::UnityPlugin;

    // Provides additional functionality on the Windows.CurrentApp class related to
    // application license information.
    public class CurrentApp : IDisposable
    {
        /// <summary>
        /// Takes no arguments, so handlers learn only that the license changed and must read
        /// LicenseInformation again to see the new state.
        /// </summary>
        public delegate void OnLicenseChangedDelegate();
        /// <summary>
        /// Static, so subscribers need no instance. It fires only while a CurrentApp instance holds
        /// the native registration, that is, between Create and Destroy.
        /// </summary>
        public static event OnLicenseChangedDelegate OnLicenseChanged;

        /// <summary>
        /// The single instance kept by Create; null before Create and after Destroy.
        /// </summary>
        private static CurrentApp gInstance;
        /// <summary>
        /// Keeping the delegates in static fields keeps them reachable for the life of the process,
        /// so the garbage collector cannot collect them while native code still holds their
        /// function pointers. A temporary delegate made at the call site would be unreferenced once
        /// the call returned.
        /// </summary>
        private static GenericNoticeCallback gEventLicenseChangedThunk = EventLicenseChangedThunk;
        /// <summary>
        /// Same lifetime reason; one delegate instance also serves every
        /// LoadListingInformationAsync call.
        /// </summary>
        private static ObjectResultCallback gObjectLoadListingInformationAsyncThunk = ObjectLoadListingInformationAsyncThunk;

        /// <summary>
        /// userData is IntPtr.Zero because EventLicenseChangedThunk ignores it and reaches
        /// subscribers through the static event instead.
        /// </summary>
        public CurrentApp()
        {
            CurrentAppPlugin.CurrentApp_RegisterForLicenseChanged(gEventLicenseChangedThunk, IntPtr.Zero);
        }

        // Disposable
        public void Dispose()
        {
            // Undoes the constructor's registration. Destroy calls this, so the event stops firing
            // once Destroy has run.
            CurrentAppPlugin.CurrentApp_UnRegisterForLicenseChanged();
        }

        public static void Create()
        {
            // The ?? makes Create idempotent: a second call keeps the existing instance and does
            // not register the callback again.
            gInstance = gInstance ?? new CurrentApp();
        }

        public static void Destroy()
        {
            // Guards repeat calls, so Destroy without a prior Create, or twice in a row, does
            // nothing.
            if (gInstance != null)
            {
                gInstance.Dispose();
                // Cleared after Dispose so that a later Create builds a fresh instance and
                // registers again.
                gInstance = null;
            }
        }
        
        /// <summary>
        /// Passes the entry point CurrentApp_LinkUri itself as a method group, not its result, so
        /// Utils.MarshalUri is what invokes it and produces the Uri.
        /// </summary>
        public static Uri LinkUri { get { return Utils.MarshalUri(CurrentAppPlugin.CurrentApp_LinkUri); } }

        public static LicenseInformation LicenseInformation
        {
            get
            {
                // Queried afresh on every get, so two reads give two separate wrapper objects
                // around whatever pointers the native side returned.
                var r = CurrentAppPlugin.CurrentApp_LicenseInformation();
                // A zero pointer becomes null, so callers must null-check the result before using
                // it.
                return r == IntPtr.Zero ? null : new LicenseInformation(r);
            }
        }

        public static Guid AppId
        {
            get
            {
                // The GUID comes back by value through Guid struct marshaling, with no pointer or
                // cleanup involved.
                return CurrentAppPlugin.CurrentApp_AppId();
            }
        }

        /// <summary>
        /// The four string-returning Async methods share one shape. Each wraps the callback in an
        /// op, starts the native call with the shared GetStringAsyncThunk and the op's handle as
        /// userData, then hands the native start result to Validate and returns what Validate gives
        /// back.
        /// </summary>
        public static GetStringAsyncOp GetAppReceiptAsync(GetStringAsyncOp.GetStringAsyncCallback callback)
        {
            // The op must exist before the native call, because its handle has to go out as
            // userData.
            var op = new GetStringAsyncOp(callback);
            // The native call runs first and its bool goes straight into Validate; the completion
            // itself arrives later through the thunk.
            return op.Validate(CurrentAppPlugin.CurrentApp_GetAppReceiptAsync(GetStringAsyncOp.GetStringAsyncThunk, op.GetHandle()));
        }

        public static GetStringAsyncOp GetProductReceiptAsync(string productId, GetStringAsyncOp.GetStringAsyncCallback callback)
        {
            var op = new GetStringAsyncOp(callback);
            return op.Validate(CurrentAppPlugin.CurrentApp_GetProductReceiptAsync(productId, GetStringAsyncOp.GetStringAsyncThunk, op.GetHandle()));
        }

        /// <summary>
        /// callback defaults to null, so the load can be started without a completion delegate.
        /// </summary>
        public static GetObjectAsyncOp<ListingInformation> LoadListingInformationAsync(GetObjectAsyncOp<ListingInformation>.GetObjectAsyncCallback callback = null)
        {
            var op = new GetObjectAsyncOp<ListingInformation>(callback);
            // Uses the dedicated listing thunk rather than a shared one, because that thunk names
            // the closed type GetObjectAsyncOp<ListingInformation> when it looks the op up.
            return op.Validate(CurrentAppPlugin.CurrentApp_LoadListingInformationAsync(gObjectLoadListingInformationAsyncThunk, op.GetHandle()));
        }

        public static GetStringAsyncOp RequestAppPurchaseAsync(bool includeReceipt, GetStringAsyncOp.GetStringAsyncCallback callback)
        {
            var op = new GetStringAsyncOp(callback);
            // includeReceipt travels as a one-byte bool, per the I1 attribute on the import.
            return op.Validate(CurrentAppPlugin.CurrentApp_RequestAppPurchaseAsync(includeReceipt, GetStringAsyncOp.GetStringAsyncThunk, op.GetHandle()));
        }

        public static GetStringAsyncOp RequestProductPurchaseAsync(string productId, bool includeReceipt, GetStringAsyncOp.GetStringAsyncCallback callback)
        {
            var op = new GetStringAsyncOp(callback);
            return op.Validate(CurrentAppPlugin.CurrentApp_RequestProductPurchaseAsync(productId, includeReceipt, GetStringAsyncOp.GetStringAsyncThunk, op.GetHandle()));
        }

        /// <summary>
        /// MonoPInvokeCallback marks this static method as callable from native code in
        /// ahead-of-time builds, where a delegate to an arbitrary managed method cannot be handed
        /// to native code.
        /// </summary>
        [MonoPInvokeCallback(typeof(GenericNoticeCallback))]
        public static void EventLicenseChangedThunk(IntPtr userData)
        {
            // The try covers the whole body, so an exception thrown by a subscriber is logged
            // instead of unwinding into the native code that called the thunk.
            try
            {
                // With no subscribers the notice is simply dropped.
                if (OnLicenseChanged != null)
                {
                    OnLicenseChanged();
                }
            }
            catch (Exception ex)
            {
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(ex));
            }
        }

        /// <summary>
        /// Native completion for LoadListingInformationAsync. result and lresult are passed to the
        /// op unchanged.
        /// </summary>
        [MonoPInvokeCallback(typeof(ObjectResultCallback))]
        public static void ObjectLoadListingInformationAsyncThunk(UInt32 result, IntPtr lresult, IntPtr userData)
        {
            try
            {
                // userData is the value op.GetHandle() produced when the call started. GetMyObject
                // maps it back to the op; when it yields null the callback is ignored.
                var op = AsyncOp<GetObjectAsyncOp<ListingInformation>>.GetMyObject(userData);
                if (op != null)
                {
                    // Complete runs before FreeHandle, so the handle stays valid for the whole
                    // completion.
                    op.Complete(result, lresult);
                    op.FreeHandle();
                }
            }
            catch (Exception ex)
            {
                // Same logging path as the license thunk, so an exception from GetMyObject,
                // Complete or FreeHandle does not reach native code.
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(ex));
            }
        }
    }

    /// <summary>
    /// Flat imports for the app-level functions, each preceded by its native signature. The bool
    /// parameters carry I1 so they travel as one byte, like the native bool. The four Async entry
    /// points take a callback plus userData, the pair that CurrentApp fills with a thunk and an op
    /// handle.
    /// </summary>
    public class CurrentAppPlugin
    {
        // WCHAR* CurrentApp_LinkUri();
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_LinkUri", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CurrentApp_LinkUri();

        // LicenseInformation* CurrentApp_LicenseInformation();
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_LicenseInformation", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CurrentApp_LicenseInformation();

        // GUID CurrentApp_AppId();
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_AppId", CallingConvention = CallingConvention.StdCall)]
        public static extern Guid CurrentApp_AppId();
        
        // bool CurrentApp_GetAppReceiptAsync(GenericStringCallback callback, void* userData);
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_GetAppReceiptAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CurrentApp_GetAppReceiptAsync(GenericStringCallback callback, IntPtr userData);

        // bool CurrentApp_GetProductReceiptAsync(const WCHAR* productId, GenericStringCallback callback, void* userData);
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_GetProductReceiptAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CurrentApp_GetProductReceiptAsync([MarshalAs(UnmanagedType.LPWStr)] string productId, GenericStringCallback callback, IntPtr userData);

        // bool CurrentApp_LoadListingInformationAsync(ObjectResultCallback callback, void* userData);
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_LoadListingInformationAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CurrentApp_LoadListingInformationAsync(ObjectResultCallback callback, IntPtr userData);

        // bool CurrentApp_RequestAppPurchaseAsync(bool includeReceipt, GenericStringCallback callback, void* userData);
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_RequestAppPurchaseAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CurrentApp_RequestAppPurchaseAsync([MarshalAs(UnmanagedType.I1)] bool includeReceipt, GenericStringCallback callback, IntPtr userData);

        // bool CurrentApp_RequestProductPurchaseAsync(const WCHAR* productId, bool includeReceipt, GenericStringCallback callback, void* userData);
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_RequestProductPurchaseAsync", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CurrentApp_RequestProductPurchaseAsync([MarshalAs(UnmanagedType.LPWStr)] string productId, [MarshalAs(UnmanagedType.I1)] bool includeReceipt, GenericStringCallback callback, IntPtr userData);

        // void CurrentApp_RegisterForLicenseChanged(GenericNoticeCallback callback, void* userData);
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_RegisterForLicenseChanged", CallingConvention = CallingConvention.StdCall)]
        public static extern void CurrentApp_RegisterForLicenseChanged(GenericNoticeCallback callback, IntPtr userData);

        // void CurrentApp_UnRegisterForLicenseChanged();
        [DllImport("ConsoleUtils", EntryPoint = "CurrentApp_UnRegisterForLicenseChanged", CallingConvention = CallingConvention.StdCall)]
        public static extern void CurrentApp_UnRegisterForLicenseChanged();
    }

    /// <summary>
    /// Imports over three native objects: a LicenseInformation pointer, the ProductLicenses map it
    /// exposes, and that map's iterator and key-value pairs. Every entry point carries a
    /// LicenseInformation_ prefix, which the signature comments on the map functions leave out.
    /// Enumeration runs First, then HasCurrent, Current, Key and Value, then MoveNext, with a
    /// matching Dispose for each pair, the iterator and the map. IsActive and IsTrial return int,
    /// and ExpirationDate returns a raw UInt64 for the caller to interpret.
    /// </summary>
    public class LicenseInformationPlugin
    {
        // WCHAR* LicenseInformation_CurrentLicenseUserXuid(LicenseInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_CurrentLicenseUserXuid", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LicenseInformation_CurrentLicenseUserXuid(IntPtr self);

        // int LicenseInformation_IsActive(LicenseInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_IsActive", CallingConvention = CallingConvention.StdCall)]
        public static extern int LicenseInformation_IsActive(IntPtr self);

        // int LicenseInformation_IsTrial(LicenseInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_IsTrial", CallingConvention = CallingConvention.StdCall)]
        public static extern int LicenseInformation_IsTrial(IntPtr self);

        // ProductLicenses* LicenseInformation_ProductLicenses(LicenseInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LicenseInformation_ProductLicenses(IntPtr self);

        // unsigned int ProductLicenses_Length(ProductLicenses* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_Length", CallingConvention = CallingConvention.StdCall)]
        public static extern uint LicenseInformation_ProductLicenses_Length(IntPtr self);

        // ProductLicense* ProductLicenses_Lookup(ProductLicenses* self, WCHAR* key);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_Lookup", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LicenseInformation_ProductLicenses_Lookup(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string key);

        // bool ProductLicenses_HasKey(ProductLicenses* self, WCHAR* key);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_HasKey", CallingConvention = CallingConvention.StdCall)]
        public static extern bool LicenseInformation_ProductLicenses_HasKey(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string key);

        // void ProductLicenses_Dispose(ProductLicenses* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void LicenseInformation_ProductLicenses_Dispose(IntPtr self);

        // ProductLicenses_Iterator* ProductLicenses_First(ProductLicenses* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_First", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LicenseInformation_ProductLicenses_First(IntPtr self);

        // void ProductLicenses_Iterator_Dispose(ProductLicenses_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_Iterator_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void LicenseInformation_ProductLicenses_Iterator_Dispose(IntPtr self);

        // ProductLicenses_KeyValuePair* ProductLicenses_Iterator_Current(ProductLicenses_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_Iterator_Current", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LicenseInformation_ProductLicenses_Iterator_Current(IntPtr self);

        // bool ProductLicenses_Iterator_HasCurrent(ProductLicenses_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_Iterator_HasCurrent", CallingConvention = CallingConvention.StdCall)]
        public static extern bool LicenseInformation_ProductLicenses_Iterator_HasCurrent(IntPtr self);

        // bool ProductLicenses_Iterator_MoveNext(ProductLicenses_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_Iterator_MoveNext", CallingConvention = CallingConvention.StdCall)]
        public static extern bool LicenseInformation_ProductLicenses_Iterator_MoveNext(IntPtr self);

        // void ProductLicenses_KeyValuePair_Dispose(ProductLicenses_KeyValuePair* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_KeyValuePair_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void LicenseInformation_ProductLicenses_KeyValuePair_Dispose(IntPtr self);

        // WCHAR* ProductLicenses_KeyValuePair_Key(ProductLicenses_KeyValuePair* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_KeyValuePair_Key", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LicenseInformation_ProductLicenses_KeyValuePair_Key(IntPtr self);

        // ProductLicense* ProductLicenses_KeyValuePair_Value(ProductLicenses_KeyValuePair* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ProductLicenses_KeyValuePair_Value", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LicenseInformation_ProductLicenses_KeyValuePair_Value(IntPtr self);

        // void LicenseInformation_Dispose(LicenseInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void LicenseInformation_Dispose(IntPtr self);

        // uint64_t LicenseInformation_ExpirationDate(LicenseInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "LicenseInformation_ExpirationDate", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt64 LicenseInformation_ExpirationDate(IntPtr self);
    }

    /// <summary>
    /// Same layout as LicenseInformationPlugin, applied to a ListingInformation pointer. It has
    /// scalar and string getters, a ProductListings map with Length, Lookup and HasKey, an iterator
    /// driven by First, HasCurrent, Current and MoveNext, key-value pairs read through Key and
    /// Value, and a Dispose for each of those objects. The string getters return raw UTF-16
    /// pointers, as the WCHAR* signatures show, so callers must marshal them.
    /// </summary>
    public class ListingInformationPlugin
    {
        // uint ListingInformation_AgeRating(ListingInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_AgeRating", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ListingInformation_AgeRating(IntPtr self);

        // WCHAR* ListingInformation_CurrentMarket(ListingInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_CurrentMarket", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_CurrentMarket(IntPtr self);

        // WCHAR* ListingInformation_Description(ListingInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_Description", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_Description(IntPtr self);

        // WCHAR* ListingInformation_FormattedPrice(ListingInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_FormattedPrice", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_FormattedPrice(IntPtr self);

        // WCHAR* ListingInformation_Name(ListingInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_Name", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_Name(IntPtr self);

        // ProductListings* ListingInformation_ProductListings(ListingInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_ProductListings(IntPtr self);

        // unsigned int ProductListings_Length(ProductListings* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_Length", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ListingInformation_ProductListings_Length(IntPtr self);

        // ProductListing* ProductListings_Lookup(ProductListings* self, WCHAR* key);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_Lookup", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_ProductListings_Lookup(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string key);

        // bool ProductListings_HasKey(ProductListings* self, WCHAR* key);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_HasKey", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ListingInformation_ProductListings_HasKey(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string key);

        // void ProductListings_Dispose(ProductListings* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void ListingInformation_ProductListings_Dispose(IntPtr self);

        // ProductListings_Iterator* ProductListings_First(ProductListings* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_First", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_ProductListings_First(IntPtr self);

        // void ProductListings_Iterator_Dispose(ProductListings_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_Iterator_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void ListingInformation_ProductListings_Iterator_Dispose(IntPtr self);

        // ProductListings_KeyValuePair* ProductListings_Iterator_Current(ProductListings_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_Iterator_Current", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_ProductListings_Iterator_Current(IntPtr self);

        // bool ProductListings_Iterator_HasCurrent(ProductListings_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_Iterator_HasCurrent", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ListingInformation_ProductListings_Iterator_HasCurrent(IntPtr self);

        // bool ProductListings_Iterator_MoveNext(ProductListings_Iterator* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_Iterator_MoveNext", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ListingInformation_ProductListings_Iterator_MoveNext(IntPtr self);

        // void ProductListings_KeyValuePair_Dispose(ProductListings_KeyValuePair* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_KeyValuePair_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void ListingInformation_ProductListings_KeyValuePair_Dispose(IntPtr self);

        // WCHAR* ProductListings_KeyValuePair_Key(ProductListings_KeyValuePair* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_KeyValuePair_Key", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_ProductListings_KeyValuePair_Key(IntPtr self);

        // ProductListing* ProductListings_KeyValuePair_Value(ProductListings_KeyValuePair* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_ProductListings_KeyValuePair_Value", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ListingInformation_ProductListings_KeyValuePair_Value(IntPtr self);

        // void ListingInformation_Dispose(ListingInformation* self);
        [DllImport("ConsoleUtils", EntryPoint = "ListingInformation_Dispose", CallingConvention = CallingConvention.StdCall)]
        public static extern void ListingInformation_Dispose(IntPtr self);
    }
}
