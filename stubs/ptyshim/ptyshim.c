/* ptyshim: a TEST-ONLY stand-in, not part of the product.
 * Preloaded with LD_PRELOAD so that Mono's System.IO.Ports.SerialPort can open a
 * pseudo-terminal (e.g. one end of a socat pty pair). Mono's libMonoPosixHelper
 * issues the modem-line ioctls TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which fail with
 * ENOTTY on a pty. This wrapper passes every ioctl to the real one and, only when one
 * of those four fails with ENOTTY/EINVAL on a pty, pretends it succeeded (TIOCMGET
 * reports the lines last set, by default DTR|RTS|CTS|DSR|CD). Real serial ports,
 * whose drivers implement these ioctls, are untouched.
 * Build: stubs/ptyshim/build.sh */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>
#include <unistd.h>

static int modem_bits = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

/* Unix98 pty slaves (/dev/pts/N) have majors 136..143; the master (/dev/ptmx) is 5:2. */
static int is_pty(int fd)
{
    struct stat st;
    if (!isatty(fd) || fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    unsigned int maj = major(st.st_rdev);
    return (maj >= 136 && maj <= 143) || (maj == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    int entry_errno = errno;
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int rc = real_ioctl(fd, request, arg);
    if (rc != -1 || (errno != ENOTTY && errno != EINVAL))
        return rc;
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
        return rc;
    int saved = errno;
    if (!arg || !is_pty(fd)) {
        errno = saved;
        return rc;
    }

    int *bits = arg;
    switch (request) {
    case TIOCMGET: *bits = modem_bits; break;
    case TIOCMSET: modem_bits = *bits; break;
    case TIOCMBIS: modem_bits |= *bits; break;
    case TIOCMBIC: modem_bits &= ~*bits; break;
    }
    errno = entry_errno;
    return 0;
}
