/*
 * Stand-in for the five user32.dll calls the script editor (005_FSE Program.cs) makes at its start:
 * SetProcessDPIAware, and FindWindow / IsIconic / ShowWindowAsync / SetForegroundWindow, which
 * bring an editor already running to the front.
 * Built as out/native/libuser32.so: Mono finds it for DllImport("user32.dll") on LD_LIBRARY_PATH
 * before its own fallback for that name (libMonoSupportW.so, which exports none of the five).
 * There is no desktop of top-level windows to search here: FindWindow finds no window (NULL), and
 * the window calls answer for the handle they are given. DPI awareness is always granted.
 */
#include <stddef.h>

int SetProcessDPIAware(void)
{
    return 1;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return NULL;
}

int IsIconic(void *hWnd)
{
    return 0;
}

int ShowWindowAsync(void *hWnd, int nCmdShow)
{
    return hWnd != NULL;
}

int SetForegroundWindow(void *hWnd)
{
    return hWnd != NULL;
}
