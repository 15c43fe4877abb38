/* Stand-in for the Windows library kernel32.dll, which Mono cannot load: the functions the
 * program P/Invokes for its wake timer and sleep requests, built as libkernel32.so beside the
 * program. Nothing here can wake or keep awake this machine, so each only reports success. */
#include <stdint.h>

static int waitTimer;

void *CreateWaitableTimer(void *attributes, int manualReset, const char *name) { return &waitTimer; }
int SetWaitableTimer(void *timer, const int64_t *dueTime, int period, void *completion, void *argument, int resume) { return 1; }
int CancelWaitableTimer(void *timer) { return 1; }
uint32_t SetThreadExecutionState(uint32_t flags) { return 0x80000000u; }
uint32_t GetCurrentThreadId(void) { return 1; }
