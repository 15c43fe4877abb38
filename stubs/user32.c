/* Stand-in for the Windows library user32.dll, which Mono cannot load: the functions the program
 * P/Invokes, built as libuser32.so beside the program. Mono's own windows need none of them, so
 * each reports success; GetWindowPlacement fills the length its caller reads. */
#include <stdint.h>
#include <string.h>

typedef struct { int32_t length, flags, showCmd, minPosition[2], maxPosition[2], normalPosition[4]; } WINDOWPLACEMENT;

int SetProcessDPIAware(void) { return 1; }
int SetWindowPlacement(void *hWnd, const WINDOWPLACEMENT *placement) { return 1; }

int GetWindowPlacement(void *hWnd, WINDOWPLACEMENT *placement)
{
    memset(placement, 0, sizeof(*placement));
    placement->length = sizeof(*placement);
    return 1;
}

intptr_t SendMessage(void *hWnd, int message, intptr_t wParam, intptr_t lParam) { return 0; }
uint32_t GetWindowThreadProcessId(void *hWnd, uint32_t *processId)
{
    if (processId) *processId = 0;
    return 0;
}
void *GetForegroundWindow(void) { return 0; }
int AttachThreadInput(uint32_t idAttach, uint32_t idAttachTo, int attach) { return 1; }
int BringWindowToTop(void *hWnd) { return 1; }
int ShowWindow(void *hWnd, uint32_t cmdShow) { return 1; }
