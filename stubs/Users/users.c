/* Stand-in for the Xbox One console's native "Users" plug-in library (libUsers.so here): the console's users,
   their profiles and paired controllers, kept in memory, and the console's user events, raised by calling the
   callbacks the managed side registered. Strings the managed side reads with PtrToStringAnsi are char*;
   LPWStr strings are UTF-16 (char16_t). Everything runs on the caller's thread: a request calls back before it
   returns. The console's GPU can't be had: a picture request completes on the render-thread event, but no
   pixels are written into the texture. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <uchar.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_USERS 8
#define MAX_CONTROLLERS 8
#define MAX_PRIVILEGES 8
#define NO_CONTROLLER 0xFFFFFFFFFFFFFFFFull

typedef struct { const char *onlineId, *uid; int uidSize, id, isSignedIn; } CommonProfile;
typedef struct {
    const char *onlineHash, *applicationDisplayName, *gameDisplayName;
    const int *privileges;
    int privilegesCount, ageGroup;
    uint32_t gamerScore;
    int reputation, isGuest, sponsorId;
} PlatformProfile;

typedef struct { int userId, taken, inHandlers; } Deferral;
typedef struct {
    int id;
    const char *xuid, *hash, *realName;
    char gamertag[32];
    int signedIn, guest, sponsor, ageGroup, reputation, traceLevel;
    uint32_t gamerScore;
    int privileges[MAX_PRIVILEGES], privilegesCount;
    Deferral deferral;
} User;
typedef struct { uint64_t id; int userId; } Controller;
typedef struct { int eventId, userId; void *texture; void (*callback)(uint32_t, void *, int); } PictureRequest;

static User users[MAX_USERS];
static int numAccounts;
static Controller controllers[MAX_CONTROLLERS];
static int numControllers;
static int appCurrentUserId;
static PictureRequest pictures[8];
static int nextEventId;

/* the console's first state: two signed-in users with a controller each, an account that is signed out,
   the first user's guest, and a controller not yet paired */
EXPORT void Console_Reset(void) /* device's part: the console comes back to its first state (tests' isolation) */
{
    static const User first[] = {
        { 1, "2533274800000001", "11842230713", "Alex Rivera", "RiverRunner", 1, 0, -1, 3, 75, 0, 12450, { 190, 198, 203, 205, 245, 252, 254 }, 7 },
        { 2, "2533274800000002", "11842230714", "Sam Rivera", "SkyTeen", 1, 0, -1, 2, 60, 0, 3200, { 198, 203, 254 }, 3 },
        { 3, "2533274800000003", "11842230715", "Jo Park", "NightOwl", 0, 0, -1, 3, 80, 0, 880, { 198, 203, 205, 252, 254 }, 5 },
        { 4, "2533274800000004", "11842230716", "Guest", "RiverRunner (1)", 0, 1, 1, 0, 0, 0, 0, { 254 }, 1 },
    };
    memcpy(users, first, sizeof first);
    numAccounts = 4;
    controllers[0] = (Controller){ 1001, 1 };
    controllers[1] = (Controller){ 1002, 2 };
    controllers[2] = (Controller){ 1003, -1 };
    numControllers = 3;
    appCurrentUserId = 1;
    memset(pictures, 0, sizeof pictures);
}

__attribute__((constructor)) static void load(void) { Console_Reset(); }

/* ---- callbacks: the Register/Remove pairs, several registrations per event ---- */
enum { USERS_CHANGED, SIGNED_IN, SIGNED_OUT, DISPLAY_INFO, SIGN_OUT_STARTED, AUDIO_ADDED, AUDIO_CHANGED, AUDIO_REMOVED,
       PAIRING, APP_USER, EVENTS };
static void *callbacks[EVENTS][4];
#define FIRE(ev, type, args) for (int i_ = 0; i_ < 4; i_++) if (callbacks[ev][i_]) ((type)callbacks[ev][i_]) args

static void add(int ev, void *cb)
{
    for (int i = 0; i < 4; i++) if (callbacks[ev][i] == cb) return;
    for (int i = 0; i < 4; i++) if (!callbacks[ev][i]) { callbacks[ev][i] = cb; return; }
}

static void del(int ev, void *cb)
{
    for (int i = 0; i < 4; i++) if (callbacks[ev][i] == cb) callbacks[ev][i] = NULL;
}

#define EVENT(name, ev) \
    EXPORT void Register##name##Callback(void *cb) { add(ev, cb); } \
    EXPORT void Remove##name##Callback(void *cb) { del(ev, cb); }
