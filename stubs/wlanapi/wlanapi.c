/*
 * Stand-in for the Windows Native Wifi API (wlanapi.dll), the functions that VistaApi.WlanCfgApi
 * calls, with the Windows structure layouts: WlanOpenHandle, WlanCloseHandle, WlanFreeMemory,
 * WlanEnumInterfaces, WlanQueryInterface (interface state, current connection), WlanGetProfileList,
 * WlanSetProfile, WlanSetProfilePosition, WlanDeleteProfile, WlanConnect, WlanScan.
 * Built with gcc as libwlanapi.so (see README); Mono loads it for [DllImport("wlanapi.dll")].
 *
 * The machine it plays has one wireless interface. Its state lives in a file that every process
 * (service, console, tests, the Windows host stand-in) shares:
 *
 *   $WINHOST_STATE/wlan.txt   (the current folder when WINHOST_STATE is not set)
 *
 * UTF-8 text, one record a line, the fields of a record split by one TAB character:
 *
 *   interface<TAB>{GUID}<TAB>MAC<TAB>description
 *       exactly one, the first line; MAC as six upper-case hex pairs joined by ':'
 *   profile<TAB>name<TAB>SSID<TAB>connectionType<TAB>authentication<TAB>encryption<TAB>keyMaterial
 *       one line for each profile, in the interface's preference order (first = position 0);
 *       connectionType ESS or IBSS, authentication e.g. WPAPSK/WPA2PSK/open, encryption e.g.
 *       TKIP/AES/none, as in the profile XML
 *   connection<TAB>profile name<TAB>SSID<TAB>authentication<TAB>encryption
 *       only while the interface is connected
 *
 * Lines of another kind are dropped when the file is written. When the file does not exist, the
 * first call writes it with this interface (a reader that finds no file may assume it):
 *
 *   interface	{5C1E7B3A-2F4D-4E8B-9A61-0D3C8F2B7E14}	00:1B:2C:3D:4E:5F	Wireless Network Adapter
 *
 * Writers hold an exclusive flock on $WINHOST_STATE/wlan.lock and replace wlan.txt by rename, so
 * a reader always sees a whole file.
 *
 * Connecting with a profile makes its SSID the current connection; deleting the connected profile
 * disconnects. A scan finds no networks of its own: it only checks the interface.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/file.h>

#define ERROR_SUCCESS 0
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NOT_FOUND 1168
#define ERROR_BAD_PROFILE 1206
#define ERROR_INVALID_STATE 5023
#define WLAN_REASON_CODE_INVALID_PROFILE_SCHEMA 0x80001

#define WLAN_MAX_NAME_LENGTH 256
#define MAX_PROFILES 128
#define TEXT_MAX 1024

enum { state_connected = 1, state_disconnected = 4 };
enum { opcode_interface_state = 6, opcode_current_connection = 7 };
enum { bss_infrastructure = 1, bss_independent = 2 };

typedef uint16_t WCHAR;

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { uint32_t uSSIDLength; uint8_t ucSSID[32]; } DOT11_SSID;

typedef struct {
    GUID InterfaceGuid;
    WCHAR strInterfaceDescription[WLAN_MAX_NAME_LENGTH];
    uint32_t isState;
} WLAN_INTERFACE_INFO;

typedef struct { uint32_t dwNumberOfItems, dwIndex; WLAN_INTERFACE_INFO InterfaceInfo[1]; } WLAN_INTERFACE_INFO_LIST;

typedef struct { WCHAR strProfileName[WLAN_MAX_NAME_LENGTH]; uint32_t dwFlags; } WLAN_PROFILE_INFO;

typedef struct { uint32_t dwNumberOfItems, dwIndex; WLAN_PROFILE_INFO ProfileInfo[1]; } WLAN_PROFILE_INFO_LIST;

typedef struct {
    DOT11_SSID dot11Ssid;
    uint32_t dot11BssType;
    uint8_t dot11Bssid[6];
    uint32_t dot11PhyType, uDot11PhyIndex, wlanSignalQuality, ulRxRate, ulTxRate;
} WLAN_ASSOCIATION_ATTRIBUTES;

typedef struct {
    int32_t bSecurityEnabled, bOneXEnabled;
    uint32_t dot11AuthAlgorithm, dot11CipherAlgorithm;
} WLAN_SECURITY_ATTRIBUTES;

typedef struct {
    uint32_t isState, wlanConnectionMode;
    WCHAR strProfileName[WLAN_MAX_NAME_LENGTH];
    WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
    WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;
} WLAN_CONNECTION_ATTRIBUTES;

typedef struct {
    uint32_t wlanConnectionMode;
    const WCHAR *strProfile;
    const DOT11_SSID *pDot11Ssid;
    const void *pDesiredBssidList;
    uint32_t dot11BssType;
    uint32_t dwFlags;
} WLAN_CONNECTION_PARAMETERS;

typedef struct { char name[TEXT_MAX], ssid[TEXT_MAX], type[16], auth[32], enc[32], key[TEXT_MAX]; } profile_t;

typedef struct {
    char guid[64], mac[32], desc[TEXT_MAX];
    int nprofiles;
    profile_t profiles[MAX_PROFILES];
    int connected;
    char conn_profile[TEXT_MAX], conn_ssid[TEXT_MAX], conn_auth[32], conn_enc[32];
} state_t;

/* ---- text ---- */

