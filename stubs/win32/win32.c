/* Stand-in for the Windows API that src/Native.cs imports from user32, dwmapi, shell32 and shcore.
 * The build copies it into the output folder under the names Mono probes for (libuser32.dll.so, ...).
 * Plain answers, as on a desktop with no window manager: no window is zoomed or iconic, every monitor is
 * at 96 dpi, frame metrics are Windows' defaults scaled to the dpi asked, GetMonitorInfo fails (so the
 * caller's own fallback runs), no auto-hide bar is found, SendMessage delivers nothing, and the rest
 * succeed doing nothing. */
#include <stdint.h>

typedef int BOOL;
typedef void *HANDLE;
typedef struct { int x, y; } POINT;

enum { SM_CXFRAME = 32, SM_CYFRAME = 33, SM_CXPADDEDBORDER = 92 };

/* user32 */
int GetSystemMetricsForDpi(int index, unsigned dpi)
{
    int at96 = (index == SM_CXFRAME || index == SM_CYFRAME || index == SM_CXPADDEDBORDER) ? 4 : 0;
    return (int)((at96 * (long)dpi + 48) / 96);
}
unsigned GetDpiForWindow(HANDLE hwnd) { return 96; }
BOOL IsZoomed(HANDLE hwnd) { return 0; }
BOOL IsIconic(HANDLE hwnd) { return 0; }
BOOL IsWindow(HANDLE hwnd) { return hwnd != 0; }
BOOL ShowWindow(HANDLE hwnd, int cmd) { return 1; }
BOOL SetForegroundWindow(HANDLE hwnd) { return 1; }
BOOL AllowSetForegroundWindow(int pid) { return 1; }
unsigned GetWindowThreadProcessId(HANDLE hwnd, int *pid) { *pid = 0; return 0; }
BOOL SetWindowPos(HANDLE hwnd, HANDLE after, int x, int y, int cx, int cy, unsigned flags) { return 1; }
BOOL TrackMouseEvent(void *tme) { return 1; }
BOOL SetLayeredWindowAttributes(HANDLE hwnd, unsigned key, unsigned char alpha, unsigned flags) { return 1; }
intptr_t SendMessage(HANDLE hwnd, int msg, intptr_t wparam, void *lparam) { return 0; }
HANDLE MonitorFromPoint(POINT pt, unsigned flags) { return (HANDLE)1; }
HANDLE MonitorFromWindow(HANDLE hwnd, unsigned flags) { return (HANDLE)1; }
BOOL GetMonitorInfo(HANDLE monitor, void *info) { return 0; }

/* shcore */
int GetDpiForMonitor(HANDLE monitor, int type, unsigned *dpix, unsigned *dpiy) { *dpix = *dpiy = 96; return 0; }

/* shell32 */
intptr_t SHAppBarMessage(unsigned msg, void *data) { return 0; }

/* dwmapi */
int DwmSetWindowAttribute(HANDLE hwnd, int attr, const int *value, int size) { return 0; }
