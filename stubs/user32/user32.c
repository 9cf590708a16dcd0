/*
 * Plain stand-in for Windows' display configuration (user32), so that SolvaVex's display code
 * runs on Linux under Mono, which finds user32.dll as libuser32.so beside the assembly.
 * It exports the functions WinApiDisplayFunctions declares, with Windows' structure layouts
 * (UTF-16 strings, 32-bit LONG and DWORD), over a machine described in the text file named by
 * the environment variable SOLVAVEX_DISPLAYS. One display a line, fields split by '|':
 *
 *   GDI name|monitor device path|friendly name|output technology|preferred WxH|
 *   modes WxH,WxH,...|current WxH|x,y|orientation (0-3)
 *
 * The current size is as Windows reports it (swapped for 90 and 270 degrees); 0x0 means the
 * display is off. Lines starting with '#' are comments. Changes are written back to the file.
 * Build: gcc -shared -fPIC -o libuser32.so user32.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;

#define ERROR_SUCCESS 0
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADPARAM (-5)
#define ENUM_CURRENT_SETTINGS 0xFFFFFFFFu
#define ENUM_REGISTRY_SETTINGS 0xFFFFFFFEu
#define EDD_GET_DEVICE_INTERFACE_NAME 0x1u
#define DM_POSITION 0x20u
#define DM_DISPLAYORIENTATION 0x80u
#define DM_PELSWIDTH 0x80000u
#define DM_PELSHEIGHT 0x100000u
#define CDS_NORESET 0x10000000u
#define SDC_TOPOLOGY_INTERNAL 0x1u
#define SDC_APPLY 0x80u
#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x1u
#define DISPLAYCONFIG_PATH_ACTIVE 0x1u
#define DISPLAYCONFIG_PATH_MODE_IDX_INVALID 0xFFFFFFFFu
#define DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE 1u

typedef struct { uint32_t LowPart; int32_t HighPart; } LUID;
typedef struct { int32_t x, y; } POINTL;

typedef struct {
    uint32_t cb;
    WCHAR DeviceName[32];
    WCHAR DeviceString[128];
    uint32_t StateFlags;
    WCHAR DeviceID[128];
    WCHAR DeviceKey[128];
} DISPLAY_DEVICEW;

typedef struct {
    WCHAR dmDeviceName[32];
    uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    uint32_t dmFields;
    POINTL dmPosition;
    uint32_t dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    WCHAR dmFormName[32];
    uint16_t dmLogPixels;
    uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    uint32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    uint32_t dmPanningWidth, dmPanningHeight;
} DEVMODEW;

typedef struct { uint32_t Numerator, Denominator; } RATIONAL;

typedef struct {
    uint64_t pixelRate;
    RATIONAL hSyncFreq, vSyncFreq;
    uint32_t activeCx, activeCy, totalCx, totalCy;
    uint32_t videoStandard, scanLineOrdering;
} VIDEO_SIGNAL_INFO;

typedef struct {
    struct { LUID adapterId; uint32_t id, modeInfoIdx, statusFlags; } sourceInfo;
    struct {
        LUID adapterId;
        uint32_t id, modeInfoIdx, outputTechnology, rotation, scaling;
        RATIONAL refreshRate;
        uint32_t scanLineOrdering;
        int32_t targetAvailable;
        uint32_t statusFlags;
    } targetInfo;
    uint32_t flags;
} PATH_INFO;

typedef struct {
    uint32_t infoType, id;
    LUID adapterId;
    union {
        VIDEO_SIGNAL_INFO targetMode;
        struct { uint32_t width, height, pixelFormat; POINTL position; } sourceMode;
    } mode;
} MODE_INFO;

typedef struct { uint32_t type, size; LUID adapterId; uint32_t id; } HEADER;
typedef struct { HEADER header; WCHAR viewGdiDeviceName[32]; } SOURCE_DEVICE_NAME;
typedef struct {
    HEADER header;
    uint32_t flags, outputTechnology;
    uint16_t edidManufactureId, edidProductCodeId;
    uint32_t connectorInstance;
    WCHAR monitorFriendlyDeviceName[64];
    WCHAR monitorDevicePath[128];
} TARGET_DEVICE_NAME;
typedef struct { HEADER header; uint32_t width, height; VIDEO_SIGNAL_INFO targetMode; } TARGET_PREFERRED_MODE;

#define MAX_DISPLAYS 16
#define MAX_MODES 32

typedef struct {
    char gdi[32], path[128], friendly[64];
    uint32_t technology;
    int preferred_w, preferred_h;
    int mode_count, mode_w[MAX_MODES], mode_h[MAX_MODES];
    int w, h, x, y, orientation;
} display_t;

/* A change staged with CDS_NORESET, kept until a null-device call applies it. */
typedef struct {
    char gdi[32];
    uint32_t fields;
    int w, h, x, y, orientation;
} staged_t;

