/* Stand-in for the Xbox One native "ConsoleUtils" plug-in library (libConsoleUtils.so), the console side of
 * 003_ConsoleUtils: the console's online state and bandwidth, its system UIs, the people picker, snapping, the
 * title's ids, and the store's CurrentApp (licence, listing, receipts, purchases).
 * It keeps the console's state in memory and calls the managed callbacks back with the user data it was given.
 * System UIs stay open until the device closes them; one system UI is open at a time, a second request is refused.
 * The store has not been paid: the licence is a trial and purchase requests are not completed.
 * Strings are UTF-16 (WCHAR); the console owns the strings it returns. */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <uchar.h>

typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef void (*OnlineStateCallback)(int32_t state);
typedef void (*BandwidthCallback)(float upBPS, float downBPS);
typedef void (*ActionCallback)(uint32_t result, uint32_t status, void *userData);
typedef void (*ObjectCallback)(uint32_t result, void *lresult, void *userData);
typedef void (*StringCallback)(uint32_t result, const char16_t *lresult, void *userData);
typedef void (*SnapCallback)(uint32_t result, bool lresult, void *userData);
typedef void (*NoticeCallback)(void *userData);

enum { ONLINE = 0, NO_NETWORK = 1 };
#define E_ABORT 0x80004004u           /* the user did not complete the purchase */
#define E_NOT_FOUND 0x80070490u       /* no licence for that product */

static const char16_t *widen(char16_t *dst, const char *src)
{
    int i = 0;
    for (; src[i]; i++) dst[i] = (unsigned char)src[i];
    dst[i] = 0;
    return dst;
}

static char16_t *dup16(const char16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char16_t *d = malloc((n + 1) * sizeof(char16_t));
    memcpy(d, s, (n + 1) * sizeof(char16_t));
    return d;
}

static bool eq16(const char16_t *a, const char16_t *b)
{
    while (*a && *a == *b) a++, b++;
    return *a == *b;
}

void LogCallbackException(const char16_t *message)
{
    fputs("ConsoleUtils: exception in a callback: ", stderr);
    for (; *message; message++) fputc(*message < 128 ? *message : '?', stderr);
    fputc('\n', stderr);
}

int32_t InitializePlugin(int32_t creationFlags) { return 0; }

/* ---- network ---- */
static int32_t online_state = ONLINE;
static float up_bps = 1.0e6f, down_bps = 2.0e7f;   /* the console's link */
static OnlineStateCallback online_cb;

int32_t GetConsoleOnlineState(void) { return online_state; }
void RegisterOnlineStateChangedCallback(OnlineStateCallback cb) { online_cb = cb; }

/* a measurement needs a network; it reports the link's rates */
int32_t RequestBandwidthMeasurement(BandwidthCallback cb)
{
    if (online_state == NO_NETWORK) return 0;
    cb(up_bps, down_bps);
    return 1;
}

/* ---- system UIs: the open one, its callback and user data ---- */
static ActionCallback ui_cb;
static ObjectCallback picker_cb;
static void *ui_user;
static char16_t **pick_from, **chosen;
static uint32_t n_from, n_chosen, max_chosen;
static bool snapped;   /* an app is snapped beside the title */

static int32_t open_ui(ActionCallback cb, void *userData)
{
    if (ui_cb || picker_cb) return 0;
    ui_cb = cb;
    ui_user = userData;
    return 1;
}

