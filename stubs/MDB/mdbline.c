/*
 * Part of the MDB stand-in, loaded with LD_PRELOAD: Mono's SerialPort asks the port for its modem
 * lines (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) and a pseudo-terminal refuses them, so Open fails.
 * On a pseudo-terminal only, these calls are answered as a line with no signals; every other call
 * goes to the C library.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define PTY_SLAVE_MAJOR_FIRST 136
#define PTY_SLAVE_MAJOR_LAST 143

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	struct stat st;
	va_list ap;
	void *arg;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
		&& fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
		&& major(st.st_rdev) >= PTY_SLAVE_MAJOR_FIRST && major(st.st_rdev) <= PTY_SLAVE_MAJOR_LAST)
	{
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return real_ioctl(fd, request, arg);
}
