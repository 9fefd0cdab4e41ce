using System;

#if (UNITY_XBOXONE)
using UnityPlugin;
namespace ConsoleUtils
{
    public class BandwidthMeasurements
    {
        public float uploadBPS;
        public float downloadBPS;
    }

    public class ConsoleUtilsManager
    {
        static private BandwidthMeasurements BandwidthInfo = null;

        // pre-allocate thunks to reduce GC activity
        static private OnOnlineStateChangedDelegate gOnOnlineStateChangedThunk = null;
        static private OnBandwidthMeasurementRequestDelegate gOnBandwidthMeasurementRequestThunk = null;

        //
        // Properties
        //
        public static bool IsMiniGuideUp = false; /// was the mini guide launched? if so, it's possible inputs are disabled
        public static bool IsEpgUp = false; /// was the epg launched? if so, it's possible inputs are disabled
        public static bool IsSendInvitesUp = false; /// was the invite ui launched? if so, it's possible inputs are disabled
        public static bool IsPeoplePickerUp = false; /// was the people picker launched? if so, it's possible inputs are disabled
        public static bool IsProfileCardUp = false; /// was the profile card launched? if so, it's possible inputs are disabled

        static private string m_scid;
        static private string m_titleid;
        static private string m_titleidhex = null;
        static private UInt32 m_titleidint = 0;
        static private string m_version = null;

        //
        // Events
        //
        public delegate void OnlineStateChangedDelegate(XboxOneOnlineState state);
        public delegate void OnNewBandwidthDataAvailableDelegate(BandwidthMeasurements info);

        public static event OnlineStateChangedDelegate OnOnlineStateChanged;
        public static event OnNewBandwidthDataAvailableDelegate OnNewBandwidthDataAvailable;
        public static event OnConsoleUtilsPopupClosingCallback OnEpgClosing;
        public static event OnConsoleUtilsPopupClosingCallback OnMiniGuideClosing;
        public static event OnConsoleUtilsPopupClosingCallback OnSendInvitesClosing;
        public static event OnConsoleUtilsPopupClosingCallback OnProfileCardClosing;

        static private UnityAOT.GenericActionCallback gEpgClosingThunk = new UnityAOT.GenericActionCallback(OnEpgClosingThunk);
        static private UnityAOT.GenericActionCallback gMiniGuideClosingThunk = new UnityAOT.GenericActionCallback(OnMiniGuideClosingThunk);
        static private UnityAOT.GenericActionCallback gProfileCardClosingThunk = new UnityAOT.GenericActionCallback(OnProfileCardClosingThunk);
        static private UnityAOT.GenericActionCallback gSendInvitesClosingThunk = new UnityAOT.GenericActionCallback(OnSendInvitesClosingThunk);
        static private UnityAOT.ObjectResultCallback gShowPeoplePickerUIThunk = new UnityAOT.ObjectResultCallback(ShowPeoplePickerUIThunk);
        static private ConsoleUtilsPlugin.SnapThunk gTrySnapThunk = new ConsoleUtilsPlugin.SnapThunk(TrySnapThunk);



        public static bool IsPopupVisible
        {
            get
            {
                return IsMiniGuideUp
                    || IsEpgUp
                    || IsSendInvitesUp
                    || IsPeoplePickerUp
                    || IsProfileCardUp;
            
            }
        }

        static ConsoleUtilsManager()
        {
            // allocate the thunk instance and register it
            gOnOnlineStateChangedThunk = new OnOnlineStateChangedDelegate(OnOnlineStateChangedThunk);
            ConsoleUtilsPlugin.RegisterOnlineStateChangedCallback(gOnOnlineStateChangedThunk);

            // prep the bandwidth thunk, but wait until create to actually initialize it
            gOnBandwidthMeasurementRequestThunk = new OnBandwidthMeasurementRequestDelegate(OnBandwidthMeasurementRequestThunk);
        }

        public static void Create(int creationFlags = 0)
        {
            ConsoleUtilsPlugin.InitializePlugin(creationFlags);
            BandwidthInfo = new BandwidthMeasurements();
        }

