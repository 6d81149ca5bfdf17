/* Stand-in for the Windows kernel32.dll, the host here: only GetCurrentProcess, which src/API.cs calls. */
#include <stdint.h>

intptr_t GetCurrentProcess(void)
{
	return -1; /* the pseudo-handle of the current process, as on Windows */
}