static display_t displays[MAX_DISPLAYS];
static int display_count;
static staged_t staged[MAX_DISPLAYS];
static int staged_count;

static const char *machine_file(void) { return getenv("SOLVAVEX_DISPLAYS"); }

static void load(void)
{
    char line[1024];
    FILE *file = machine_file() ? fopen(machine_file(), "r") : NULL;
    display_count = 0;
    if (!file)
        return;
    while (display_count < MAX_DISPLAYS && fgets(line, sizeof line, file)) {
        char *field[9];
        int n = 0;
        char *p = line;
        display_t *d = &displays[display_count];
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '#' || line[0] == 0)
            continue;
        field[n++] = p;
        while (n < 9 && (p = strchr(p, '|'))) {
            *p++ = 0;
            field[n++] = p;
        }
        if (n < 9)
            continue;
        memset(d, 0, sizeof *d);
        snprintf(d->gdi, sizeof d->gdi, "%s", field[0]);
        snprintf(d->path, sizeof d->path, "%s", field[1]);
        snprintf(d->friendly, sizeof d->friendly, "%s", field[2]);
        d->technology = (uint32_t)strtoul(field[3], NULL, 0);
        sscanf(field[4], "%dx%d", &d->preferred_w, &d->preferred_h);
        for (p = strtok(field[5], ","); p && d->mode_count < MAX_MODES; p = strtok(NULL, ","))
            if (sscanf(p, "%dx%d", &d->mode_w[d->mode_count], &d->mode_h[d->mode_count]) == 2)
                d->mode_count++;
        sscanf(field[6], "%dx%d", &d->w, &d->h);
        sscanf(field[7], "%d,%d", &d->x, &d->y);
        d->orientation = atoi(field[8]);
        display_count++;
    }
    fclose(file);
}

static void save(void)
{
    FILE *file = machine_file() ? fopen(machine_file(), "w") : NULL;
    if (!file)
        return;
    for (int i = 0; i < display_count; i++) {
        display_t *d = &displays[i];
        fprintf(file, "%s|%s|%s|%u|%dx%d|", d->gdi, d->path, d->friendly, d->technology, d->preferred_w, d->preferred_h);
        for (int m = 0; m < d->mode_count; m++)
            fprintf(file, "%s%dx%d", m ? "," : "", d->mode_w[m], d->mode_h[m]);
        fprintf(file, "|%dx%d|%d,%d|%d\n", d->w, d->h, d->x, d->y, d->orientation);
    }
    fclose(file);
}

static void to_wide(WCHAR *out, size_t size, const char *in)
{
    size_t i = 0;
    for (; in[i] && i + 1 < size; i++)
        out[i] = (unsigned char)in[i];
    out[i] = 0;
}

static int wide_equals(const WCHAR *wide, const char *text)
{
    for (; *text; wide++, text++)
        if (*wide != (unsigned char)*text)
            return 0;
    return *wide == 0;
}

static display_t *find_display(const WCHAR *name)
{
    for (int i = 0; name && i < display_count; i++)
        if (wide_equals(name, displays[i].gdi))
            return &displays[i];
    return NULL;
}

static int is_on(const display_t *d) { return d->w != 0 || d->h != 0; }

/* Windows' internal panels: the internal, LVDS and embedded DisplayPort and UDI outputs. */
static int is_internal(const display_t *d)
{
    return d->technology == 0x80000000u || d->technology == 6 || d->technology == 11 || d->technology == 13;
}

static void fill_devmode(DEVMODEW *dm, const display_t *d, int w, int h)
{
    memset(dm, 0, sizeof *dm);
    to_wide(dm->dmDeviceName, 32, d->gdi);
    dm->dmSize = sizeof *dm;
    dm->dmFields = DM_POSITION | DM_DISPLAYORIENTATION | DM_PELSWIDTH | DM_PELSHEIGHT;
    dm->dmPosition.x = d->x;
    dm->dmPosition.y = d->y;
    dm->dmDisplayOrientation = (uint32_t)d->orientation;
    dm->dmBitsPerPel = 32;
    dm->dmPelsWidth = (uint32_t)w;
    dm->dmPelsHeight = (uint32_t)h;
    dm->dmDisplayFrequency = 60;
}

