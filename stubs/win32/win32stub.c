/*
 * Stand-in for Windows: the user32, kernel32, ole32 and oleacc functions that
 * ObroVik.ToolbarControls.2005 imports, and those that the Office stand-in (stubs/Office) uses to
 * make and drive its windows, so that the library runs under Mono on Linux. It is not Windows:
 * it keeps a table of windows (handle, parent, owner, class, title, visibility, rectangle, thread,
 * window proc) and delivers a sent message by calling the thread's WH_CALLWNDPROC hooks and then
 * the window's proc. A handle it did not make (a Windows Forms window of Mono) is recorded when
 * it is first used. GetRunningObjectTable, CreateBindCtx and WindowFromAccessibleObject answer
 * failure: Mono on Linux hands no COM interface to native code, and no Visual Studio runs here.
 * Built with gcc into libwin32stub.so; ObroVik.ToolbarControls.2005.dll.config maps the four
 * Windows libraries to it. Strings are UTF-8, as Mono marshals CharSet.Auto off Windows.
 */
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef intptr_t HWND;
typedef intptr_t LRESULT;
typedef LRESULT (*WNDPROC)(HWND, uint32_t, intptr_t, intptr_t);
typedef int (*ENUMPROC)(HWND, intptr_t);
typedef LRESULT (*HOOKPROC)(int, intptr_t, intptr_t);
typedef struct { int x, y; } POINT;
typedef struct { intptr_t lParam; intptr_t wParam; uint32_t message; HWND hwnd; } CWPSTRUCT;

#define WM_DESTROY 0x0002
#define WM_SIZE 0x0005
#define WM_ACTIVATE 0x0006
#define WM_SETFOCUS 0x0007
#define WM_KILLFOCUS 0x0008
#define WM_SHOWWINDOW 0x0018
#define WS_CHILD 0x40000000
#define WS_VISIBLE 0x10000000
#define GWL_WNDPROC (-4)
#define GW_OWNER 4
#define GW_CHILD 5
#define WH_CALLWNDPROC 4
#define E_FAIL ((int)0x80004005)
/* Handles made here start above every X11 resource id, so they never meet a Mono window. */
#define FIRST_HANDLE 0x40000010
#define MAX_WINDOWS 4096
#define MAX_HOOKS 64
#define MAX_MESSAGES 256

typedef struct
{
	HWND hwnd, parent, owner;
	char className[64], title[260];
	int visible, x, y, width, height;
	uint32_t thread;
	WNDPROC proc;
} Window;

typedef struct { int id; HOOKPROC proc; uint32_t thread; int alive; } Hook;

static Window windows[MAX_WINDOWS];
static Hook hooks[MAX_HOOKS];
static int hookCount;
static char messages[MAX_MESSAGES][128];
static int messageCount;
static HWND nextHandle = FIRST_HANDLE, active, focus, locked;

uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

HWND SetFocus(HWND hwnd);

/* A window that is activated takes the focus, unless its proc handles WM_ACTIVATE itself. */
LRESULT DefWindowProc(HWND hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	if (msg == WM_ACTIVATE && (wParam & 0xFFFF) != 0)
		SetFocus(hwnd);
	return 0;
}

static Window *Find(HWND hwnd)
{
	for (int i = 0; i < MAX_WINDOWS; i++)
		if (hwnd != 0 && windows[i].hwnd == hwnd)
			return &windows[i];
	return NULL;
}

static Window *NewEntry(HWND hwnd)
{
	for (int i = 0; i < MAX_WINDOWS; i++)
		if (windows[i].hwnd == 0)
		{
			memset(&windows[i], 0, sizeof(Window));
			windows[i].hwnd = hwnd;
			windows[i].thread = GetCurrentThreadId();
			return &windows[i];
		}
	return NULL;
}

/* A window of the table; a handle that was never made here is recorded on first use. */
static Window *Get(HWND hwnd)
{
	Window *w = Find(hwnd);
	if (w == NULL && hwnd != 0 && (hwnd < FIRST_HANDLE || hwnd >= nextHandle))
		w = NewEntry(hwnd);
	return w;
}

static void CopyText(char *buffer, int size, const char *text)
{
	if (size <= 0)
		return;
	strncpy(buffer, text ? text : "", size - 1);
	buffer[size - 1] = 0;
}

HWND CreateWindowEx(uint32_t exStyle, const char *className, const char *title, uint32_t style,
	int x, int y, int width, int height, HWND parent, intptr_t menu, intptr_t instance, intptr_t param)
{
	Window *w = NewEntry(nextHandle);
	if (w == NULL)
		return 0;
	nextHandle += 0x10;
	CopyText(w->className, sizeof(w->className), className);
	CopyText(w->title, sizeof(w->title), title);
	if (style & WS_CHILD)
		w->parent = parent;
	else
		w->owner = parent;
	w->visible = (style & WS_VISIBLE) != 0;
	w->x = x; w->y = y; w->width = width; w->height = height;
	w->proc = DefWindowProc;
	return w->hwnd;
}