EVENT(UsersChanged, USERS_CHANGED)
EVENT(UserSignedIn, SIGNED_IN)
EVENT(UserSignedOut, SIGNED_OUT)
EVENT(UserDisplayInfoChanged, DISPLAY_INFO)
EVENT(UserSignOutStarted, SIGN_OUT_STARTED)
EVENT(AudioDeviceAdded, AUDIO_ADDED)
EVENT(AudioDeviceChanged, AUDIO_CHANGED)
EVENT(AudioDeviceRemoved, AUDIO_REMOVED)
EVENT(ControllerPairingChangedNative, PAIRING)
EVENT(AppCurrentUserChanged, APP_USER)

static void (*renderRequest)(int);
EXPORT void RegisterOnRenderRequestRequiredCallback(void (*cb)(int)) { renderRequest = cb; }

/* ---- the users: the list holds the signed-in users, in account order ---- */
static User *at(int idx)
{
    for (int i = 0; i < numAccounts; i++)
        if (users[i].signedIn && idx-- == 0) return &users[i];
    return NULL;
}

static User *byId(int id)
{
    for (int i = 0; i < numAccounts; i++)
        if (users[i].id == id) return &users[i];
    return NULL;
}

static Controller *controller(uint64_t id)
{
    for (int i = 0; i < numControllers; i++)
        if (controllers[i].id == id) return &controllers[i];
    return NULL;
}

EXPORT void InitializePlugin(int creationFlags) { (void)creationFlags; /* the console's users are always there */ }

EXPORT int GetNumUsers(void)
{
    int n = 0;
    while (at(n)) n++;
    return n;
}

EXPORT int IsSignedIn(void) { return at(0) != NULL; }

EXPORT int FindUserIndexById(int id)
{
    for (int i = 0; at(i); i++)
        if (at(i)->id == id) return i;
    return -1;
}

/* a tracking id is the id of a device that follows a user: here, one of the user's paired controllers */
EXPORT int FindUserIndexByTrackingId(uint64_t trackingId)
{
    Controller *c = controller(trackingId);
    return c ? FindUserIndexById(c->userId) : -1;
}

EXPORT int GetAppCurrentUserId(void) { return appCurrentUserId; }

EXPORT int GetCommonProfile(int idx, CommonProfile *p)
{
    User *u = at(idx);
    memset(p, 0, sizeof *p);
    if (!u) return 0;
    *p = (CommonProfile){ u->gamertag, u->xuid, (int)strlen(u->xuid), u->id, u->signedIn };
    return 1;
}

EXPORT int GetPlatformProfile(int idx, PlatformProfile *p)
{
    User *u = at(idx);
    memset(p, 0, sizeof *p);
    if (!u) return 0;
    *p = (PlatformProfile){ u->hash, u->realName, u->gamertag, u->privileges, u->privilegesCount, u->ageGroup,
                            u->gamerScore, u->reputation, u->guest, u->sponsor };
    return 1;
}

EXPORT int GetPairedControllerIds(int idx, uint64_t *ids, int capacity, int *count)
{
    User *u = at(idx);
    *count = 0;
    if (!u) return 0;
    for (int i = 0; i < numControllers && *count < capacity; i++)
        if (controllers[i].userId == u->id) ids[(*count)++] = controllers[i].id;
    return 1;
}

EXPORT void SetTraceLevelForUsersLiveContext(int id, int traceLevel)
{
    User *u = byId(id);
    if (u) u->traceLevel = traceLevel;
}

/* The console tells the app of a pairing before its own lists show it (the managed side keeps its lists itself). */
static void pair(Controller *c, int userId)
{
    int previous = c->userId;
    FIRE(PAIRING, void (*)(const char16_t *, uint64_t, int, int), (u"Gamepad", c->id, previous, userId));
    c->userId = userId;
}

static void setAppCurrentUser(int id)
{
    appCurrentUserId = id;
    FIRE(APP_USER, void (*)(void), ());
}

/* The account picker: the first signed-out account the options allow signs in (guests only with AllowGuests = 1),
   takes the given controller and becomes the app's current user. No such account: the picker closes with no user. */
EXPORT int RequestSignIn(int options, uint64_t controllerId, void (*onComplete)(int resultType, int userId))
{
    Controller *c = NULL;
    User *u = NULL;
    if (controllerId != NO_CONTROLLER && (!(c = controller(controllerId)) || c->userId >= 0)) return 0;
    for (int i = 0; i < numAccounts && !u; i++)
        if (!users[i].signedIn && (!users[i].guest || (options & 1))) u = &users[i];
    if (u) {
        u->signedIn = 1;
        FIRE(USERS_CHANGED, void (*)(int, int), (u->id, 1));
        FIRE(SIGNED_IN, void (*)(int), (u->id));
        if (c) pair(c, u->id);
        setAppCurrentUser(u->id);
    }
    onComplete(0, u ? u->id : -1);
    return 1;
}

