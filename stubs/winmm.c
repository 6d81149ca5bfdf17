/* Stand-in for the Windows winmm.dll, the host's sound device here: the waveOut calls that NAudio's WaveOut
   makes succeed on no device, each buffer taken as played at once. */
#include <stdint.h>

#define WHDR_DONE 1
#define WHDR_PREPARED 2

typedef struct {
	void *data;
	uint32_t length, recorded;
	uintptr_t user;
	uint32_t flags, loops;
	void *next;
	uintptr_t reserved;
} WAVEHDR;

int waveOutOpen(intptr_t *waveOut, uintptr_t device, const void *format, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
	*waveOut = 1;
	return 0;
}

int waveOutPrepareHeader(intptr_t waveOut, WAVEHDR *header, int size)
{
	header->flags |= WHDR_PREPARED;
	return 0;
}

int waveOutUnprepareHeader(intptr_t waveOut, WAVEHDR *header, int size)
{
	header->flags &= ~WHDR_PREPARED;
	return 0;
}

int waveOutWrite(intptr_t waveOut, WAVEHDR *header, int size)
{
	header->flags |= WHDR_DONE;
	return 0;
}

int waveOutReset(intptr_t waveOut)
{
	return 0;
}

int waveOutClose(intptr_t waveOut)
{
	return 0;
}
