/*
 * Stand-in for the user32 clipboard-viewer chain that FenlaVex.ClipboardWatcher imports, for
 * Mono on Linux. The chain is kept as the handle of its first viewer; SendMessage has no
 * Windows message system to deliver to and returns 0.
 */
#include <stdint.h>

static void *first_viewer;

void *SetClipboardViewer(void *new_viewer)
{
    void *previous = first_viewer;
    first_viewer = new_viewer;
    return previous;
}

int32_t ChangeClipboardChain(void *remove, void *new_next)
{
    if (first_viewer == remove) first_viewer = new_next;
    return 1;
}

intptr_t SendMessage(void *hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