        public static XboxOneOnlineState GetOnlineState()
        {
            return (XboxOneOnlineState)ConsoleUtilsPlugin.GetConsoleOnlineState();
        }


        public static void RequestBandwidthInfoRefresh()
        {
            ConsoleUtilsPlugin.RequestBandwidthMeasurement(gOnBandwidthMeasurementRequestThunk);
        }

        [UnityAOT.MonoPInvokeCallback(typeof(OnOnlineStateChangedDelegate))]
        public static void OnOnlineStateChangedThunk(int id) 
        {
            try
            {
            if (OnOnlineStateChanged != null)
            {
                OnOnlineStateChanged((XboxOneOnlineState)id);
            }
            }
            catch (Exception e)
            {
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(e));
            }
        }

        [UnityAOT.MonoPInvokeCallback(typeof(OnBandwidthMeasurementRequestDelegate))]
        public static void OnBandwidthMeasurementRequestThunk(float upBPS, float downBPS)
        {
            try
            {
            // update the info struct that we pre-allocated
            BandwidthInfo.uploadBPS = upBPS;
            BandwidthInfo.downloadBPS = downBPS;
            if (OnNewBandwidthDataAvailable != null)
            {
                OnNewBandwidthDataAvailable(BandwidthInfo);
            }
            }
            catch (Exception e)
            {
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(e));
            }
        }

        [UnityAOT.MonoPInvokeCallback(typeof(UnityAOT.GenericActionCallback))]
        public static void OnEpgClosingThunk(uint result, uint status, IntPtr userData)
        {
            try
            {
                IsEpgUp = false;
                if (OnEpgClosing != null)
                {
                    OnEpgClosing(status, result);
                }

                UnityAOT.ActionAsyncOp obj = UnityAOT.ActionAsyncOp.GetMyObject(userData);
                if (obj != null)
                {
                    obj.Complete(result, status);
                    obj.FreeHandle();
                }
            }
            catch (Exception e)
            {
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(e));
            }
        }

        [UnityAOT.MonoPInvokeCallback(typeof(UnityAOT.GenericActionCallback))]
        public static void OnMiniGuideClosingThunk(uint result, uint status, IntPtr userData)
        {
            try
            {
                IsMiniGuideUp = false;
                if (OnMiniGuideClosing != null)
                {
                    OnMiniGuideClosing(status, result);
                }

                UnityAOT.ActionAsyncOp obj = UnityAOT.ActionAsyncOp.GetMyObject(userData);
                if (obj != null)
                {
                    obj.Complete(result, status);
                    obj.FreeHandle();
                }
            }
            catch (Exception e)
            {
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(e));
            }
        }

        [UnityAOT.MonoPInvokeCallback(typeof(UnityAOT.GenericActionCallback))]
        public static void OnProfileCardClosingThunk(uint result, uint status, IntPtr userData)
        {
            try
            {
                IsProfileCardUp = false;
                if (OnProfileCardClosing != null)
                {
                    OnProfileCardClosing(status, result);
                }

                UnityAOT.ActionAsyncOp obj = UnityAOT.ActionAsyncOp.GetMyObject(userData);
                if (obj != null)
                {
                    obj.Complete(result, status);
                    obj.FreeHandle();
                }
            }
            catch (Exception)
            {
            }
        }

        [UnityAOT.MonoPInvokeCallback(typeof(UnityAOT.GenericActionCallback))]
        public static void OnSendInvitesClosingThunk(uint result, uint status, IntPtr userData)
        {
            try
            {
                IsSendInvitesUp = false;
                if (OnSendInvitesClosing != null)
                {
                    OnSendInvitesClosing(status, result);
                }

                UnityAOT.ActionAsyncOp obj = UnityAOT.ActionAsyncOp.GetMyObject(userData);
                if (obj != null)
                {
                    obj.Complete(result, status);
                    obj.FreeHandle();
                }
            }
            catch (Exception)
            {
            }
        }

        public static UnityAOT.ActionAsyncOp ShowEpg(
            int userid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.ShowEpg(userid, gEpgClosingThunk, op.GetHandle()));
            IsEpgUp = op != null;
            return op;
        }

        public static UnityAOT.ActionAsyncOp ShowMiniGuide(
            int userid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.ShowMiniGuide(userid, gMiniGuideClosingThunk, op.GetHandle()));
            IsMiniGuideUp = op != null;
            return op;
        }

   

        public static UnityAOT.ActionAsyncOp LaunchKinectSetupUIAsync(
            int userid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.LaunchKinectSetupUIAsync((uint)userid, UnityAOT.ActionAsyncOp.GenericActionThunk, op.GetHandle()));
            return op;
        }

        public static UnityAOT.ActionAsyncOp LaunchPartyUIAsync(
            int userid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.LaunchPartyUIAsync((uint)userid, UnityAOT.ActionAsyncOp.GenericActionThunk, op.GetHandle()));
            return op;
        }

        public static UnityAOT.ActionAsyncOp ShowComposeMessageUIAsync(
            int userid,
            string defaultMessageText, string[] recipientXuidList,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.ShowComposeMessageUIAsync((uint)userid, defaultMessageText, recipientXuidList, recipientXuidList.Length, UnityAOT.ActionAsyncOp.GenericActionThunk, op.GetHandle()));
            return op;
        }

        public static UnityAOT.ActionAsyncOp ShowMiniGuideWithCommandUIAsync(
            int userid,
            MiniguideCommand command,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.ShowMiniGuideWithCommandUIAsync(userid, command, UnityAOT.ActionAsyncOp.GenericActionThunk, op.GetHandle()));
            return op;
        }

        public static UnityAOT.ActionAsyncOp ShowProfileCardUIAsync(
            int userid,
            string targetXuid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.ShowProfileCardUIAsync(userid, targetXuid, gProfileCardClosingThunk, op.GetHandle()));
            IsProfileCardUp = op != null;
            return op;
        }

        public static UnityAOT.ActionAsyncOp ShowSendInvitesUIAsync(
            int userid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.ShowSendInvitesUIAsync(userid, gSendInvitesClosingThunk, op.GetHandle()));
            IsSendInvitesUp = op != null;
            return op;
        }

        public static UnityAOT.ActionAsyncOp SnapDefaultBroadcastApp(
            int userid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.SnapDefaultBroadcastApp(userid, UnityAOT.ActionAsyncOp.GenericActionThunk, op.GetHandle()));
            return op;
        }

        public static UnityAOT.ActionAsyncOp LaunchAchievementsUIAsync(
            int userid,
            UInt32 titleId,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.LaunchAchievementsUIAsync((uint)userid, titleId, UnityAOT.ActionAsyncOp.GenericActionThunk, op.GetHandle()));
            return op;
        }

        public static UnityAOT.ActionAsyncOp LaunchRecentPlayersUIAsync(
            int userid,
            UnityAOT.ActionAsyncOp.ActionAsyncCallback callback = null)
        {
            UnityAOT.ActionAsyncOp op = new UnityAOT.ActionAsyncOp(callback, ConsoleUtilsLog.LogCallbackException);
            op = op.Validate(ConsoleUtilsPlugin.LaunchRecentPlayersUIAsync((uint)userid, UnityAOT.ActionAsyncOp.GenericActionThunk, op.GetHandle()));
            return op;
        }

        [UnityAOT.MonoPInvokeCallback(typeof(UnityAOT.ObjectResultCallback))]
        public static void ShowPeoplePickerUIThunk(uint result, IntPtr lresult, IntPtr userData)
        {
            try
            {
                IsPeoplePickerUp = false;
                UnityAOT.GetObjectAsyncOp<PeopleList> obj = UnityAOT.GetObjectAsyncOp<PeopleList>.GetMyObject(userData);
                if (obj != null)
                {
                    obj.Complete(result, lresult);
                    obj.FreeHandle();
                }
            }
            catch (Exception e)
            {
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(e));
            }
        }

        public static UnityAOT.GetObjectAsyncOp<PeopleList> ShowPeoplePickerUIAsync(int userId, string promptText,
                                                                                    string[] selectFromUserIdList, string[] preselectedUserIdList,
                                                                                    uint minimumSelectionCount, uint maximumSelectionCount,
                                                                                    UnityAOT.GetObjectAsyncOp<PeopleList>.GetObjectAsyncCallback callback = null)
        {
            UnityAOT.GetObjectAsyncOp<PeopleList> op = new UnityAOT.GetObjectAsyncOp<PeopleList>(callback);
            op = op.Validate(ConsoleUtilsPlugin.ShowPeoplePickerUIAsync((uint)userId, promptText, selectFromUserIdList, selectFromUserIdList.Length,
                                                                        preselectedUserIdList, preselectedUserIdList.Length,
                                                                        minimumSelectionCount, maximumSelectionCount,
                                                                        gShowPeoplePickerUIThunk, op.GetHandle()));
            IsPeoplePickerUp = op != null;
            return op;
        }

        [UnityAOT.MonoPInvokeCallback(typeof(ConsoleUtilsPlugin.SnapThunk))]
        public static void TrySnapThunk(uint result, bool lresult, IntPtr userData)
        {
            try
            {
                UnityAOT.GetPODAsyncOp<bool> obj = UnityAOT.GetPODAsyncOp<bool>.GetMyObject(userData);
                if (obj != null)
                {
                    obj.Complete(result, lresult);
                    obj.FreeHandle();
                }
            }
            catch (Exception e)
            {
                ConsoleUtilsLog.LogCallbackException(Utils.FormatException(e));
            }


        }

        public static UnityAOT.GetPODAsyncOp<bool> TrySnapOther(int userId, Uri uri, UnityAOT.GetPODAsyncOp<bool>.GetPODAsyncCallback callback = null)
        {
            UnityAOT.GetPODAsyncOp<bool> op = new UnityAOT.GetPODAsyncOp<bool>(callback);
            return op.Validate(ConsoleUtilsPlugin.TrySnapOther((uint)userId, uri.AbsoluteUri, gTrySnapThunk, op.GetHandle()));
        }

        public static UnityAOT.GetPODAsyncOp<bool> TrySnapSelf(UnityAOT.GetPODAsyncOp<bool>.GetPODAsyncCallback callback = null)
        {
            UnityAOT.GetPODAsyncOp<bool> op = new UnityAOT.GetPODAsyncOp<bool>(callback);
            return op.Validate(ConsoleUtilsPlugin.TrySnapSelf(gTrySnapThunk, op.GetHandle()));
        }

        public static String PrimaryServiceConfigId()
        {
            return Utils.MarshalCachedString(ref m_scid, delegate() { return ConsoleUtilsPlugin.PrimaryServiceConfigId(); });
        }

        public static String SandboxId()
        {
            return Utils.MarshalString(delegate() { return ConsoleUtilsPlugin.SandboxId(); });
        }

        public static String TitleId()
        {
            return Utils.MarshalCachedString(ref m_titleid, delegate() { return ConsoleUtilsPlugin.TitleId(); });
        }

        public static String GetLanguageRegion()
        {
            return Utils.MarshalString(delegate() { return ConsoleUtilsPlugin.GetLanguageRegion(); });
        }

        public static String TitleIdHex()
        {
            if (m_titleidhex != null)
                return m_titleidhex;
            m_titleidhex = (TitleIdInt()).ToString("X8");
            return m_titleidhex;
        }

        public static UInt32 TitleIdInt()
        {
            if (m_titleidint == 0)
                m_titleidint = Convert.ToUInt32(TitleId());
            return m_titleidint;
        }

        public static String Version()
        {
            return Utils.MarshalCachedString(ref m_version, delegate() { return ConsoleUtilsPlugin.Version(); });
        }
    }
}

#endif