static void copy(char *dst, size_t cap, const char *src)
{
    snprintf(dst, cap, "%s", src);
}

/* UTF-16 (null-terminated) to UTF-8 */
static void w2u(const WCHAR *w, char *out, size_t cap)
{
    size_t o = 0;
    for (; *w; w++) {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00);
            w++;
        }
        char b[4];
        int n;
        if (c < 0x80) { b[0] = (char)c; n = 1; }
        else if (c < 0x800) { b[0] = (char)(0xC0 | c >> 6); b[1] = (char)(0x80 | (c & 0x3F)); n = 2; }
        else if (c < 0x10000) { b[0] = (char)(0xE0 | c >> 12); b[1] = (char)(0x80 | ((c >> 6) & 0x3F)); b[2] = (char)(0x80 | (c & 0x3F)); n = 3; }
        else { b[0] = (char)(0xF0 | c >> 18); b[1] = (char)(0x80 | ((c >> 12) & 0x3F)); b[2] = (char)(0x80 | ((c >> 6) & 0x3F)); b[3] = (char)(0x80 | (c & 0x3F)); n = 4; }
        if (o + n >= cap) break;
        memcpy(out + o, b, n);
        o += n;
    }
    out[o] = 0;
}

/* UTF-8 to UTF-16, at most cap units with the terminator */
static void u2w(const char *s, WCHAR *out, size_t cap)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t o = 0;
    while (*p && o + 1 < cap) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 0x07) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 0x0F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000) {
            if (o + 2 >= cap) break;
            c -= 0x10000;
            out[o++] = (WCHAR)(0xD800 + (c >> 10));
            out[o++] = (WCHAR)(0xDC00 + (c & 0x3FF));
        } else
            out[o++] = (WCHAR)c;
    }
    out[o] = 0;
}

static int has_tab_or_newline(const char *s)
{
    return strpbrk(s, "\t\r\n") != NULL;
}

/* The text of the first <tag>...</tag> in xml, from the position from, with the five XML entities
 * undone; 0 when there is none. */
static int xml_tag(const char *from, const char *tag, char *out, size_t cap)
{
    char open[64], close[64];
    snprintf(open, sizeof open, "<%s>", tag);
    snprintf(close, sizeof close, "</%s>", tag);
    const char *b = strstr(from, open);
    if (!b) return 0;
    b += strlen(open);
    const char *e = strstr(b, close);
    if (!e) return 0;
    static const char *ent[][2] = { {"&amp;", "&"}, {"&lt;", "<"}, {"&gt;", ">"}, {"&quot;", "\""}, {"&apos;", "'"} };
    size_t o = 0;
    while (b < e && o + 1 < cap) {
        int done = 0;
        if (*b == '&')
            for (size_t i = 0; i < 5; i++)
                if (strncmp(b, ent[i][0], strlen(ent[i][0])) == 0) {
                    out[o++] = ent[i][1][0];
                    b += strlen(ent[i][0]);
                    done = 1;
                    break;
                }
        if (!done) out[o++] = *b++;
    }
    out[o] = 0;
    return 1;
}

/* ---- state file ---- */

static void state_path(char *out, size_t cap, const char *file)
{
    const char *dir = getenv("WINHOST_STATE");
    snprintf(out, cap, "%s/%s", (dir && *dir) ? dir : ".", file);
}

