/* Stand-in for the kernel32.dll functions that the library calls, for Mono on Linux: the serial
   port API on a tty through termios (NativeSerialPort), and the events that D2XX_Driver waits on,
   signalled by the FTD2XX stand-in while data waits on a device. A handle is the tty's file
   descriptor. */
#include <stdio.h>
#include <stdlib.h>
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
	memset(&ports[i], 0, sizeof ports[i]);
	ports[i].fd = fd + 1;
	ports[i].dcb.BaudRate = 9600;
	ports[i].dcb.ByteSize = 8;
	return fd;
}

int CloseHandle(int h)
{
	int i = port(h);
	if (i < 0) return 0;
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

void *CreateEvent(void *attributes, int manual_reset, int initial_state, const char *name)
{
	standin_event *event = malloc(sizeof *event);
	event->fd = -1;
	return event;
}

/* 0 (WAIT_OBJECT_0) when data waits on the event's device within ms, else 0x102 (WAIT_TIMEOUT). */
int WaitForSingleObject(standin_event *event, int ms)
{
	if (event->fd < 0) {
		usleep(ms * 1000);
		return 0x102;
	}
	return standin_wait(event->fd, ms) ? 0 : 0x102;
}
