/* Shared by the native stand-ins (kernel32, FTD2XX, icc): a tty opened raw, configured through
   termios, and waited on with poll. */
#ifndef STANDIN_H
#define STANDIN_H

#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>
#include <sys/ioctl.h>

/* An event from CreateEvent. FT_SetEventNotification points it at a device's tty; it is signalled
   while data waits there. */
typedef struct { int fd; } standin_event;

static inline int standin_open(const char *path)
{
	int fd = open(path, O_RDWR | O_NOCTTY);
	struct termios t;
	if (fd >= 0 && tcgetattr(fd, &t) == 0) {
		cfmakeraw(&t);
		tcsetattr(fd, TCSANOW, &t);
	}
	return fd;
}

/* Baud rate, data bits, parity (0 none, 1 odd, 2 even, 3 mark, 4 space) and stop bits (0 one,
   else two); 0 when the tty refuses them. */
static inline int standin_configure(int fd, unsigned baud, int bits, int parity, int stopbits)
{
	struct termios t;
	if (tcgetattr(fd, &t) != 0 || cfsetspeed(&t, baud) != 0)
		return 0;
	t.c_cflag &= ~(CSIZE | PARENB | PARODD | CMSPAR | CSTOPB);
	t.c_cflag |= (bits == 5 ? CS5 : bits == 6 ? CS6 : bits == 7 ? CS7 : CS8) | CLOCAL | CREAD;
	if (parity == 1 || parity == 3) t.c_cflag |= PARODD;
	if (parity >= 3) t.c_cflag |= CMSPAR;
	if (parity > 0) t.c_cflag |= PARENB;
	if (stopbits > 0) t.c_cflag |= CSTOPB;
	return tcsetattr(fd, TCSANOW, &t) == 0;
}

static inline long standin_now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

/* 1 when data waits on fd within ms milliseconds. A signal, such as those of Mono's garbage
   collector, does not end the wait. */
static inline int standin_wait(int fd, int ms)
{
	struct pollfd p = { fd, POLLIN, 0 };
	long end = standin_now() + (ms < 0 ? 0 : ms);
	int n;
	while ((n = poll(&p, 1, (int)(end > standin_now() ? end - standin_now() : 0))) < 0 && errno == EINTR)
		;
	return n > 0 && (p.revents & POLLIN);
}

/* Reads count bytes, waiting at most ms milliseconds in all; returns how many came. */
static inline int standin_read(int fd, unsigned char *buf, int count, int ms)
{
	long end = standin_now() + ms;
	int got = 0;
	while (got < count && standin_wait(fd, (int)(end - standin_now()))) {
		ssize_t n = read(fd, buf + got, count - got);
		if (n <= 0) break;
		got += n;
	}
	return got;
}

static inline int standin_write(int fd, const unsigned char *buf, int count)
{
	int done = 0;
	while (done < count) {
		ssize_t n = write(fd, buf + done, count - done);
		if (n <= 0) break;
		done += n;
	}
	return done;
}

#endif
