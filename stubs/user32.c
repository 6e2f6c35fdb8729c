/* Windows の user32.dll のスタンドイン。Mono は DllImport("user32.dll") で LD_LIBRARY_PATH の
 * libuser32.so を読む。RegisterHotKey はキー(英字・数字・F1〜F24)を X のルートウィンドウでグラブし、
 * 押されたら WM_HOTKEY を _SWF_PostMessageAtom の ClientMessage でウィンドウに送る。 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <pthread.h>

#define WM_HOTKEY 0x0312
#define MAX_HOTKEYS 16
#define MOD_MASKS (Mod1Mask | ControlMask | ShiftMask | Mod4Mask)

typedef struct { int used; Window hwnd; int id, modifiers, vk; KeyCode code; unsigned int state; } HotKey;

static Display *dpy;
static HotKey hotkeys[MAX_HOTKEYS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* キーが押されたら、登録したウィンドウに WM_HOTKEY を送る */
static void *read_events(void *arg)
{
    Atom post = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
    for (;;) {
        XEvent e;
        XNextEvent(dpy, &e);
        if (e.type != KeyPress)
            continue;
        pthread_mutex_lock(&lock);
        for (int i = 0; i < MAX_HOTKEYS; i++) {
            HotKey *k = &hotkeys[i];
            if (!k->used || k->code != e.xkey.keycode || k->state != (e.xkey.state & MOD_MASKS))
                continue;
            XEvent m = { 0 };
            m.xclient.type = ClientMessage;
            m.xclient.window = k->hwnd;
            m.xclient.message_type = post;
            m.xclient.format = 32;
            m.xclient.data.l[0] = k->hwnd;
            m.xclient.data.l[1] = WM_HOTKEY;
            m.xclient.data.l[2] = k->id;
            m.xclient.data.l[3] = (k->vk << 16) | k->modifiers;
            XSendEvent(dpy, k->hwnd, False, 0, &m);
            XFlush(dpy);
        }
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

int RegisterHotKey(void *hWnd, int id, unsigned int fsModifiers, unsigned int vk)
{
    KeySym sym = NoSymbol;
    if (vk >= 'A' && vk <= 'Z')
        sym = XK_a + (vk - 'A');
    else if (vk >= '0' && vk <= '9')
        sym = XK_0 + (vk - '0');
    else if (vk >= 0x70 && vk <= 0x87)
        sym = XK_F1 + (vk - 0x70);
    pthread_mutex_lock(&lock);
    if (!dpy && (dpy = XOpenDisplay(NULL))) {
        pthread_t thread;
        pthread_create(&thread, NULL, read_events, NULL);
    }
    KeyCode code = dpy && sym != NoSymbol ? XKeysymToKeycode(dpy, sym) : 0;
    int i = 0;
    while (i < MAX_HOTKEYS && hotkeys[i].used)
        i++;
    if (!code || i == MAX_HOTKEYS) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    unsigned int state = (fsModifiers & 1 ? Mod1Mask : 0) | (fsModifiers & 2 ? ControlMask : 0)
        | (fsModifiers & 4 ? ShiftMask : 0) | (fsModifiers & 8 ? Mod4Mask : 0);
    hotkeys[i] = (HotKey){ 1, (Window)hWnd, id, fsModifiers & 15, vk, code, state };
    XGrabKey(dpy, code, state, DefaultRootWindow(dpy), False, GrabModeAsync, GrabModeAsync);
    XSync(dpy, False);
    pthread_mutex_unlock(&lock);
    return 1;
}

int UnregisterHotKey(void *hWnd, int id)
{
    int done = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOTKEYS; i++) {
        HotKey *k = &hotkeys[i];
        if (k->used && k->hwnd == (Window)hWnd && k->id == id) {
            XUngrabKey(dpy, k->code, k->state, DefaultRootWindow(dpy));
            XFlush(dpy);
            k->used = 0;
            done = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return done;
}
