/*
 * Stand-in for an MDB coin changer and bill validator behind an RS-232 MDB interface.
 * Usage: mdbdevice [port]. It opens a pseudo-terminal, links it as COM<port> (port 1 unless
 * given) in the working directory, and reads lines from standard input:
 *   coin T            a coin of type T deposited to the cash box
 *   coin T returned   a coin of type T returned
 *   bill T            a bill of type T stacked
 *   bill T returned   a bill of type T returned
 * Each POLL (coin changer 0B, bill validator 33) is answered with what is queued for that device
 * once the device is enabled by its COIN TYPE (0C) or BILL TYPE (34) command, else with ACK (00).
 * It ends, removing the link, at the end of its input.
 */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

struct device
{
	int enabled;
	unsigned char queue[256];
	size_t len;
};

static struct device coin, bill;
static char link_name[32];

static void remove_link(void)
{
	unlink(link_name);
}

static void on_signal(int sig)
{
	(void)sig;
	exit(0);
}

static void add(struct device *d, unsigned char b1, int has_b2)
{
	if (d->len + 2 > sizeof d->queue)
		return;
	d->queue[d->len++] = b1;
	if (has_b2)
		d->queue[d->len++] = 0;	/* coins in the tube */
}

static void answer(int master, struct device *d)
{
	static const unsigned char ack = 0;

	if (d->enabled && d->len > 0)
	{
		if (write(master, d->queue, d->len) < 0)
			perror("write");
		d->len = 0;
	}
	else if (write(master, &ack, 1) < 0)
		perror("write");
}

static void input_line(char *line)
{
	char word[16], extra[16] = "";
	int type;

	if (sscanf(line, "%15s %d %15s", word, &type, extra) >= 2 && type >= 0 && type <= 15)
	{
		if (strcmp(word, "coin") == 0 && extra[0] == 0)
			add(&coin, 0x40 | type, 1);		/* 01 00 xxxx: to the cash box */
		else if (strcmp(word, "coin") == 0 && strcmp(extra, "returned") == 0)
			add(&coin, 0x70 | type, 1);		/* 01 11 xxxx: returned */
		else if (strcmp(word, "bill") == 0 && extra[0] == 0)
			add(&bill, 0x80 | type, 0);		/* 1 000 xxxx: stacked */
		else if (strcmp(word, "bill") == 0 && strcmp(extra, "returned") == 0)
			add(&bill, 0xA0 | type, 0);		/* 1 010 xxxx: returned */
		else
			fprintf(stderr, "unknown: %s\n", line);
	}
	else
		fprintf(stderr, "unknown: %s\n", line);
}

/* Takes the commands in buf; returns how many bytes it used. */
static size_t commands(int master, unsigned char *buf, size_t len)
{
	size_t i = 0;

	while (i < len)
	{
		if (buf[i] == 0x0B)
			answer(master, &coin);
		else if (buf[i] == 0x33)
			answer(master, &bill);
		else if (buf[i] == 0x0C || buf[i] == 0x34)
		{
			if (len - i < 5)
				break;
			(buf[i] == 0x0C ? &coin : &bill)->enabled = (buf[i + 1] | buf[i + 2]) != 0;
			i += 4;
		}
		i++;
	}
	return i;
}

int main(int argc, char **argv)
{
	struct termios tio;
	struct pollfd fds[2];
	unsigned char cmd[64];
	char line[256];
	size_t cmd_len = 0, line_len = 0;
	int master, slave;
	const char *pts;

	master = posix_openpt(O_RDWR | O_NOCTTY);
	if (master < 0 || grantpt(master) < 0 || unlockpt(master) < 0 || !(pts = ptsname(master)))
	{
		perror("pseudo-terminal");
		return 1;
	}
	/* The line stays open and raw while the program that uses it opens and closes it. */
	slave = open(pts, O_RDWR | O_NOCTTY);
	tcgetattr(slave, &tio);
	cfmakeraw(&tio);
	tcsetattr(slave, TCSANOW, &tio);
	snprintf(link_name, sizeof link_name, "COM%s", argc > 1 ? argv[1] : "1");
	unlink(link_name);
	if (symlink(pts, link_name) < 0)
	{
		perror(link_name);
		return 1;
	}
	atexit(remove_link);
	signal(SIGINT, on_signal);
	signal(SIGTERM, on_signal);
	printf("MDB coin changer and bill validator on %s (%s)\n", link_name, pts);
	fflush(stdout);

	fds[0].fd = 0;
	fds[0].events = POLLIN;
	fds[1].fd = master;
	fds[1].events = POLLIN;
	for (;;)
	{
		if (poll(fds, 2, -1) < 0)
			continue;
		if (fds[0].revents)
		{
			ssize_t n = read(0, line + line_len, sizeof line - 1 - line_len);
			char *end;

			if (n <= 0)
				return 0;
			line_len += n;
			line[line_len] = 0;
			while ((end = strchr(line, '\n')) != NULL)
			{
				*end = 0;
				input_line(line);
				line_len -= end + 1 - line;
				memmove(line, end + 1, line_len + 1);
			}
			if (line_len == sizeof line - 1)
				line_len = 0;
		}
		if (fds[1].revents & POLLIN)
		{
			ssize_t n = read(master, cmd + cmd_len, sizeof cmd - cmd_len);

			if (n > 0)
			{
				size_t used;

				cmd_len += n;
				used = commands(master, cmd, cmd_len);
				cmd_len -= used;
				memmove(cmd, cmd + used, cmd_len);
			}
		}
	}
}
