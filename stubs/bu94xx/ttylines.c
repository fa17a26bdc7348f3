/*
 * Stand-in for the modem-control lines (DTR, RTS, ...) of a serial port, for the serial jig
 * stand-in's pseudo-terminal (not a driver): a pseudo-terminal has no such lines, and Mono's
 * SerialPort.Open fails when it cannot set DTR/RTS. Loaded with LD_PRELOAD, this ioctl keeps
 * the lines' state itself where a terminal answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC with
 * "not supported"; every other call goes to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    int *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, int *);
    va_end(ap);
    if (real == NULL) {
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    r = real(fd, request, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd)) {
        switch (request) {
        case TIOCMGET:
            *arg = lines;
            return 0;
        case TIOCMSET:
            lines = *arg;
            return 0;
        case TIOCMBIS:
            lines |= *arg;
            return 0;
        case TIOCMBIC:
            lines &= ~*arg;
            return 0;
        }
    }
    return r;
}