static int lock_state(void)
{
    char path[4096];
    state_path(path, sizeof path, "wlan.lock");
    int fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd >= 0) flock(fd, LOCK_EX);
    return fd;
}

static void unlock_state(int fd)
{
    if (fd >= 0) { flock(fd, LOCK_UN); close(fd); }
}

/* splits line at TABs into at most max fields */
static int split(char *line, char **f, int max)
{
    int n = 0;
    f[n++] = line;
    for (char *p = line; *p && n < max; p++)
        if (*p == '\t') { *p = 0; f[n++] = p + 1; }
    return n;
}

static void save_state(const state_t *st)
{
    char path[4096], tmp[4200];
    state_path(path, sizeof path, "wlan.txt");
    snprintf(tmp, sizeof tmp, "%s.%d", path, (int)getpid());
    FILE *f = fopen(tmp, "w");
    if (!f) return;
    fprintf(f, "interface\t%s\t%s\t%s\n", st->guid, st->mac, st->desc);
    for (int i = 0; i < st->nprofiles; i++) {
        const profile_t *p = &st->profiles[i];
        fprintf(f, "profile\t%s\t%s\t%s\t%s\t%s\t%s\n", p->name, p->ssid, p->type, p->auth, p->enc, p->key);
    }
    if (st->connected)
        fprintf(f, "connection\t%s\t%s\t%s\t%s\n", st->conn_profile, st->conn_ssid, st->conn_auth, st->conn_enc);
    fclose(f);
    rename(tmp, path);
}

static void load_state(state_t *st)
{
    char path[4096];
    char line[4 * TEXT_MAX + 256];
    memset(st, 0, sizeof *st);
    state_path(path, sizeof path, "wlan.txt");
    FILE *f = fopen(path, "r");
    if (!f) {
        copy(st->guid, sizeof st->guid, "{5C1E7B3A-2F4D-4E8B-9A61-0D3C8F2B7E14}");
        copy(st->mac, sizeof st->mac, "00:1B:2C:3D:4E:5F");
        copy(st->desc, sizeof st->desc, "Wireless Network Adapter");
        save_state(st);
        return;
    }
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *fl[8];
        int n = split(line, fl, 8);
        if (strcmp(fl[0], "interface") == 0 && n >= 4) {
            copy(st->guid, sizeof st->guid, fl[1]);
            copy(st->mac, sizeof st->mac, fl[2]);
            copy(st->desc, sizeof st->desc, fl[3]);
        } else if (strcmp(fl[0], "profile") == 0 && n >= 7 && st->nprofiles < MAX_PROFILES) {
            profile_t *p = &st->profiles[st->nprofiles++];
            copy(p->name, sizeof p->name, fl[1]);
            copy(p->ssid, sizeof p->ssid, fl[2]);
            copy(p->type, sizeof p->type, fl[3]);
            copy(p->auth, sizeof p->auth, fl[4]);
            copy(p->enc, sizeof p->enc, fl[5]);
            copy(p->key, sizeof p->key, fl[6]);
        } else if (strcmp(fl[0], "connection") == 0 && n >= 5) {
            st->connected = 1;
            copy(st->conn_profile, sizeof st->conn_profile, fl[1]);
            copy(st->conn_ssid, sizeof st->conn_ssid, fl[2]);
            copy(st->conn_auth, sizeof st->conn_auth, fl[3]);
            copy(st->conn_enc, sizeof st->conn_enc, fl[4]);
        }
    }
    fclose(f);
}

static void parse_guid(const char *s, GUID *g)
{
    unsigned int d1, d2, d3, b[8];
    memset(g, 0, sizeof *g);
    if (sscanf(s, "{%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x}", &d1, &d2, &d3,
               &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]) != 11)
        return;
    g->Data1 = d1;
    g->Data2 = (uint16_t)d2;
    g->Data3 = (uint16_t)d3;
    for (int i = 0; i < 8; i++) g->Data4[i] = (uint8_t)b[i];
}

static int find_profile(const state_t *st, const char *name)
{
    for (int i = 0; i < st->nprofiles; i++)
        if (strcmp(st->profiles[i].name, name) == 0) return i;
    return -1;
}

/* ---- the calls ---- */

