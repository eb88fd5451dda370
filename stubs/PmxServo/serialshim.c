/*
 * Stand-in for a USB serial adapter's driver, for the window (010) under Mono only.
 * Mono's SerialPort sets the modem lines and a custom baud rate with ioctls that a
 * pseudo-terminal refuses with ENOTTY, so it cannot open the stand-in servo's port.
 * Loaded with LD_PRELOAD, this answers those ioctls with success when the device has
 * no such lines; every other ioctl, and every real serial device, is left as it is.
 * Build: gcc -shared -fPIC -o libserialshim.so serialshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int ret = real_ioctl(fd, request, arg);
    if (ret != -1 || errno != ENOTTY)
        return ret;

    switch (request) {
    case TIOCMGET:
        /* Lines of an adapter with nothing attached to them. */
        *(int *)arg = 0;
        return 0;
    case TIOCGSERIAL:
        memset(arg, 0, sizeof(struct serial_struct));
        return 0;
    case TIOCMSET:
    case TIOCMBIS:
    case TIOCMBIC:
    case TIOCSSERIAL:
        return 0;
    default:
        return ret;
    }
}
