/* Stand-in for the Windows Msacm32.dll, the host's codecs here: the acm calls that NAudio's Mp3FileReader
   makes, decoding each MP3 frame to a frame of 16-bit PCM silence and reporting its whole source as used. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define SAMPLES_PER_FRAME 1152
#define ACMSTREAMHEADER_STATUSF_DONE 0x10000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x20000

#pragma pack(push, 2)
typedef struct {
	uint16_t tag, channels;
	uint32_t sampleRate, averageBytesPerSecond;
	uint16_t blockAlign, bitsPerSample, extraSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
	uint32_t size, status;
	uintptr_t user;
	uint8_t *source;
	uint32_t sourceLength, sourceLengthUsed;
	uintptr_t sourceUser;
	uint8_t *dest;
	uint32_t destLength, destLengthUsed;
	uintptr_t destUser;
	uint32_t reservedDriver[10];
} ACMSTREAMHEADER;

typedef struct { WAVEFORMATEX source, dest; } STREAM;

int acmFormatSuggest(intptr_t driver, const WAVEFORMATEX *source, WAVEFORMATEX *dest, int destSize, uint32_t flags)
{
	dest->tag = 1;
	dest->channels = source->channels;
	dest->sampleRate = source->sampleRate;
	dest->bitsPerSample = 16;
	dest->blockAlign = dest->channels * 2;
	dest->averageBytesPerSecond = dest->sampleRate * dest->blockAlign;
	if (destSize >= (int)sizeof(WAVEFORMATEX))
		dest->extraSize = 0;
	return 0;
}

int acmStreamOpen(STREAM **stream, intptr_t driver, const WAVEFORMATEX *source, const WAVEFORMATEX *dest, const void *filter, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
	*stream = malloc(sizeof(STREAM));
	(*stream)->source = *source;
	(*stream)->dest = *dest;
	return 0;
}

int acmStreamSize(STREAM *stream, uint32_t input, uint32_t *output, uint32_t flags)
{
	uint32_t frame = SAMPLES_PER_FRAME * stream->dest.blockAlign;
	uint32_t rate = stream->source.averageBytesPerSecond ? stream->source.averageBytesPerSecond : 1;
	*output = (uint64_t)input * stream->dest.averageBytesPerSecond / rate + frame;
	return 0;
}

int acmStreamPrepareHeader(STREAM *stream, ACMSTREAMHEADER *header, uint32_t flags)
{
	header->status |= ACMSTREAMHEADER_STATUSF_PREPARED;
	return 0;
}

int acmStreamUnprepareHeader(STREAM *stream, ACMSTREAMHEADER *header, uint32_t flags)
{
	header->status &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
	return 0;
}

int acmStreamConvert(STREAM *stream, ACMSTREAMHEADER *header, uint32_t flags)
{
	uint32_t frame = SAMPLES_PER_FRAME * stream->dest.blockAlign;
	header->sourceLengthUsed = header->sourceLength;
	header->destLengthUsed = header->sourceLength == 0 ? 0 : frame < header->destLength ? frame : header->destLength;
	memset(header->dest, 0, header->destLengthUsed);
	header->status |= ACMSTREAMHEADER_STATUSF_DONE;
	return 0;
}

int acmStreamReset(STREAM *stream, uint32_t flags)
{
	return 0;
}

int acmStreamClose(STREAM *stream, uint32_t flags)
{
	free(stream);
	return 0;
}
