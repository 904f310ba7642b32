/* ptyshim: LD_PRELOAD shim for the tests, so that Mono's System.IO.Ports.SerialPort
 * can open a pseudo-terminal (the IXRIVIO-426 stand-in, ixrivio426.py).
 * A pty has no modem lines: the ioctls that get/set DTR/RTS (TIOCMGET/TIOCMSET/
 * TIOCMBIS/TIOCMBIC) fail with ENOTTY, and SerialPort.Open throws.  This wraps
 * ioctl() and reports success for those, with DTR|RTS|CTS|DSR|CD "on" for TIOCMGET.
 * Build: cc -shared -fPIC -o libptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int saved = errno, rc = real(fd, req, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC)) {
        if (req == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        errno = saved;
        return 0;
    }
    return rc;
}
