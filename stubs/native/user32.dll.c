/* Stand-in of the Windows user32 key and mouse injection calls: each call prints one line to the
 * program's output instead of moving the operating system's cursor or keys. */
#include <stdio.h>
#include <stdint.h>

void keybd_event(uint8_t vk, uint8_t scan, int flags, int extra)
{
    printf("user32 keybd_event vk=0x%02X %s\n", vk, (flags & 2) ? "up" : "down");
    fflush(stdout);
}

int SetCursorPos(int x, int y)
{
    printf("user32 SetCursorPos %d %d\n", x, y);
    fflush(stdout);
    return 1;
}

void mouse_event(uint32_t flags, int dx, int dy, uint32_t data, uintptr_t extra)
{
    const char *name = flags == 2 ? "LeftDown" : flags == 4 ? "LeftUp" : flags == 8 ? "RightDown" : flags == 0x10 ? "RightUp" : "other";
    printf("user32 mouse_event %s (0x%X)\n", name, flags);
    fflush(stdout);
}
