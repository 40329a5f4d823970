/* Stand-in for what Windows gives the SDK, preloaded into every process (LD_PRELOAD):
   (1) serial modem-line ioctls succeed on pseudo-terminals, as on a real port (Mono's SerialPort.Open sets DTR/RTS);
   (2) connect() to a refused 127.x address is tried again for about 2 s, as Windows' TCP does
       (the SDK connects right after starting the SCN6 server process);
   (3) reading what is waiting on a serial port when nothing is (SerialPort.ReadExisting) returns at once, as Windows'
       ReadFile does: Mono asks FIONREAD, then polls for the count, 0, with the read timeout. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

static __thread int empty_tty = -1; /* tty whose FIONREAD just said 0 on this thread */

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list ap;
	va_start(ap, request);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!real) real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int ret = real(fd, request, arg);
	if (request == FIONREAD) empty_tty = ret == 0 && *(int *)arg == 0 && isatty(fd) ? fd : -1;
	if (ret == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd)
		&& (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET) *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR;
		return 0;
	}
	return ret;
}

int connect(int fd, const struct sockaddr *addr, socklen_t len)
{
	static int (*real)(int, const struct sockaddr *, socklen_t);
	if (!real) real = (int (*)(int, const struct sockaddr *, socklen_t))dlsym(RTLD_NEXT, "connect");
	int ret = real(fd, addr, len);
	const struct sockaddr_in *in = (const struct sockaddr_in *)addr;
	int loopback = addr->sa_family == AF_INET && (ntohl(in->sin_addr.s_addr) >> 24) == 127;
	for (int i = 0; i < 20 && ret == -1 && errno == ECONNREFUSED && loopback && !(fcntl(fd, F_GETFL) & O_NONBLOCK); i++) {
		usleep(100000);
		ret = real(fd, addr, len);
	}
	return ret;
}

int poll(struct pollfd *fds, nfds_t n, int timeout)
{
	static int (*real)(struct pollfd *, nfds_t, int);
	if (!real) real = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
	int empty = n == 1 && fds[0].fd == empty_tty && (fds[0].events & POLLIN);
	empty_tty = -1;
	if (!empty) return real(fds, n, timeout);
	fds[0].revents = POLLIN; /* the read of 0 bytes that follows returns at once */
	return 1;
}