int32_t ShowEpg(int32_t user, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t ShowMiniGuide(int32_t user, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t ShowMiniGuideWithCommandUIAsync(int32_t user, int32_t command, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t ShowProfileCardUIAsync(int32_t user, const char16_t *xuid, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t ShowSendInvitesUIAsync(int32_t user, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t LaunchPartyUIAsync(uint32_t user, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t LaunchAchievementsUIAsync(uint32_t user, uint32_t titleId, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t LaunchRecentPlayersUIAsync(uint32_t user, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t LaunchKinectSetupUIAsync(uint32_t user, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t SnapDefaultBroadcastApp(int32_t user, ActionCallback cb, void *ud) { return open_ui(cb, ud); }
int32_t ShowComposeMessageUIAsync(uint32_t user, const char16_t *text, const char16_t **recipients, int32_t n,
                                  ActionCallback cb, void *ud) { return open_ui(cb, ud); }

/* the picker opens with the preselected people chosen */
int32_t ShowPeoplePickerUIAsync(uint32_t user, const char16_t *prompt, const char16_t **from, int32_t nFrom,
                                const char16_t **pre, int32_t nPre, uint32_t minCount, uint32_t maxCount,
                                ObjectCallback cb, void *ud)
{
    if (ui_cb || picker_cb) return 0;
    picker_cb = cb;
    ui_user = ud;
    max_chosen = maxCount;
    pick_from = malloc((nFrom + 1) * sizeof(char16_t *));
    chosen = malloc((nFrom + nPre + 1) * sizeof(char16_t *));
    for (n_from = 0; n_from < (uint32_t)nFrom; n_from++) pick_from[n_from] = dup16(from[n_from]);
    for (n_chosen = 0; n_chosen < (uint32_t)nPre && n_chosen < maxCount; n_chosen++) chosen[n_chosen] = dup16(pre[n_chosen]);
    return 1;
}

typedef struct { uint32_t n; char16_t **people; } PeopleList;

uint32_t PeopleList_Length(PeopleList *self) { return self->n; }
const char16_t *PeopleList_GetAt(PeopleList *self, uint32_t i) { return i < self->n ? self->people[i] : NULL; }

void PeopleList_Dispose(PeopleList *self)
{
    for (uint32_t i = 0; i < self->n; i++) free(self->people[i]);
    free(self->people);
    free(self);
}

/* the title snaps another app, or itself, when the snap slot is free */
int32_t TrySnapOther(uint32_t user, const char16_t *uri, SnapCallback cb, void *ud)
{
    bool ok = !snapped && uri[0];
    snapped = snapped || ok;
    cb(0, ok, ud);
    return 1;
}

int32_t TrySnapSelf(SnapCallback cb, void *ud)
{
    bool ok = !snapped;
    snapped = true;
    cb(0, ok, ud);
    return 1;
}

/* ---- the title ---- */
static const uint32_t title_id = 0x5F0A1B2Cu;

const char16_t *PrimaryServiceConfigId(void) { return u"8b3e0100-4c2a-4f5e-9d61-5f0a1b2c0000"; }
const char16_t *SandboxId(void) { return u"XDKS.1"; }
const char16_t *Version(void) { return u"1.0.2.0"; }

const char16_t *TitleId(void)
{
    static char16_t s[16];
    char b[16];
    snprintf(b, sizeof b, "%u", title_id);
    return widen(s, b);
}

/* the console's language and region, from the machine's locale (en_US.UTF-8 gives en-US) */
static const char *lang_region(void)
{
    static char b[16];
    const char *lang = getenv("LANG");
    if (!lang || strlen(lang) < 5 || lang[2] != '_') lang = "en_US";
    snprintf(b, sizeof b, "%.2s-%.2s", lang, lang + 3);
    return b;
}

const char16_t *GetLanguageRegion(void)
{
    static char16_t s[16];
    return widen(s, lang_region());
}

/* ---- the store: a trial licence, not paid ---- */
static const GUID app_id = { 0x2c1b0a5f, 0x7d3e, 0x4a19, { 0x9b, 0x44, 0x10, 0x6e, 0x2f, 0x8c, 0x51, 0xa7 } };
static struct { int32_t active, trial; uint64_t expiry; const char16_t *user; } licence = { 1, 1, 0, u"2814652007463211" };
static NoticeCallback licence_cb;
static void *licence_user;

static const char *guid_text(void)
{
    static char b[40];
    const GUID *g = &app_id;
    snprintf(b, sizeof b, "%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x", g->a, g->b, g->c,
             g->d[0], g->d[1], g->d[2], g->d[3], g->d[4], g->d[5], g->d[6], g->d[7]);
    return b;
}

GUID CurrentApp_AppId(void) { return app_id; }

const char16_t *CurrentApp_LinkUri(void)
{
    static char16_t s[96];
    char b[96];
    snprintf(b, sizeof b, "ms-windows-store://pdp/?ProductId=%s", guid_text());
    return widen(s, b);
}

/* the trial runs 30 days from the first time it is looked at; the date is a FILETIME */
void *CurrentApp_LicenseInformation(void)
{
    if (!licence.expiry) licence.expiry = ((uint64_t)time(NULL) + 30 * 86400 + 11644473600ull) * 10000000ull;
    return &licence;
}

int32_t LicenseInformation_IsActive(void *self) { return licence.active; }
int32_t LicenseInformation_IsTrial(void *self) { return licence.trial; }
uint64_t LicenseInformation_ExpirationDate(void *self) { return licence.expiry; }
const char16_t *LicenseInformation_CurrentLicenseUserXuid(void *self) { return licence.user; }

void CurrentApp_RegisterForLicenseChanged(NoticeCallback cb, void *ud) { licence_cb = cb; licence_user = ud; }
void CurrentApp_UnRegisterForLicenseChanged(void) { licence_cb = NULL; licence_user = NULL; }

int32_t CurrentApp_GetAppReceiptAsync(StringCallback cb, void *ud)
{
    static char16_t s[160];
    char b[160];
    snprintf(b, sizeof b, "<Receipt Version=\"1.0\"><AppReceipt AppId=\"%s\" LicenseType=\"%s\" /></Receipt>",
             guid_text(), licence.trial ? "Trial" : "Full");
    cb(0, widen(s, b), ud);
    return 1;
}

/* no product has been bought: there is no product receipt, and purchases are not completed */
int32_t CurrentApp_GetProductReceiptAsync(const char16_t *productId, StringCallback cb, void *ud)
{
    cb(E_NOT_FOUND, NULL, ud);
    return 1;
}

int32_t CurrentApp_RequestAppPurchaseAsync(bool includeReceipt, StringCallback cb, void *ud)
{
    cb(E_ABORT, NULL, ud);
    return 1;
}

int32_t CurrentApp_RequestProductPurchaseAsync(const char16_t *productId, bool includeReceipt, StringCallback cb, void *ud)
{
    cb(E_ABORT, NULL, ud);
    return 1;
}

/* the title's listing; a product listing is its id (the key-value pair is the listing itself) */
static const char16_t *products[] = { u"extra_levels", u"soundtrack" };
#define N_PRODUCTS 2
static struct { const char16_t *name, *description, *price; uint32_t age; } listing =
    { u"Console Utils Sample", u"A sample title for the ConsoleUtils plug-in.", u"$9.99", 12 };

int32_t CurrentApp_LoadListingInformationAsync(ObjectCallback cb, void *ud)
{
    cb(0, &listing, ud);
    return 1;
}

const char16_t *ListingInformation_Name(void *self) { return listing.name; }
const char16_t *ListingInformation_Description(void *self) { return listing.description; }
const char16_t *ListingInformation_FormattedPrice(void *self) { return listing.price; }
uint32_t ListingInformation_AgeRating(void *self) { return listing.age; }

const char16_t *ListingInformation_CurrentMarket(void *self)
{
    static char16_t s[4];
    return widen(s, lang_region() + 3);
}

void *ListingInformation_ProductListings(void *self) { return products; }
void ListingInformation_ProductListings_Dispose(void *self) { }
void *ListingInformation_ProductListings_First(void *self) { return calloc(1, sizeof(int)); }
void ListingInformation_ProductListings_Iterator_Dispose(int *it) { free(it); }
int32_t ListingInformation_ProductListings_Iterator_HasCurrent(int *it) { return *it < N_PRODUCTS; }
int32_t ListingInformation_ProductListings_Iterator_MoveNext(int *it) { return ++*it < N_PRODUCTS; }
void *ListingInformation_ProductListings_Iterator_Current(int *it) { return &products[*it]; }
const char16_t *ListingInformation_ProductListings_KeyValuePair_Key(const char16_t **pair) { return *pair; }
void ListingInformation_ProductListings_KeyValuePair_Dispose(void *pair) { }

/* ---- the device's part: entry points only the example and the tests call, to make the console act ---- */

/* the network changes (e.g. drops): the new online state is announced */
void ConsoleDevice_SetNetwork(int32_t state, float upBPS, float downBPS)
{
    bool changed = state != online_state;
    online_state = state;
    up_bps = upBPS;
    down_bps = downBPS;
    if (changed && online_cb) online_cb(state);
}

/* the user ticks a person in the open people picker; false if it can't be chosen */
int32_t ConsoleDevice_ChoosePerson(const char16_t *xuid)
{
    bool listed = false;
    for (uint32_t i = 0; i < n_from; i++) listed = listed || eq16(pick_from[i], xuid);
    for (uint32_t i = 0; i < n_chosen; i++) listed = listed && !eq16(chosen[i], xuid);
    if (!picker_cb || !listed || n_chosen >= max_chosen) return 0;
    chosen[n_chosen++] = dup16(xuid);
    return 1;
}

/* the user closes the open system UI (result 0: confirmed) and unsnaps the snapped app; the UI's callback gets its
 * user data, and a confirmed people picker returns the people chosen */
void ConsoleDevice_CloseUI(uint32_t result, uint32_t status)
{
    ActionCallback cb = ui_cb;
    ObjectCallback pcb = picker_cb;
    void *ud = ui_user;
    snapped = false;
    ui_cb = NULL;
    picker_cb = NULL;
    if (cb) cb(result, status, ud);
    if (!pcb) return;
    for (uint32_t i = 0; i < n_from; i++) free(pick_from[i]);
    free(pick_from);
    PeopleList *list = malloc(sizeof *list);
    list->n = n_chosen;
    list->people = chosen;
    if (result) PeopleList_Dispose(list), list = NULL;
    n_from = n_chosen = 0;
    pcb(result, list, ud);
}

/* the store changes the licence (only a test does this: nothing else unlocks the title) */
void ConsoleDevice_SetLicense(int32_t active, int32_t trial)
{
    licence.active = active;
    licence.trial = trial;
    if (licence_cb) licence_cb(licence_user);
}