int EnumDisplayDevicesW(const WCHAR *device, uint32_t index, DISPLAY_DEVICEW *dd, uint32_t flags)
{
    load();
    if (!device) {
        if (index >= (uint32_t)display_count)
            return 0;
        memset(dd->DeviceName, 0, sizeof dd->DeviceName);
        to_wide(dd->DeviceName, 32, displays[index].gdi);
        to_wide(dd->DeviceString, 128, "Stand-in display adapter");
        dd->StateFlags = is_on(&displays[index]) ? DISPLAY_DEVICE_ATTACHED_TO_DESKTOP : 0;
        return 1;
    }

    /* An adapter output has one monitor, index 0. */
    display_t *d = find_display(device);
    if (!d || index != 0)
        return 0;
    char monitor_name[48];
    snprintf(monitor_name, sizeof monitor_name, "%s\\Monitor0", d->gdi);
    to_wide(dd->DeviceName, 32, monitor_name);
    to_wide(dd->DeviceString, 128, d->friendly);
    to_wide(dd->DeviceID, 128, (flags & EDD_GET_DEVICE_INTERFACE_NAME) ? d->path : "MONITOR\\Default_Monitor");
    dd->StateFlags = is_on(d) ? DISPLAY_DEVICE_ATTACHED_TO_DESKTOP : 0;
    return 1;
}

int EnumDisplaySettingsW(const WCHAR *name, uint32_t mode_num, DEVMODEW *dm)
{
    load();
    display_t *d = find_display(name);
    /* As Windows asks, the caller sets dmSize to say how much of the structure it has. */
    if (!d || dm->dmSize < sizeof *dm)
        return 0;
    /* The registry copy is not kept apart: it is the current mode. */
    if (mode_num == ENUM_CURRENT_SETTINGS || mode_num == ENUM_REGISTRY_SETTINGS) {
        fill_devmode(dm, d, d->w, d->h);
        return 1;
    }
    if (mode_num >= (uint32_t)d->mode_count)
        return 0;
    /* Modes are listed in the display's current orientation. */
    int rotated = d->orientation == 1 || d->orientation == 3;
    fill_devmode(dm, d, rotated ? d->mode_h[mode_num] : d->mode_w[mode_num], rotated ? d->mode_w[mode_num] : d->mode_h[mode_num]);
    return 1;
}

static void apply(display_t *d, const staged_t *s)
{
    if (s->fields & DM_PELSWIDTH)
        d->w = s->w;
    if (s->fields & DM_PELSHEIGHT)
        d->h = s->h;
    if (s->fields & DM_POSITION) {
        d->x = s->x;
        d->y = s->y;
    }
    if (s->fields & DM_DISPLAYORIENTATION)
        d->orientation = s->orientation;
}

static void apply_staged(void)
{
    for (int i = 0; i < staged_count; i++)
        for (int j = 0; j < display_count; j++)
            if (strcmp(staged[i].gdi, displays[j].gdi) == 0)
                apply(&displays[j], &staged[i]);
    staged_count = 0;
    save();
}

int32_t ChangeDisplaySettingsExW(const WCHAR *name, const DEVMODEW *dm, void *hwnd, uint32_t flags, void *param)
{
    load();
    if (!name && !dm) {
        apply_staged();
        return DISP_CHANGE_SUCCESSFUL;
    }

    display_t *d = find_display(name);
    if (!d || !dm)
        return DISP_CHANGE_BADPARAM;

    staged_t change = { "", dm->dmFields, (int)dm->dmPelsWidth, (int)dm->dmPelsHeight,
                        dm->dmPosition.x, dm->dmPosition.y, (int)dm->dmDisplayOrientation };
    snprintf(change.gdi, sizeof change.gdi, "%s", d->gdi);
    if (flags & CDS_NORESET) {
        if (staged_count < MAX_DISPLAYS)
            staged[staged_count++] = change;
    } else {
        apply(d, &change);
        save();
    }
    return DISP_CHANGE_SUCCESSFUL;
}

static uint32_t active_count(void)
{
    uint32_t count = 0;
    for (int i = 0; i < display_count; i++)
        count += is_on(&displays[i]) ? 1 : 0;
    return count;
}

