/*
 * Runs the Users plug-in through UsersManager from start to stop. The sign-in handlers are
 * attached before Create. The program then lists the users, asks a controller to sign in, and
 * looks users up by id, XUID, tracking id and the app's current user. It then hooks the
 * render-thread event, asks for a gamer picture, tries a second sign-in and calls Destroy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Users;

// A caller's part: start the Users plug-in, look at the console's users, sign one in, find users, read their
// controllers, ask for a gamer picture, and stop.
class Program {
    static void Main() {
        // Starts at -1, the value OnSignInComplete uses for nobody; the handler overwrites it, and
        // the lookup after RequestSignIn reads whatever value is stored at that moment.
        int signedInId = -1;
        UsersManager.OnSignInComplete += (resultType, userId) => {
            Console.WriteLine("OnSignInComplete: result " + resultType + ", user " + userId);
            signedInId = userId;
        };
        UsersManager.OnUserSignIn += id => Console.WriteLine("OnUserSignIn: user " + id);
        UsersManager.Create();

        Console.WriteLine(UsersManager.NumUsers + " users, someone signed in: " + UsersManager.IsSomeoneSignedIn);
        foreach (User user in UsersManager.Users)
            Print(user);

        Console.WriteLine("RequestSignIn: " + UsersManager.RequestSignIn(AccountPickerOptions.None, 1003));
        Print(UsersManager.FindUserById(signedInId));

        Console.WriteLine("by id 2: " + Name(UsersManager.FindUserById(2)));
        Console.WriteLine("by XUID 2533274800000001: " + Name(UsersManager.FindUserByXUID("2533274800000001")));
        Console.WriteLine("by tracking id 1003: " + Name(UsersManager.FindUserByTrackingId(1003)));
        Console.WriteLine("app's current user: " + Name(UsersManager.GetAppCurrentUser()));

        // the render thread's part: run the plug-in's render event when it asks for one
        UsersPlugin.OnRenderThreadEventRequestRequired renderEvent = Marshal.GetDelegateForFunctionPointer<UsersPlugin.OnRenderThreadEventRequestRequired>(UsersManager.GetGamerPicRenderThreadEventRequestEventCallback());
        // renderEvent is the native function behind
        // GetGamerPicRenderThreadEventRequestEventCallback, turned into a delegate; each event id
        // the plug-in asks for is handed straight back to it.
        UsersManager.OnRenderThreadEventRequestRequired += eventId => renderEvent(eventId);
        // The result comes only through the callback, which carries the HRESULT, the texture
        // pointer passed in and the user id.
        UsersManager.GetGamerPictureAsync(0, 0, (IntPtr)1, (hresult, texture, userId) => Console.WriteLine("gamer picture: hresult " + hresult + ", user " + userId));

        Console.WriteLine("RequestSignIn with a controller that is paired already: " + UsersManager.RequestSignIn(AccountPickerOptions.None, 1001));
        UsersManager.Destroy();
    }

    /// <summary>
    /// Looks up controllers by the user's Index, its position in the list, not by its Id.
    /// </summary>
    static void Print(User user) {
        List<ulong> controllers = UsersManager.GetPairedControllerIds(user.Index);
        Console.WriteLine("  [" + user.Index + "] id " + user.Id + " " + user.OnlineID + " (" + user.ApplicationDisplayName + ") XUID " + user.UID
            + " signed in " + user.IsSignedIn + ", " + user.AgeGroup + ", gamerscore " + user.GamerScore + ", reputation " + user.Reputation
            + ", guest " + user.IsGuest + ", sponsor " + user.SponsorId + ", privileges " + string.Join(",", user.Privileges)
            + ", controllers " + string.Join(",", controllers));
    }

    /// <summary>
    /// A failed lookup returns null, so this prints "none" instead of dereferencing it.
    /// </summary>
    static string Name(User user) {
        return user == null ? "none" : user.OnlineID + " (id " + user.Id + ")";
    }
}
