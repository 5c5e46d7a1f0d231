/*
 * A stand-in for the user32 hook functions that MHook imports (SetWindowsHookEx,
 * UnhookWindowsHookEx, CallNextHookEx), so that its hooks run on Linux under Mono. It is not
 * user32: it holds one keyboard and one mouse procedure, and feeds them the key and button events
 * of the X server of $DISPLAY, read through the RECORD extension on a thread of its own. It only
 * observes: input that a procedure swallows still reaches X.
 */
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <X11/extensions/record.h>
#include <pthread.h>
#include <semaphore.h>
#include <stdint.h>

typedef intptr_t (*HOOKPROC)(int code, uintptr_t wParam, void *lParam);
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { int32_t x, y; uint32_t mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;

enum { WH_KEYBOARD_LL = 13, WH_MOUSE_LL = 14 };
static HOOKPROC volatile procs[2];
static Display *control, *recording;
static XRecordContext context;
static sem_t started;
static int active;

/* The Windows virtual-key code of a keysym, or 0 for a key that is not passed on. */
static uint32_t virtualKey(KeySym sym)
{
    if (sym >= XK_a && sym <= XK_z) return 'A' + (sym - XK_a);
    if (sym >= XK_0 && sym <= XK_9) return sym;
    if (sym >= XK_F1 && sym <= XK_F12) return 0x70 + (sym - XK_F1);
    if (sym >= XK_Left && sym <= XK_Down) return 0x25 + (sym - XK_Left);
    if (sym >= XK_Shift_L && sym <= XK_Control_R) return 0xA0 + (sym - XK_Shift_L);
    switch (sym)
    {
        case XK_Return: return 0x0D;
        case XK_Escape: return 0x1B;
        case XK_space: return 0x20;
        case XK_Tab: return 0x09;
        case XK_BackSpace: return 0x08;
        case XK_Delete: return 0x2E;
        case XK_Alt_L: return 0xA4;
        case XK_Alt_R: return 0xA5;
        case XK_Super_L: return 0x5B;
        case XK_Super_R: return 0x5C;
    }
    return 0;
}

static void onEvent(int type, int detail)
{
    HOOKPROC proc = procs[type <= KeyRelease ? 0 : 1];
    int down = type == KeyPress || type == ButtonPress;
    KBDLLHOOKSTRUCT key = { 0 };
    MSLLHOOKSTRUCT mouse = { 0 };
    uintptr_t message = 0;

    if (!proc)
        return;
    if (type <= KeyRelease)
    {
        key.vkCode = virtualKey(XkbKeycodeToKeysym(control, detail, 0, 0));
        if (key.vkCode)
            proc(0, down ? 0x100 : 0x101, &key);
        return;
    }
    switch (detail)
    {
        case 1: message = down ? 0x201 : 0x202; break;
        case 2: message = down ? 0x207 : 0x208; break;
        case 3: message = down ? 0x204 : 0x205; break;
        case 4: case 5: message = down ? 0x20A : 0; mouse.mouseData = (uint32_t)(detail == 4 ? 120 : -120) << 16; break;
        case 8: case 9: message = down ? 0x20B : 0x20C; mouse.mouseData = (uint32_t)(detail - 7) << 16; break;
    }
    if (message)
        proc(0, message, &mouse);
}

static void onReply(XPointer unused, XRecordInterceptData *data)
{
    if (data->category == XRecordStartOfData)
    {
        active = 1;
        sem_post(&started);
    }
    else if (data->category == XRecordFromServer)
        onEvent(data->data[0] & 0x7f, data->data[1]);
    XRecordFreeData(data);
}

static void *record(void *unused)
{
    if (!XRecordEnableContext(recording, context, onReply, NULL))
        sem_post(&started);
    return NULL;
}

/* Starts recording, once, and returns when the first reply has come. */
static void start(void)
{
    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range;
    pthread_t thread;

    if (!(control = XOpenDisplay(NULL)) || !(recording = XOpenDisplay(NULL)) || !(range = XRecordAllocRange()))
        return;
    range->device_events.first = KeyPress;
    range->device_events.last = ButtonRelease;
    context = XRecordCreateContext(control, 0, &clients, 1, &range, 1);
    XSync(control, False);
    sem_init(&started, 0, 0);
    if (context && !pthread_create(&thread, NULL, record, NULL))
        sem_wait(&started);
}

void *SetWindowsHookEx(int idHook, HOOKPROC proc, void *hMod, uint32_t threadId)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;

    if (idHook != WH_KEYBOARD_LL && idHook != WH_MOUSE_LL)
        return NULL;
    pthread_once(&once, start);
    if (!active)
        return NULL;
    procs[idHook - WH_KEYBOARD_LL] = proc;
    return (void *)(intptr_t)idHook;
}

int UnhookWindowsHookEx(void *hook)
{
    intptr_t idHook = (intptr_t)hook;

    if (idHook != WH_KEYBOARD_LL && idHook != WH_MOUSE_LL)
        return 0;
    procs[idHook - WH_KEYBOARD_LL] = NULL;
    return 1;
}

intptr_t CallNextHookEx(void *hook, int code, uintptr_t wParam, void *lParam)
{
    return 0;
}