int32_t GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *path_count, uint32_t *mode_count)
{
    load();
    *path_count = (uint32_t)display_count;
    *mode_count = active_count();
    return ERROR_SUCCESS;
}

/* One path a display, source and target sharing its index; active displays get a source mode. */
int32_t QueryDisplayConfig(uint32_t flags, uint32_t *path_count, PATH_INFO *paths, uint32_t *mode_count, MODE_INFO *modes, void *topology)
{
    load();
    if (*path_count < (uint32_t)display_count || *mode_count < active_count())
        return ERROR_INSUFFICIENT_BUFFER;

    uint32_t mode = 0;
    for (int i = 0; i < display_count; i++) {
        display_t *d = &displays[i];
        PATH_INFO *p = &paths[i];
        memset(p, 0, sizeof *p);
        p->sourceInfo.adapterId.LowPart = 1;
        p->sourceInfo.id = (uint32_t)i;
        p->sourceInfo.modeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
        p->targetInfo.adapterId.LowPart = 1;
        p->targetInfo.id = (uint32_t)i;
        p->targetInfo.modeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
        p->targetInfo.outputTechnology = d->technology;
        p->targetInfo.rotation = (uint32_t)d->orientation + 1;
        p->targetInfo.targetAvailable = 1;
        if (is_on(d)) {
            MODE_INFO *m = &modes[mode];
            memset(m, 0, sizeof *m);
            m->infoType = DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE;
            m->id = (uint32_t)i;
            m->adapterId.LowPart = 1;
            m->mode.sourceMode.width = (uint32_t)d->w;
            m->mode.sourceMode.height = (uint32_t)d->h;
            m->mode.sourceMode.position.x = d->x;
            m->mode.sourceMode.position.y = d->y;
            p->sourceInfo.modeInfoIdx = mode++;
            p->flags = DISPLAYCONFIG_PATH_ACTIVE;
        }
    }
    *path_count = (uint32_t)display_count;
    *mode_count = mode;
    return ERROR_SUCCESS;
}

int32_t DisplayConfigGetDeviceInfo(HEADER *header)
{
    load();
    if (header->id >= (uint32_t)display_count)
        return ERROR_INVALID_PARAMETER;
    display_t *d = &displays[header->id];

    switch (header->type) {
    case 1:
        if (header->size < sizeof(SOURCE_DEVICE_NAME))
            return ERROR_INVALID_PARAMETER;
        to_wide(((SOURCE_DEVICE_NAME *)header)->viewGdiDeviceName, 32, d->gdi);
        return ERROR_SUCCESS;
    case 2: {
        if (header->size < sizeof(TARGET_DEVICE_NAME))
            return ERROR_INVALID_PARAMETER;
        TARGET_DEVICE_NAME *target = (TARGET_DEVICE_NAME *)header;
        target->flags = 1;
        target->outputTechnology = d->technology;
        target->connectorInstance = 0;
        to_wide(target->monitorFriendlyDeviceName, 64, d->friendly);
        to_wide(target->monitorDevicePath, 128, d->path);
        return ERROR_SUCCESS;
    }
    case 3: {
        if (header->size < sizeof(TARGET_PREFERRED_MODE))
            return ERROR_INVALID_PARAMETER;
        TARGET_PREFERRED_MODE *preferred = (TARGET_PREFERRED_MODE *)header;
        memset(&preferred->targetMode, 0, sizeof preferred->targetMode);
        preferred->width = (uint32_t)d->preferred_w;
        preferred->height = (uint32_t)d->preferred_h;
        preferred->targetMode.activeCx = preferred->width;
        preferred->targetMode.activeCy = preferred->height;
        return ERROR_SUCCESS;
    }
    default:
        return ERROR_INVALID_PARAMETER;
    }
}

/* Only the internal topology is known: every display but the internal panels is turned off. */
int32_t SetDisplayConfig(uint32_t path_count, void *paths, uint32_t mode_count, void *modes, uint32_t flags)
{
    load();
    if (!(flags & SDC_TOPOLOGY_INTERNAL) || !(flags & SDC_APPLY))
        return ERROR_NOT_SUPPORTED;
    for (int i = 0; i < display_count; i++)
        if (!is_internal(&displays[i]))
            displays[i].w = displays[i].h = 0;
    save();
    return ERROR_SUCCESS;
}
