/*
 * Stand-in for the TL4 coin validator and its native driver TL4.dll, built into libTL4.so.
 * The validator's line is the file or FIFO named COM<port> in the working directory: each digit
 * 1 to 6 written there is one coin of that slot.
 */
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <unistd.h>

static int fd = -1;
static short values[6];

void DisableCoin(void)
{
	if (fd >= 0)
		close(fd);
	fd = -1;
}

/*
 * Opens COM<port> at its end, so that only coins written from now on count, and keeps the six coin
 * values: 0, or the error number when it can't be opened.
 */
short EnableCoin(short port, short c1, short c2, short c3, short c4, short c5, short c6)
{
	char name[16];

	DisableCoin();
	snprintf(name, sizeof name, "COM%d", port);
	fd = open(name, O_RDONLY | O_NONBLOCK);
	if (fd < 0)
		return (short)errno;
	lseek(fd, 0, SEEK_END);
	values[0] = c1; values[1] = c2; values[2] = c3;
	values[3] = c4; values[4] = c5; values[5] = c6;
	return 0;
}

/* The value of the coins that arrived since the last call; -1 for a failed read. */
short ReadValue(void)
{
	char buf[256];
	ssize_t n;
	int i, sum = 0, bad = 0;

	if (fd < 0)
		return -1;
	while ((n = read(fd, buf, sizeof buf)) > 0)
	{
		for (i = 0; i < n; i++)
		{
			if (buf[i] >= '1' && buf[i] <= '6')
				sum += values[buf[i] - '1'];
			else if (!isspace((unsigned char)buf[i]))
				bad = 1;
		}
	}
	return bad ? -1 : (short)sum;
}