static void finishSignOut(User *u)
{
    for (int i = 0; i < numControllers; i++)
        if (controllers[i].userId == u->id) pair(&controllers[i], -1);
    if (appCurrentUserId == u->id) setAppCurrentUser(-1);
    u->signedIn = 0;
    FIRE(SIGNED_OUT, void (*)(int), (u->id));
    FIRE(USERS_CHANGED, void (*)(int, int), (u->id, 0));
}

/* a handler of sign-out-started that takes the deferral holds the sign-out until it completes it */
EXPORT void TakeSignOutDeferral(Deferral *d) { d->taken++; }

EXPORT void CompleteSignOutDeferral(Deferral *d)
{
    if (d->taken > 0 && --d->taken == 0 && !d->inHandlers) finishSignOut(byId(d->userId));
}

/* ---- gamer and application pictures: the picture is written on the render thread, so a request asks the app
   for a render-thread event, and the app runs the event function with that id ---- */
static int requestPicture(int idx, void *texture, void (*callback)(uint32_t, void *, int))
{
    User *u = at(idx);
    PictureRequest *r = NULL;
    for (int i = 0; i < 8 && !r; i++)
        if (!pictures[i].callback) r = &pictures[i];
    if (!u || !r) return 0;
    *r = (PictureRequest){ ++nextEventId, u->id, texture, callback };
    if (renderRequest) renderRequest(r->eventId);
    return 1;
}

EXPORT int GetGamerPictureAsync(int idx, int size, void *texture, void (*cb)(uint32_t, void *, int))
{
    return requestPicture(idx, texture, cb);
}

EXPORT int GetApplicationPictureAsync(int idx, int size, void *texture, void (*cb)(uint32_t, void *, int))
{
    return requestPicture(idx, texture, cb);
}

static void OnRenderEvent(int eventId)
{
    for (int i = 0; i < 8; i++)
        if (pictures[i].callback && pictures[i].eventId == eventId) {
            PictureRequest r = pictures[i];
            pictures[i].callback = NULL;
            r.callback(0, r.texture, r.userId);
        }
}

EXPORT void *GetGamerPicRenderThreadEventRequestEvent(void) { return (void *)OnRenderEvent; }

/* ---- the plug-in's log: the console's debug output ---- */
static void logLine(const char *kind, const char16_t *message)
{
    fprintf(stderr, "Users %s: ", kind);
    for (; message && *message; message++) fputc(*message < 128 ? (char)*message : '?', stderr);
    fputc('\n', stderr);
}

EXPORT void LogCallbackException(const char16_t *message) { logLine("callback exception", message); }
EXPORT void LogError(const char16_t *message) { logLine("error", message); }

/* ---- the device's part: what the people at the console do. Only the tests and the example call these
   (and Console_Reset above). ---- */

/* a user signs out: sign-out-started first, and the sign-out waits for any deferral taken then */
EXPORT int Console_SignOut(int id)
{
    User *u = byId(id);
    if (!u || !u->signedIn || u->deferral.inHandlers || u->deferral.taken) return 0;
    u->deferral = (Deferral){ id, 0, 1 };
    FIRE(SIGN_OUT_STARTED, void (*)(int, void *), (id, &u->deferral));
    u->deferral.inHandlers = 0;
    if (!u->deferral.taken) finishSignOut(u);
    return 1;
}

/* a controller is paired to a user (-1: to nobody); an unknown controller is connected first */
EXPORT void Console_PairController(uint64_t controllerId, int userId)
{
    Controller *c = controller(controllerId);
    if (!c && numControllers < MAX_CONTROLLERS) {
        c = &controllers[numControllers++];
        *c = (Controller){ controllerId, -1 };
    }
    if (c && c->userId != userId) pair(c, userId);
}

/* a user's headset: 0 plugged in, 1 its default endpoint or state changes, 2 unplugged */
EXPORT void Console_Headset(int change, int userId)
{
    struct { int userId; } args = { userId };
    FIRE(AUDIO_ADDED + change, void (*)(uint32_t, void *, void *), (0, &args, NULL));
}

/* a user changes gamertag (the display info) */
EXPORT void Console_ChangeGamertag(int id, const char *gamertag)
{
    User *u = byId(id);
    if (!u) return;
    snprintf(u->gamertag, sizeof u->gamertag, "%s", gamertag);
    FIRE(DISPLAY_INFO, void (*)(int), (id));
}

/* what the console's Xbox Live trace is set to for a user */
EXPORT int Console_TraceLevel(int id)
{
    User *u = byId(id);
    return u ? u->traceLevel : -1;
}