/* Sends a message as Windows does within one thread: the hooks see it, then the window's proc. */
LRESULT SendMessage(HWND hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	uint32_t thread = GetCurrentThreadId();
	CWPSTRUCT cwp = { lParam, wParam, msg, hwnd };
	for (int i = hookCount - 1; i >= 0; i--)
		if (hooks[i].alive && hooks[i].id == WH_CALLWNDPROC && hooks[i].thread == thread)
		{
			hooks[i].proc(0, 0, (intptr_t)&cwp);
			break;
		}
	Window *w = Get(hwnd);
	if (w == NULL || w->proc == NULL)
		return 0;
	return w->proc(hwnd, msg, wParam, lParam);
}

LRESULT CallWindowProc(WNDPROC proc, HWND hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	return proc ? proc(hwnd, msg, wParam, lParam) : 0;
}

intptr_t GetWindowLong(HWND hwnd, int index)
{
	Window *w = Get(hwnd);
	return (w != NULL && index == GWL_WNDPROC) ? (intptr_t)w->proc : 0;
}

intptr_t SetWindowLong(HWND hwnd, int index, intptr_t value)
{
	Window *w = Get(hwnd);
	if (w == NULL || index != GWL_WNDPROC)
		return 0;
	intptr_t old = (intptr_t)w->proc;
	w->proc = (WNDPROC)value;
	return old;
}

intptr_t SetWindowsHookEx(int id, HOOKPROC proc, intptr_t module, uint32_t thread)
{
	if (hookCount == MAX_HOOKS)
		return 0;
	hooks[hookCount] = (Hook){ id, proc, thread ? thread : GetCurrentThreadId(), 1 };
	return ++hookCount;
}

int UnhookWindowsHookEx(intptr_t hook)
{
	if (hook < 1 || hook > hookCount || !hooks[hook - 1].alive)
		return 0;
	hooks[hook - 1].alive = 0;
	return 1;
}

/* Passes the message on to the next older hook of the same kind and thread. */
LRESULT CallNextHookEx(intptr_t hook, int code, intptr_t wParam, intptr_t lParam)
{
	for (int i = (int)hook - 2; i >= 0 && hook <= hookCount; i--)
		if (hooks[i].alive && hooks[i].id == hooks[hook - 1].id && hooks[i].thread == hooks[hook - 1].thread)
			return hooks[i].proc(code, wParam, lParam);
	return 0;
}

unsigned int RegisterWindowMessage(const char *name)
{
	for (int i = 0; i < messageCount; i++)
		if (strcmp(messages[i], name) == 0)
			return 0xC000 + i;
	if (messageCount == MAX_MESSAGES)
		return 0;
	CopyText(messages[messageCount], sizeof(messages[0]), name);
	return 0xC000 + messageCount++;
}

HWND GetParent(HWND hwnd)
{
	Window *w = Get(hwnd);
	return w ? w->parent : 0;
}

HWND SetParent(HWND child, HWND parent)
{
	Window *w = Get(child);
	if (w == NULL)
		return 0;
	HWND old = w->parent;
	w->parent = parent;
	return old;
}

int IsChild(HWND parent, HWND hwnd)
{
	for (HWND h = GetParent(hwnd); h != 0; h = GetParent(h))
		if (h == parent)
			return 1;
	return 0;
}

HWND GetWindow(HWND hwnd, unsigned int command)
{
	Window *w = Get(hwnd);
	if (w != NULL && command == GW_OWNER)
		return w->owner;
	for (int i = 0; w != NULL && command == GW_CHILD && i < MAX_WINDOWS; i++)
		if (windows[i].hwnd != 0 && windows[i].parent == hwnd)
			return windows[i].hwnd;
	return 0;
}

int IsWindowVisible(HWND hwnd)
{
	for (Window *w = Get(hwnd); w != NULL; w = Find(w->parent))
		if (!w->visible)
			return 0;
		else if (w->parent == 0)
			return 1;
	return 0;
}

int GetClassName(HWND hwnd, char *buffer, int size)
{
	Window *w = Get(hwnd);
	CopyText(buffer, size, w ? w->className : "");
	return (int)strlen(buffer);
}

int GetWindowText(HWND hwnd, char *buffer, int size)
{
	Window *w = Get(hwnd);
	CopyText(buffer, size, w ? w->title : "");
	return (int)strlen(buffer);
}

uint32_t GetWindowThreadProcessId(HWND hwnd, uint32_t *processId)
{
	Window *w = Get(hwnd);
	if (processId != NULL)
		*processId = w ? (uint32_t)getpid() : 0;
	return w ? w->thread : 0;
}

