/* Stand-in for the icc.dll functions that ORBCommICC calls, for Mono on Linux. Channel "ICC<n>:" is
   the tty named in the environment variable ICC<n>. A read hands out one whole EIOP frame, as the
   inter-core channel carries one frame at a time. A handle is the tty's file descriptor + 1; 0 is
   never open. */
#include <stdio.h>
#include <stdlib.h>
#include "standin.h"

#define FRAME_MAX (4 + 11 + 255 + 2)
#define BYTE_WAIT_MS 1000

unsigned ICCOpen(const char *name)
{
	char setting[64];
	const char *path;
	int fd;
	snprintf(setting, sizeof setting, "%.*s", (int)strcspn(name, ":"), name);
	if (!(path = getenv(setting)) || (fd = standin_open(path)) < 0) return 0;
	return fd + 1;
}

void ICCClose(unsigned h)
{
	close(h - 1);
}

int ICCWrite(unsigned h, unsigned offset, unsigned size, const unsigned char *buf)
{
	return standin_write(h - 1, buf, size) == (int)size;
}

/* Skips to the next preamble, then reads the header, the payload its length names and the CRC;
   at most size bytes of the frame are handed out. */
int ICCRead(unsigned h, unsigned offset, unsigned size, unsigned char *buf)
{
	static const unsigned char preamble[4] = { 0x45, 0x49, 0x4F, 0x50 };
	unsigned char frame[FRAME_MAX];
	int have = 0, length;
	while (have < 4) {
		if (standin_read(h - 1, frame + have, 1, BYTE_WAIT_MS) != 1) return 0;
		have = (frame[have] == preamble[have]) ? have + 1 : (frame[have] == preamble[0]);
	}
	if (standin_read(h - 1, frame + 4, 11, BYTE_WAIT_MS) != 11) return 0;
	length = 4 + 11 + frame[14] + 2;
	if (standin_read(h - 1, frame + 15, length - 15, BYTE_WAIT_MS) != length - 15) return 0;
	memcpy(buf, frame, (unsigned)length < size ? (unsigned)length : size);
	return 1;
}

/* Waits up to ms for data; a reset has nothing to clear. */
int ICCWaitEvent(unsigned h, int reset, unsigned ms)
{
	return reset || standin_wait(h - 1, ms);
}

/* The data announces itself on the tty. */
int ICCCreateEvent(unsigned h)
{
	return 1;
}
