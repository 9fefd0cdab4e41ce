/*
 * Delegates and enums shared with the native ConsoleUtils plug-in, plus PeopleList. PeopleList's
 * constructor copies the picker's chosen xuids into managed strings and releases the native list
 * at once, so the object stays readable afterwards.
 */
namespace ConsoleUtils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// state carries an XboxOneOnlineState value as an int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnOnlineStateChangedDelegate(int state);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnBandwidthMeasurementRequestDelegate(float upBPS, float downBPS);

    /// <summary>
    /// A managed-only signature with no native calling convention; status comes before result, the
    /// reverse of ActionAsyncOp.Complete.
    /// </summary>
    public delegate void OnConsoleUtilsPopupClosingCallback(uint status, uint result);

    public enum XboxOneOnlineState
    {
        Online = 0,
        NoNetwork = 1,
        NoXboxLive = 2,
    }

    public enum MiniguideCommand
    {
        Default = 0,
        Snap = 1,
        Unsnap = 2,
    }

    // The people chosen in the people picker (their xuids), copied from the native list, which is then released.
    public class PeopleList
    {
        private string[] m_people;

        public PeopleList(IntPtr self)
        {
            // The array is sized from the native count; i is a uint to match PeopleList_GetAt's
            // index.
            m_people = new string[ConsoleUtilsPlugin.PeopleList_Length(self)];
            for (uint i = 0; i < m_people.Length; i++)
            {
                m_people[i] = Marshal.PtrToStringUni(ConsoleUtilsPlugin.PeopleList_GetAt(self, i));
            }
            // Disposed only after every string is copied; self must not be used after this.
            ConsoleUtilsPlugin.PeopleList_Dispose(self);
        }

        public int Length { get { return m_people.Length; } }

        /// <summary>
        /// An index outside 0 to Length-1 throws IndexOutOfRangeException.
        /// </summary>
        public string this[int index] { get { return m_people[index]; } }
    }
}