/* Calls back for each child of parent and, as Windows does, for each of their descendants. */
static int EnumDescendants(HWND parent, ENUMPROC proc, intptr_t lParam)
{
	for (int i = 0; i < MAX_WINDOWS; i++)
	{
		HWND hwnd = windows[i].hwnd;
		if (hwnd != 0 && windows[i].parent == parent)
			if (!proc(hwnd, lParam) || !EnumDescendants(hwnd, proc, lParam))
				return 0;
	}
	return 1;
}

static int EnumTopLevel(uint32_t thread, ENUMPROC proc, intptr_t lParam)
{
	for (int i = 0; i < MAX_WINDOWS; i++)
		if (windows[i].hwnd != 0 && windows[i].parent == 0 && (thread == 0 || windows[i].thread == thread))
			if (!proc(windows[i].hwnd, lParam))
				return 0;
	return 1;
}

int EnumChildWindows(HWND parent, ENUMPROC proc, intptr_t lParam)
{
	return parent ? EnumDescendants(parent, proc, lParam) : EnumTopLevel(0, proc, lParam);
}

int EnumThreadWindows(uint32_t thread, ENUMPROC proc, intptr_t lParam) { return EnumTopLevel(thread, proc, lParam); }

int EnumWindows(ENUMPROC proc, intptr_t lParam) { return EnumTopLevel(0, proc, lParam); }

/* WM_SHOWWINDOW goes out before the visibility changes, as on Windows. */
int ShowWindow(HWND hwnd, int command)
{
	Window *w = Get(hwnd);
	if (w == NULL)
		return 0;
	int was = w->visible, now = command != 0;
	if (was != now)
		SendMessage(hwnd, WM_SHOWWINDOW, now, 0);
	if ((w = Find(hwnd)) != NULL)
		w->visible = now;
	return was;
}

int MoveWindow(HWND hwnd, int x, int y, int width, int height, int repaint)
{
	Window *w = Get(hwnd);
	if (w == NULL)
		return 0;
	int sized = w->width != width || w->height != height;
	w->x = x; w->y = y; w->width = width; w->height = height;
	if (sized)
		SendMessage(hwnd, WM_SIZE, 0, (intptr_t)((height << 16) | (width & 0xFFFF)));
	return 1;
}

/* The screen position of a window's client area, which here is the whole window. */
static POINT Origin(HWND hwnd)
{
	POINT origin = { 0, 0 };
	for (Window *w = Get(hwnd); w != NULL; w = Find(w->parent))
	{
		origin.x += w->x;
		origin.y += w->y;
	}
	return origin;
}

int ScreenToClient(HWND hwnd, POINT *point)
{
	POINT origin = Origin(hwnd);
	point->x -= origin.x;
	point->y -= origin.y;
	return Get(hwnd) != NULL;
}

int ClientToScreen(HWND hwnd, POINT *point)
{
	POINT origin = Origin(hwnd);
	point->x += origin.x;
	point->y += origin.y;
	return Get(hwnd) != NULL;
}

HWND GetActiveWindow(void) { return active; }

HWND GetForegroundWindow(void) { return active; }

HWND SetActiveWindow(HWND hwnd)
{
	HWND old = active;
	if (hwnd == old)
		return old;
	active = hwnd;
	if (old != 0)
		SendMessage(old, WM_ACTIVATE, 0, hwnd);
	if (hwnd != 0)
		SendMessage(hwnd, WM_ACTIVATE, 1, old);
	return old;
}

HWND GetFocus(void) { return focus; }

HWND SetFocus(HWND hwnd)
{
	HWND old = focus;
	if (hwnd == old)
		return old;
	if (old != 0)
		SendMessage(old, WM_KILLFOCUS, hwnd, 0);
	focus = hwnd;
	if (hwnd != 0)
		SendMessage(hwnd, WM_SETFOCUS, old, 0);
	return old;
}

int LockWindowUpdate(HWND hwnd)
{
	if (hwnd != 0 && locked != 0 && locked != hwnd)
		return 0;
	locked = hwnd;
	return 1;
}

/* WM_DESTROY goes to the window, then to its descendants, which go with it. */
int DestroyWindow(HWND hwnd)
{
	if (Find(hwnd) == NULL)
		return 0;
	SendMessage(hwnd, WM_DESTROY, 0, 0);
	for (int i = 0; i < MAX_WINDOWS; i++)
		if (windows[i].hwnd != 0 && windows[i].parent == hwnd)
			DestroyWindow(windows[i].hwnd);
	Window *w = Find(hwnd);
	if (w != NULL)
		w->hwnd = 0;
	if (active == hwnd)
		active = 0;
	if (focus == hwnd)
		focus = 0;
	return 1;
}

int GetRunningObjectTable(int reserved, void **table)
{
	*table = NULL;
	return E_FAIL;
}

int CreateBindCtx(int reserved, void **context)
{
	*context = NULL;
	return E_FAIL;
}

int WindowFromAccessibleObject(void *accessible, HWND *hwnd) { return E_FAIL; }
