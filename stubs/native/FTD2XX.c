/* Stand-in for the FTD2XX.dll functions that D2XX_Driver calls, for Mono on Linux. The devices are
   the ttys named in the environment variable FTD2XX_DEVICES, paths separated by ';'. Device n is
   listed with the description "USB stand-in", the serial number "STANDIN<n>" and the location id
   n + 1. A handle is its device's number + 1; 0 is never open. */
#include <stdio.h>
#include <stdlib.h>
#include "standin.h"

enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR };

#define MAX_DEVICES 16
static struct {
	int fd;	/* + 1, so 0 is closed */
	unsigned baud, read_timeout;
	int bits, stopbits, parity;
	standin_event *event;
} devices[MAX_DEVICES];

/* The path of device n, or 0. */
static const char *device_path(unsigned n, char *path, size_t size)
{
	const char *list = getenv("FTD2XX_DEVICES");
	for (; list && *list && n > 0; n--)
		list = strchr(list, ';') ? strchr(list, ';') + 1 : "";
	if (!list || !*list) return 0;
	snprintf(path, size, "%.*s", (int)strcspn(list, ";"), list);
	return path;
}

static int device(unsigned h)
{
	return (h > 0 && h <= MAX_DEVICES && devices[h - 1].fd) ? devices[h - 1].fd - 1 : -1;
}

static int configure(unsigned h)
{
	int i = h - 1;
	return standin_configure(devices[i].fd - 1, devices[i].baud, devices[i].bits, devices[i].parity, devices[i].stopbits)
		? FT_OK : FT_IO_ERROR;
}

int FT_CreateDeviceInfoList(unsigned *count)
{
	char path[4096];
	for (*count = 0; device_path(*count, path, sizeof path); (*count)++);
	return FT_OK;
}

int FT_GetDeviceInfoDetail(unsigned n, unsigned *flags, unsigned *type, unsigned *id, unsigned *location,
	char *serial, char *description, unsigned *handle)
{
	char path[4096];
	if (n >= MAX_DEVICES || !device_path(n, path, sizeof path)) return FT_DEVICE_NOT_FOUND;
	*flags = devices[n].fd ? 1 : 0;
	*type = 0;
	*id = 0;
	*location = n + 1;
	snprintf(serial, 16, "STANDIN%u", n);
	snprintf(description, 64, "USB stand-in");
	*handle = devices[n].fd ? n + 1 : 0;
	return FT_OK;
}

int FT_Open(unsigned n, unsigned *handle)
{
	char path[4096];
	int fd;
	if (n >= MAX_DEVICES || !device_path(n, path, sizeof path)) return FT_DEVICE_NOT_FOUND;
	if (devices[n].fd || (fd = standin_open(path)) < 0) return FT_DEVICE_NOT_OPENED;
	memset(&devices[n], 0, sizeof devices[n]);
	devices[n].fd = fd + 1;
	devices[n].baud = 9600;
	devices[n].bits = 8;
	*handle = n + 1;
	return FT_OK;
}

int FT_Close(unsigned h)
{
	int fd = device(h);
	if (fd < 0) return FT_INVALID_HANDLE;
	if (devices[h - 1].event) devices[h - 1].event->fd = -1;
	devices[h - 1].fd = 0;
	close(fd);
	return FT_OK;
}

/* Waits at most the read timeout for the bytes. */
int FT_Read(unsigned h, unsigned char *buf, unsigned count, unsigned *returned)
{
	int fd = device(h);
	*returned = 0;
	if (fd < 0) return FT_INVALID_HANDLE;
	*returned = standin_read(fd, buf, count, devices[h - 1].read_timeout);
	return FT_OK;
}

int FT_Write(unsigned h, const unsigned char *buf, unsigned count, unsigned *written)
{
	int fd = device(h);
	*written = 0;
	if (fd < 0) return FT_INVALID_HANDLE;
	*written = standin_write(fd, buf, count);
	return FT_OK;
}