/* Takes the lock and loads the state after checking, when given, the interface GUID. */
static uint32_t begin(const GUID *guid, state_t **st, int *lock)
{
    *st = malloc(sizeof **st);
    if (!*st) return ERROR_NOT_ENOUGH_MEMORY;
    *lock = lock_state();
    load_state(*st);
    if (guid) {
        GUID own;
        parse_guid((*st)->guid, &own);
        if (memcmp(&own, guid, sizeof own) != 0) {
            unlock_state(*lock);
            free(*st);
            return ERROR_INVALID_PARAMETER;
        }
    }
    return ERROR_SUCCESS;
}

static uint32_t end(state_t *st, int lock, int changed, uint32_t rc)
{
    if (changed) save_state(st);
    unlock_state(lock);
    free(st);
    return rc;
}

/* The handle carries nothing: every call works on the shared state file. */
static int client;

uint32_t WlanOpenHandle(uint32_t dwClientVersion, void *pReserved, uint32_t *pdwNegotiatedVersion, void **phClientHandle)
{
    *pdwNegotiatedVersion = dwClientVersion;
    *phClientHandle = &client;
    return ERROR_SUCCESS;
}

uint32_t WlanCloseHandle(void *hClientHandle, void *pReserved)
{
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *pMemory)
{
    free(pMemory);
}

uint32_t WlanEnumInterfaces(void *hClientHandle, void *pReserved, WLAN_INTERFACE_INFO_LIST **ppInterfaceList)
{
    state_t *st;
    int lock;
    if (!ppInterfaceList) return ERROR_INVALID_PARAMETER;
    uint32_t rc = begin(NULL, &st, &lock);
    if (rc) return rc;
    WLAN_INTERFACE_INFO_LIST *list = calloc(1, sizeof *list);
    if (!list) return end(st, lock, 0, ERROR_NOT_ENOUGH_MEMORY);
    list->dwNumberOfItems = 1;
    parse_guid(st->guid, &list->InterfaceInfo[0].InterfaceGuid);
    u2w(st->desc, list->InterfaceInfo[0].strInterfaceDescription, WLAN_MAX_NAME_LENGTH);
    list->InterfaceInfo[0].isState = st->connected ? state_connected : state_disconnected;
    *ppInterfaceList = list;
    return end(st, lock, 0, ERROR_SUCCESS);
}

static uint32_t auth_algorithm(const char *auth)
{
    if (strcmp(auth, "shared") == 0) return 2;
    if (strcmp(auth, "WPA") == 0) return 3;
    if (strcmp(auth, "WPAPSK") == 0) return 4;
    if (strcmp(auth, "WPA2") == 0) return 6;
    if (strcmp(auth, "WPA2PSK") == 0) return 7;
    return 1; /* open */
}

static uint32_t cipher_algorithm(const char *enc)
{
    if (strcmp(enc, "WEP") == 0) return 0x101;
    if (strcmp(enc, "TKIP") == 0) return 2;
    if (strcmp(enc, "AES") == 0) return 4;
    return 0; /* none */
}

static uint32_t bss_type(const char *type)
{
    return strcmp(type, "IBSS") == 0 ? bss_independent : bss_infrastructure;
}

uint32_t WlanQueryInterface(void *hClientHandle, const GUID *pInterfaceGuid, uint32_t OpCode, void *pReserved,
                            uint32_t *pdwDataSize, void **ppData, uint32_t *pWlanOpcodeValueType)
{
    state_t *st;
    int lock;
    if (!pInterfaceGuid || !pdwDataSize || !ppData) return ERROR_INVALID_PARAMETER;
    uint32_t rc = begin(pInterfaceGuid, &st, &lock);
    if (rc) return rc;
    if (pWlanOpcodeValueType) *pWlanOpcodeValueType = 0; /* wlan_opcode_value_type_query_only */
    if (OpCode == opcode_interface_state) {
        uint32_t *s = malloc(sizeof *s);
        if (!s) return end(st, lock, 0, ERROR_NOT_ENOUGH_MEMORY);
        *s = st->connected ? state_connected : state_disconnected;
        *pdwDataSize = sizeof *s;
        *ppData = s;
        return end(st, lock, 0, ERROR_SUCCESS);
    }
    if (OpCode == opcode_current_connection) {
        if (!st->connected) return end(st, lock, 0, ERROR_INVALID_STATE);
        WLAN_CONNECTION_ATTRIBUTES *a = calloc(1, sizeof *a);
        if (!a) return end(st, lock, 0, ERROR_NOT_ENOUGH_MEMORY);
        int i = find_profile(st, st->conn_profile);
        a->isState = state_connected;
        u2w(st->conn_profile, a->strProfileName, WLAN_MAX_NAME_LENGTH);
        size_t len = strlen(st->conn_ssid);
        if (len > 32) len = 32;
        a->wlanAssociationAttributes.dot11Ssid.uSSIDLength = (uint32_t)len;
        memcpy(a->wlanAssociationAttributes.dot11Ssid.ucSSID, st->conn_ssid, len);
        a->wlanAssociationAttributes.dot11BssType = bss_type(i >= 0 ? st->profiles[i].type : "ESS");
        a->wlanSecurityAttributes.dot11AuthAlgorithm = auth_algorithm(st->conn_auth);
        a->wlanSecurityAttributes.dot11CipherAlgorithm = cipher_algorithm(st->conn_enc);
        *pdwDataSize = sizeof *a;
        *ppData = a;
        return end(st, lock, 0, ERROR_SUCCESS);
    }
    return end(st, lock, 0, ERROR_NOT_SUPPORTED);
}

