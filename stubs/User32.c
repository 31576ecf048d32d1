/*
 * Plain stand-in for the four User32.dll functions that Program.cs and MainForm.cs call. They
 * belong to the Windows window manager, whose place Mono's Windows Forms takes here: each does
 * nothing and returns 0.
 */
#include <stdint.h>

int IsIconic(void *window)
{
    return 0;
}

int SetForegroundWindow(void *window)
{
    return 0;
}

int ShowWindow(void *window, int command)
{
    return 0;
}

intptr_t SendMessage(void *window, int message, intptr_t wParam, intptr_t lParam)
{
    return 0;
}
