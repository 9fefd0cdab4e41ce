using System.Runtime.InteropServices;

namespace Tests.ConsoleUtilsPart
{
    // The device's part of the stand-in console: the tests make the network, the user and the store act.
    static class ConsoleDevice
    {
        [DllImport("ConsoleUtils", EntryPoint = "ConsoleDevice_SetNetwork")]
        public static extern void SetNetwork(int state, float upBPS, float downBPS);

        [DllImport("ConsoleUtils", EntryPoint = "ConsoleDevice_ChoosePerson")]
        public static extern bool ChoosePerson([MarshalAs(UnmanagedType.LPWStr)] string xuid);

        [DllImport("ConsoleUtils", EntryPoint = "ConsoleDevice_CloseUI")]
        public static extern void CloseUI(uint result, uint status);

        [DllImport("ConsoleUtils", EntryPoint = "ConsoleDevice_SetLicense")]
        public static extern void SetLicense(int active, int trial);

        // the console as a test starts with it: online, nothing shown or snapped
        public static void Reset()
        {
            // Closes whatever a previous test left open. While a popup is up, the next Show is
            // refused.
            CloseUI(0, 0);
            // State 0 reads back as Online. The rates stay at 1e6 up and 2e7 down until a test
            // sets its own.
            SetNetwork(0, 1e6f, 2e7f);
        }
    }
}
