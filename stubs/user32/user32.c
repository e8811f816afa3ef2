/*
 * Stand-in for the Win32 user32.dll call that MouseConnector makes to press and
 * release mouse buttons: mouse_event. It presses them at the current pointer
 * position through the X server's XTEST extension (display from $DISPLAY), so the
 * clicks really land under Xvfb. MouseConnector.dll.config maps user32.dll to this
 * library for Mono. Built by MouseConnector.csproj: gcc -shared -fPIC ... -lX11 -lXtst
 */
#include <X11/Xlib.h>
#include <X11/extensions/XTest.h>
#include <stdint.h>

#define MOUSEEVENTF_LEFTDOWN  0x0002
#define MOUSEEVENTF_LEFTUP    0x0004
#define MOUSEEVENTF_RIGHTDOWN 0x0008
#define MOUSEEVENTF_RIGHTUP   0x0010

void mouse_event(uint32_t dwFlags, uint32_t dx, uint32_t dy, uint32_t dwData, uintptr_t dwExtraInfo)
{
    /* one connection per call: the connector is called from the trackers' threads */
    Display *display = XOpenDisplay(NULL);
    if (display == NULL)
        return;
    if (dwFlags & MOUSEEVENTF_LEFTDOWN)
        XTestFakeButtonEvent(display, 1, True, CurrentTime);
    if (dwFlags & MOUSEEVENTF_LEFTUP)
        XTestFakeButtonEvent(display, 1, False, CurrentTime);
    if (dwFlags & MOUSEEVENTF_RIGHTDOWN)
        XTestFakeButtonEvent(display, 3, True, CurrentTime);
    if (dwFlags & MOUSEEVENTF_RIGHTUP)
        XTestFakeButtonEvent(display, 3, False, CurrentTime);
    XSync(display, False);
    XCloseDisplay(display);
}
