/* Stand-in for the kernel32.dll functions that the library calls, for Mono on Linux: the serial
   port API on a tty through termios (NativeSerialPort), and the events that D2XX_Driver waits on,
   signalled by the FTD2XX stand-in while data waits on a device. A port's handle is the tty's
   file descriptor; a port opened with a share mode of 0 is locked against other opens. */
#include <stdint.h>
#include <stdio.h>
#include <sys/file.h>
#include "standin.h"

typedef struct {
	int DCBlength, BaudRate;
	unsigned Flags;
	unsigned short wReserved, XonLim, XoffLim;
	unsigned char ByteSize, Parity, StopBits;
	char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
	unsigned short wReserved1;
} DCB;

typedef struct {
	int ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
	    WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

#define MAX_PORTS 64
static struct { int fd; DCB dcb; COMMTIMEOUTS timeouts; } ports[MAX_PORTS];
#define MAX_EVENTS 64
static standin_event events[MAX_EVENTS];
static int event_used[MAX_EVENTS];
static unsigned last_error;

/* The entry of handle h; port(-1) finds a free one. */
static int port(int h)
{
	for (int i = 0; i < MAX_PORTS; i++)
		if (ports[i].fd == h + 1) return i;
	last_error = EBADF;
	return -1;
}

/* The name is the tty's path with a ':' after it. */
int CreateFile(const char *name, unsigned access, unsigned share, int security, unsigned disposition, unsigned flags, int template)
{
	char path[4096];
	int i = port(-1), fd;
	snprintf(path, sizeof path, "%s", name);
	if (strlen(path) > 0 && path[strlen(path) - 1] == ':') path[strlen(path) - 1] = 0;
	if (i < 0 || (fd = standin_open(path)) < 0) {
		last_error = errno;
		return -1;
	}
	if (share == 0 && flock(fd, LOCK_EX | LOCK_NB) != 0) {
		last_error = errno;
		close(fd);
		return -1;
	}
	memset(&ports[i], 0, sizeof ports[i]);
	ports[i].fd = fd + 1;
	ports[i].dcb.BaudRate = 9600;
	ports[i].dcb.ByteSize = 8;
	return fd;
}

/* An event from CreateEvent, or a port's handle. */
int CloseHandle(intptr_t handle)
{
	standin_event *event = (standin_event *)handle;
	int h = (int)handle, i;
	if (event >= events && event < events + MAX_EVENTS) {
		event_used[event - events] = 0;
		return 1;
	}
	if ((i = port(h)) < 0) return 0;
	ports[i].fd = 0;
	return close(h) == 0;
}

int GetCommState(int h, DCB *dcb)
{
	int i = port(h);
	if (i < 0) return 0;
	*dcb = ports[i].dcb;
	return 1;
}

int SetCommState(int h, DCB *dcb)
{
	int i = port(h);
	if (i < 0) return 0;
	if (!standin_configure(h, dcb->BaudRate, dcb->ByteSize, dcb->Parity, dcb->StopBits)) {
		last_error = EINVAL;
		return 0;
	}
	ports[i].dcb = *dcb;
	return 1;
}

int GetCommTimeouts(int h, COMMTIMEOUTS *timeouts)
{
	int i = port(h);
	if (i < 0) return 0;
	*timeouts = ports[i].timeouts;
	return 1;
}

int SetCommTimeouts(int h, COMMTIMEOUTS *timeouts)
{
	int i = port(h);
	if (i < 0) return 0;
	ports[i].timeouts = *timeouts;
	return 1;
}

/* A tty keeps its own buffers. */
int SetupComm(int h, int input, int output)
{
	return port(h) >= 0;
}

int ReadFile(int h, unsigned char *buf, int count, int *read, void *overlapped)
{
	int i = port(h);
	*read = 0;
	if (i < 0) return 0;
	*read = standin_read(h, buf, count, ports[i].timeouts.ReadTotalTimeoutConstant
		+ ports[i].timeouts.ReadTotalTimeoutMultiplier * count);
	return 1;
}

int WriteFile(int h, const unsigned char *buf, int count, int *written, void *overlapped)
{
	*written = 0;
	if (port(h) < 0) return 0;
	*written = standin_write(h, buf, count);
	return *written == count;
}

unsigned GetLastError(void)
{
	return last_error;
}

/* NULL when all MAX_EVENTS events are in use. */
void *CreateEvent(void *attributes, int manual_reset, int initial_state, const char *name)
{
	for (int i = 0; i < MAX_EVENTS; i++)
		if (!event_used[i]) {
			event_used[i] = 1;
			events[i].fd = -1;
			return &events[i];
		}
	last_error = EMFILE;
	return NULL;
}

/* 0 (WAIT_OBJECT_0) when data waits on the event's device within ms, else 0x102 (WAIT_TIMEOUT);
   0xFFFFFFFF (WAIT_FAILED) for no event. */
int WaitForSingleObject(standin_event *event, int ms)
{
	if (!event) return -1;
	if (event->fd < 0) {
		usleep(ms * 1000);
		return 0x102;
	}
	return standin_wait(event->fd, ms) ? 0 : 0x102;
}