uint32_t WlanGetProfileList(void *hClientHandle, const GUID *pInterfaceGuid, void *pReserved, WLAN_PROFILE_INFO_LIST **ppProfileList)
{
    state_t *st;
    int lock;
    if (!pInterfaceGuid || !ppProfileList) return ERROR_INVALID_PARAMETER;
    uint32_t rc = begin(pInterfaceGuid, &st, &lock);
    if (rc) return rc;
    size_t n = st->nprofiles;
    WLAN_PROFILE_INFO_LIST *list = calloc(1, sizeof *list + (n > 1 ? n - 1 : 0) * sizeof(WLAN_PROFILE_INFO));
    if (!list) return end(st, lock, 0, ERROR_NOT_ENOUGH_MEMORY);
    list->dwNumberOfItems = (uint32_t)n;
    for (size_t i = 0; i < n; i++)
        u2w(st->profiles[i].name, list->ProfileInfo[i].strProfileName, WLAN_MAX_NAME_LENGTH);
    *ppProfileList = list;
    return end(st, lock, 0, ERROR_SUCCESS);
}

uint32_t WlanSetProfile(void *hClientHandle, const GUID *pInterfaceGuid, uint32_t dwFlags, const WCHAR *strProfileXml,
                        const WCHAR *strAllUserProfileSecurity, int32_t bOverwrite, void *pReserved, uint32_t *pdwReasonCode)
{
    state_t *st;
    int lock;
    if (!pInterfaceGuid || !strProfileXml || !pdwReasonCode) return ERROR_INVALID_PARAMETER;
    *pdwReasonCode = 0;

    size_t wlen = 0;
    while (strProfileXml[wlen]) wlen++;
    char *xml = malloc(wlen * 3 + 1);
    if (!xml) return ERROR_NOT_ENOUGH_MEMORY;
    w2u(strProfileXml, xml, wlen * 3 + 1);

    profile_t p;
    memset(&p, 0, sizeof p);
    const char *ssidConfig = strstr(xml, "<SSIDConfig>");
    int ok = ssidConfig
        && xml_tag(xml, "name", p.name, sizeof p.name)
        && xml_tag(ssidConfig, "name", p.ssid, sizeof p.ssid)
        && xml_tag(xml, "connectionType", p.type, sizeof p.type)
        && *p.name && *p.ssid
        && !has_tab_or_newline(p.name) && !has_tab_or_newline(p.ssid);
    if (!xml_tag(xml, "authentication", p.auth, sizeof p.auth)) copy(p.auth, sizeof p.auth, "open");
    if (!xml_tag(xml, "encryption", p.enc, sizeof p.enc)) copy(p.enc, sizeof p.enc, "none");
    xml_tag(xml, "keyMaterial", p.key, sizeof p.key);
    ok = ok && !has_tab_or_newline(p.auth) && !has_tab_or_newline(p.enc) && !has_tab_or_newline(p.key)
        && (strcmp(p.type, "ESS") == 0 || strcmp(p.type, "IBSS") == 0);
    free(xml);
    if (!ok) {
        *pdwReasonCode = WLAN_REASON_CODE_INVALID_PROFILE_SCHEMA;
        return ERROR_BAD_PROFILE;
    }

    uint32_t rc = begin(pInterfaceGuid, &st, &lock);
    if (rc) return rc;
    int i = find_profile(st, p.name);
    if (i >= 0) {
        if (!bOverwrite) return end(st, lock, 0, ERROR_ALREADY_EXISTS);
        st->profiles[i] = p;
    } else {
        if (st->nprofiles >= MAX_PROFILES) return end(st, lock, 0, ERROR_NOT_ENOUGH_MEMORY);
        st->profiles[st->nprofiles++] = p;
    }
    return end(st, lock, 1, ERROR_SUCCESS);
}

