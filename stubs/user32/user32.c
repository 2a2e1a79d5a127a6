/* Stand-in of the Windows window library (user32), not the real one: the two calls the add-in
 * makes to write the CAD program's status bar. There are no Windows windows here, so no status
 * bar is ever found and nothing is written. */
#include <stdint.h>

void *FindWindowEx(void *parent, void *childAfter, const uint16_t *className, const uint16_t *windowName)
{
    (void)parent; (void)childAfter; (void)className; (void)windowName;
    return 0;
}

int SetWindowText(void *window, const uint16_t *text)
{
    (void)window; (void)text;
    return 0;
}
