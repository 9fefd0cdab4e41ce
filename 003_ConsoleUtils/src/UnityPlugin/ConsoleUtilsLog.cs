using System.Runtime.InteropServices;

namespace UnityPlugin
{
#if (UNITY_XBOXONE)
	class ConsoleUtilsLog
	{
		[  DllImport ("ConsoleUtils", EntryPoint = "LogCallbackException")]
		public static extern void LogCallbackException([MarshalAs(UnmanagedType.LPWStr)] string message);

    }
#endif
}