int FT_GetQueueStatus(unsigned h, unsigned *count)
{
	int fd = device(h), n = 0;
	if (fd < 0) return FT_INVALID_HANDLE;
	if (ioctl(fd, FIONREAD, &n) != 0) return FT_IO_ERROR;
	*count = n;
	return FT_OK;
}

/* Bit 0 purges what was received, bit 1 what waits to be sent. */
int FT_Purge(unsigned h, unsigned mask)
{
	int fd = device(h);
	if (fd < 0) return FT_INVALID_HANDLE;
	if (mask & 1) tcflush(fd, TCIFLUSH);
	if (mask & 2) tcflush(fd, TCOFLUSH);
	return FT_OK;
}

int FT_SetBaudRate(unsigned h, unsigned baud)
{
	if (device(h) < 0) return FT_INVALID_HANDLE;
	devices[h - 1].baud = baud;
	return configure(h);
}

int FT_SetDataCharacteristics(unsigned h, unsigned char bits, unsigned char stopbits, unsigned char parity)
{
	if (device(h) < 0) return FT_INVALID_HANDLE;
	devices[h - 1].bits = bits;
	devices[h - 1].stopbits = stopbits;
	devices[h - 1].parity = parity;
	return configure(h);
}

/* 0x100 RTS/CTS, 0x400 XON/XOFF; DTR/DSR has no termios flag. */
int FT_SetFlowControl(unsigned h, unsigned short flow, unsigned char xon, unsigned char xoff)
{
	struct termios t;
	int fd = device(h);
	if (fd < 0) return FT_INVALID_HANDLE;
	if (tcgetattr(fd, &t) != 0) return FT_IO_ERROR;
	t.c_cflag = (flow & 0x100) ? (t.c_cflag | CRTSCTS) : (t.c_cflag & ~CRTSCTS);
	t.c_iflag = (flow & 0x400) ? (t.c_iflag | IXON | IXOFF) : (t.c_iflag & ~(IXON | IXOFF));
	return tcsetattr(fd, TCSANOW, &t) == 0 ? FT_OK : FT_IO_ERROR;
}

int FT_SetTimeouts(unsigned h, unsigned read_timeout, unsigned write_timeout)
{
	if (device(h) < 0) return FT_INVALID_HANDLE;
	devices[h - 1].read_timeout = read_timeout;
	return FT_OK;
}

/* The modem lines, where the tty has them (a pty has none). */
static int modem_line(unsigned h, unsigned long request, int line)
{
	int fd = device(h);
	if (fd < 0) return FT_INVALID_HANDLE;
	return ioctl(fd, request, &line) == 0 ? FT_OK : FT_IO_ERROR;
}

int FT_SetDtr(unsigned h) { return modem_line(h, TIOCMBIS, TIOCM_DTR); }
int FT_ClrDtr(unsigned h) { return modem_line(h, TIOCMBIC, TIOCM_DTR); }
int FT_SetRts(unsigned h) { return modem_line(h, TIOCMBIS, TIOCM_RTS); }
int FT_ClrRts(unsigned h) { return modem_line(h, TIOCMBIC, TIOCM_RTS); }

int FT_GetModemStatus(unsigned h, unsigned *status)
{
	int fd = device(h), lines = 0;
	*status = 0;
	if (fd < 0) return FT_INVALID_HANDLE;
	if (ioctl(fd, TIOCMGET, &lines) != 0) return FT_IO_ERROR;
	*status = ((lines & TIOCM_CTS) ? 0x10 : 0) | ((lines & TIOCM_DSR) ? 0x20 : 0)
		| ((lines & TIOCM_RI) ? 0x40 : 0) | ((lines & TIOCM_CD) ? 0x80 : 0);
	return FT_OK;
}

/* With bit 0 (a character received) the event is signalled while data waits on the device. */
int FT_SetEventNotification(unsigned h, unsigned mask, standin_event *event)
{
	int fd = device(h);
	if (fd < 0) return FT_INVALID_HANDLE;
	devices[h - 1].event = event;
	event->fd = (mask & 1) ? fd : -1;
	return FT_OK;
}
