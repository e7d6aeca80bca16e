/* Stand-in for the Windows user32.dll and kernel32.dll entry points that the project P/Invokes
 * (FrmHelper.cs, SystemTime.cs, Defins.cs), for Mono on Linux. It changes nothing on the machine:
 * no window is ever found, the clock is read but never set, and keys are sent to no one: each key's
 * toggle state is kept in this process only, flipped by a key-down from keybd_event and read back
 * by GetKeyState in its low bit. Mono hands string arguments over as UTF-8 char*; they are ignored. */
#define _GNU_SOURCE
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/syscall.h>

/* SYSTEMTIME: eight 16-bit fields, as in Systemtime/SystemTime on the C# side. */
typedef struct {
    unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

/* ---- user32 ---- */
void *FindWindow(const char *lpClassName, const char *lpWindowName) { return 0; }
void *GetForegroundWindow(void) { return 0; }
intptr_t GetWindowThreadProcessId(void *hWnd, void *lpdwProcessId) { return 0; }
intptr_t AttachThreadInput(intptr_t idAttach, intptr_t idAttachTo, int fAttach) { return 0; }
int BringWindowToTop(void *hWnd) { return 0; }
int SetWindowText(void *hWnd, const char *lpString) { return 0; }
/* toggle state of each virtual key */
static unsigned char toggled[256];
#define KEYEVENTF_KEYUP 2
void keybd_event(unsigned char bVk, unsigned char bScan, unsigned int dwFlags, unsigned int dwExtraInfo)
{
    if (!(dwFlags & KEYEVENTF_KEYUP))
        toggled[bVk] ^= 1;
}
short GetKeyState(int nVirtKey) { return (short)toggled[nVirtKey & 0xFF]; }

/* ---- kernel32 ---- */
intptr_t GetCurrentThreadId(void) { return (intptr_t)syscall(SYS_gettid); }

static void fill(SYSTEMTIME *st, int utc)
{
    struct timespec ts;
    struct tm tm;
    clock_gettime(CLOCK_REALTIME, &ts);
    if (utc)
        gmtime_r(&ts.tv_sec, &tm);
    else
        localtime_r(&ts.tv_sec, &tm);
    st->wYear = (unsigned short)(tm.tm_year + 1900);
    st->wMonth = (unsigned short)(tm.tm_mon + 1);
    st->wDayOfWeek = (unsigned short)tm.tm_wday;
    st->wDay = (unsigned short)tm.tm_mday;
    st->wHour = (unsigned short)tm.tm_hour;
    st->wMinute = (unsigned short)tm.tm_min;
    st->wSecond = (unsigned short)tm.tm_sec;
    st->wMilliseconds = (unsigned short)(ts.tv_nsec / 1000000);
}

void GetLocalTime(SYSTEMTIME *st) { fill(st, 0); }
void GetSystemTime(SYSTEMTIME *st) { fill(st, 1); }
int SetLocalTime(const SYSTEMTIME *st) { return 1; }
int SetSystemTime(const SYSTEMTIME *st) { return 1; }
