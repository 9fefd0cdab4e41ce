using System;
using System.Runtime.InteropServices;

namespace Users {
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnUserChangeDelegate(int id, bool wasAdded);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnUserObjectHasChangedDelegate(int id);

    /// <summary>
    /// userId is the id of the user who signed in, -1 if nobody did.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnSignInCompleteDelegate(int resultType, int userId);

    /// <summary>
    /// Wrap deferral in a SignOutDeferral to hold the sign-out until it is completed.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnUserSignOutStartedDelegate(int id, IntPtr deferral);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void AppCurrentUserChangedCallback();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnControllerPairingChangedNativeCallback([MarshalAs(UnmanagedType.LPWStr)] string controllerType, UInt64 controllerId, int previousUserId, int userId);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnAsyncImageLoadedDelegate(uint hresult, IntPtr texture, int userId);
}
