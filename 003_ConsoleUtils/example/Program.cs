/*
 * Takes a title through ConsoleUtilsManager and CurrentApp in order: online state, bandwidth,
 * system UIs, the people picker, snapping, title details, the store, and a network drop. Device's
 * three native entry points play the console's side. SetNetwork sets the network state and rates,
 * ChoosePerson makes a pick in the open picker, and CloseUI ends the open UI with a given result
 * and status. The example calls CloseUI after each UI request.
 */
using System;
using System.Runtime.InteropServices;
using ConsoleUtils;
using UnityAOT;

// A title using the ConsoleUtils plug-in on the stand-in console; Device plays the console's user and network.
static class Device
{
    /// <summary>
    /// state is an XboxOneOnlineState passed as its int value.
    /// </summary>
    [DllImport("ConsoleUtils", EntryPoint = "ConsoleDevice_SetNetwork")]
    public static extern void SetNetwork(int state, float upBPS, float downBPS);

    /// <summary>
    /// The xuid is passed as a UTF-16 string.
    /// </summary>
    [DllImport("ConsoleUtils", EntryPoint = "ConsoleDevice_ChoosePerson")]
    public static extern bool ChoosePerson([MarshalAs(UnmanagedType.LPWStr)] string xuid);

    /// <summary>
    /// result and status are what the closing UI's operation completes with.
    /// </summary>
    [DllImport("ConsoleUtils", EntryPoint = "ConsoleDevice_CloseUI")]
    public static extern void CloseUI(uint result, uint status);
}

static class Program
{
    static void Main()
    {
        // 1. the plug-in and the console's online state
        ConsoleUtilsManager.Create();
        // This handler stays attached to the end, so the SetNetwork call at the end can report
        // through it.
        ConsoleUtilsManager.OnOnlineStateChanged += delegate(XboxOneOnlineState s) { Console.WriteLine("online state changed: " + s); };
        Console.WriteLine("online state: " + ConsoleUtilsManager.GetOnlineState());

        // 2. bandwidth
        ConsoleUtilsManager.OnNewBandwidthDataAvailable += delegate(BandwidthMeasurements b) { Console.WriteLine("bandwidth: up " + b.uploadBPS + " B/s, down " + b.downloadBPS + " B/s"); };
        // The measurements come back through OnNewBandwidthDataAvailable, not as a return value.
        ConsoleUtilsManager.RequestBandwidthInfoRefresh();

        // 3. a system UI: it stays up until the user closes it, a second one is refused meanwhile
        ConsoleUtilsManager.OnEpgClosing += delegate(uint status, uint result) { Console.WriteLine("EPG closing, result " + result); };
        // A null return would mean the EPG was not started, as Validate returns.
        ActionAsyncOp epg = ConsoleUtilsManager.ShowEpg(0, delegate(ActionAsyncOp op) { Console.WriteLine("EPG op done: " + op.Success); });
        Console.WriteLine("EPG up: " + ConsoleUtilsManager.IsEpgUp + ", popup visible: " + ConsoleUtilsManager.IsPopupVisible);
        // ShowMiniGuide returns null when it is refused, which is the case this line prints.
        Console.WriteLine("mini guide while the EPG is up: " + (ConsoleUtilsManager.ShowMiniGuide(0) == null ? "refused" : "shown"));
        // Result 0 makes op.Success true in the EPG callback, since Success is IsComplete &&
        // Result == 0.
        Device.CloseUI(0, 0);
        Console.WriteLine("EPG up: " + ConsoleUtilsManager.IsEpgUp);

        // 4. the people picker
        ConsoleUtilsManager.ShowPeoplePickerUIAsync(0, "Invite whom?", new[] { "1001", "1002", "1003" }, new[] { "1001" }, 1, 2,
            delegate(GetObjectAsyncOp<PeopleList> op)
            {
                // Value is a PeopleList whose constructor already copied the xuids, indexed 0 to
                // Length-1.
                for (int i = 0; i < op.Value.Length; i++)
                {
                    Console.WriteLine("chosen: " + op.Value[i]);
                }
            });
        // The choice has to be made while the picker is up, before CloseUI ends it.
        Device.ChoosePerson("1003");
        Device.CloseUI(0, 0);

        // 5. snapping
        ConsoleUtilsManager.TrySnapOther(0, new Uri("ms-xbl-multiplayer://broadcast"), delegate(GetPODAsyncOp<bool> op) { Console.WriteLine("snap other: " + op.Value); });
        ConsoleUtilsManager.TrySnapSelf(delegate(GetPODAsyncOp<bool> op) { Console.WriteLine("snap self: " + op.Value); });
        // One CloseUI follows both snap requests.
        Device.CloseUI(0, 0);

        // 6. the title
        Console.WriteLine("title " + ConsoleUtilsManager.TitleId() + " (0x" + ConsoleUtilsManager.TitleIdHex() + "), version " + ConsoleUtilsManager.Version()
            + ", scid " + ConsoleUtilsManager.PrimaryServiceConfigId() + ", sandbox " + ConsoleUtilsManager.SandboxId() + ", " + ConsoleUtilsManager.GetLanguageRegion());

        // 7. the store
        CurrentApp.Create();
        // The licence object queries native code on every property, so the later IsTrial read sees
        // the state after the purchase attempts.
        LicenseInformation licence = CurrentApp.LicenseInformation;
        Console.WriteLine("app " + CurrentApp.AppId + " at " + CurrentApp.LinkUri);
        Console.WriteLine("licence: active " + licence.IsActive + ", trial " + licence.IsTrial + " until " + licence.ExpirationDate + ", user " + licence.CurrentLicenseUserXuid);
        // Set only inside the listing callback; later calls use whatever value it holds when they
        // run, which is null if that callback has not come yet.
        string product = null;
        CurrentApp.LoadListingInformationAsync(delegate(GetObjectAsyncOp<ListingInformation> op)
        {
            ListingInformation l = op.Value;
            // Each ProductIds access walks the native listings again, so the next line builds a
            // second array.
            product = l.ProductIds[0];
            Console.WriteLine("listing: " + l.Name + ", " + l.FormattedPrice + " in " + l.CurrentMarket + ", age " + l.AgeRating + ", products " + string.Join(", ", l.ProductIds));
        });
        CurrentApp.GetAppReceiptAsync(delegate(GetStringAsyncOp op) { Console.WriteLine("app receipt: " + op.Value); });
        // op.Success decides between printing the receipt and "none".
        CurrentApp.GetProductReceiptAsync(product, delegate(GetStringAsyncOp op) { Console.WriteLine("receipt for " + product + ": " + (op.Success ? op.Value : "none")); });
        CurrentApp.RequestAppPurchaseAsync(false, delegate(GetStringAsyncOp op) { Console.WriteLine("buy the app: " + (op.Success ? "bought" : "not completed")); });
        CurrentApp.RequestProductPurchaseAsync(product, false, delegate(GetStringAsyncOp op) { Console.WriteLine("buy " + product + ": " + (op.Success ? "bought" : "not completed")); });
        Console.WriteLine("still a trial: " + CurrentApp.LicenseInformation.IsTrial);
        CurrentApp.Destroy();

        // the network drops
        Device.SetNetwork((int)XboxOneOnlineState.NoNetwork, 0, 0);
    }
}
