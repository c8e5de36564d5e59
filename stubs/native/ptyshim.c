/*
 * LD_PRELOAD shim for Mono's SerialPort on a pseudo-terminal (the stand-in devices in
 * stubs/Devices sit on ptys). Mono's serial code asks the port for its modem lines and serial
 * driver info (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC, TIOCGSERIAL, TIOCSSERIAL); a pty has
 * neither and fails, so the port will not open. When one of those requests fails, this answers
 * 0 with zeroed data instead; every other ioctl, and every one that succeeds, is untouched.
 * Use: LD_PRELOAD=/path/libptyshim.so mono ROBOTARM6DOF.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == 0) return rc;
    switch (request) {
    case TIOCMGET:
        if (arg) *(int *)arg = 0;
        return 0;
    case TIOCGSERIAL:
        if (arg) memset(arg, 0, sizeof(struct serial_struct));
        return 0;
    case TIOCMSET: case TIOCMBIS: case TIOCMBIC: case TIOCSSERIAL:
        return 0;
    default:
        return rc;
    }
}