uint32_t WlanSetProfilePosition(void *hClientHandle, const GUID *pInterfaceGuid, const WCHAR *strProfileName,
                                uint32_t dwPosition, void *pReserved)
{
    state_t *st;
    int lock;
    char name[TEXT_MAX];
    if (!pInterfaceGuid || !strProfileName) return ERROR_INVALID_PARAMETER;
    w2u(strProfileName, name, sizeof name);
    uint32_t rc = begin(pInterfaceGuid, &st, &lock);
    if (rc) return rc;
    int i = find_profile(st, name);
    if (i < 0) return end(st, lock, 0, ERROR_NOT_FOUND);
    if (dwPosition >= (uint32_t)st->nprofiles) return end(st, lock, 0, ERROR_INVALID_PARAMETER);
    profile_t p = st->profiles[i];
    int to = (int)dwPosition;
    if (to < i)
        memmove(&st->profiles[to + 1], &st->profiles[to], (size_t)(i - to) * sizeof p);
    else if (to > i)
        memmove(&st->profiles[i], &st->profiles[i + 1], (size_t)(to - i) * sizeof p);
    st->profiles[to] = p;
    return end(st, lock, 1, ERROR_SUCCESS);
}

uint32_t WlanDeleteProfile(void *hClientHandle, const GUID *pInterfaceGuid, const WCHAR *strProfileName, void *pReserved)
{
    state_t *st;
    int lock;
    char name[TEXT_MAX];
    if (!pInterfaceGuid || !strProfileName) return ERROR_INVALID_PARAMETER;
    w2u(strProfileName, name, sizeof name);
    uint32_t rc = begin(pInterfaceGuid, &st, &lock);
    if (rc) return rc;
    int i = find_profile(st, name);
    if (i < 0) return end(st, lock, 0, ERROR_NOT_FOUND);
    memmove(&st->profiles[i], &st->profiles[i + 1], (size_t)(st->nprofiles - i - 1) * sizeof st->profiles[0]);
    st->nprofiles--;
    if (st->connected && strcmp(st->conn_profile, name) == 0)
        st->connected = 0;
    return end(st, lock, 1, ERROR_SUCCESS);
}

uint32_t WlanConnect(void *hClientHandle, const GUID *pInterfaceGuid, const WLAN_CONNECTION_PARAMETERS *pConnectionParameters, void *pReserved)
{
    state_t *st;
    int lock;
    char name[TEXT_MAX];
    if (!pInterfaceGuid || !pConnectionParameters || !pConnectionParameters->strProfile) return ERROR_INVALID_PARAMETER;
    w2u(pConnectionParameters->strProfile, name, sizeof name);
    uint32_t rc = begin(pInterfaceGuid, &st, &lock);
    if (rc) return rc;
    int i = find_profile(st, name);
    if (i < 0) return end(st, lock, 0, ERROR_NOT_FOUND);
    const profile_t *p = &st->profiles[i];
    st->connected = 1;
    copy(st->conn_profile, sizeof st->conn_profile, p->name);
    copy(st->conn_ssid, sizeof st->conn_ssid, p->ssid);
    copy(st->conn_auth, sizeof st->conn_auth, p->auth);
    copy(st->conn_enc, sizeof st->conn_enc, p->enc);
    return end(st, lock, 1, ERROR_SUCCESS);
}

uint32_t WlanScan(void *hClientHandle, const GUID *pInterfaceGuid, const DOT11_SSID *pDot11Ssid, const void *pIeData, void *pReserved)
{
    state_t *st;
    int lock;
    if (!pInterfaceGuid) return ERROR_INVALID_PARAMETER;
    uint32_t rc = begin(pInterfaceGuid, &st, &lock);
    if (rc) return rc;
    return end(st, lock, 0, ERROR_SUCCESS);
}
