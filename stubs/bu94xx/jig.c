/*
 * Stand-in for the serial test jig and the BU94xx player behind it (not the real jig): opens a
 * pseudo-terminal, prints its device path (and links it to the path given as the argument, if
 * any), and answers the jig's text lines from the same player model as the EZ-USB stand-in:
 *   COM, PON, POFF        acknowledged
 *   SER<hex>, <hex>       a command (the bare form is how the resume block is written)
 *   SERR<count>,<reg>     count bytes of the register, in hex, 16 a line, comma-separated
 * Every reply ends with "CMD OK."; an unknown line gets an "ERR:" line. Nothing is sent unasked.
 */
#define _GNU_SOURCE
#include "player.h"

#include <ctype.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

/* Parses an even number of hex digits; -1 when the text is anything else. */
static int parse_hex(const char *s, uint8_t *out, int size)
{
    int n = 0;

    if (*s == '\0' || strlen(s) % 2 != 0) {
        return -1;
    }
    for (; *s != '\0'; s += 2) {
        unsigned v;
        if (!isxdigit((unsigned char)s[0]) || !isxdigit((unsigned char)s[1]) || n >= size) {
            return -1;
        }
        sscanf(s, "%2x", &v);
        out[n++] = (uint8_t)v;
    }
    return n;
}

static void answer(int fd, player_t *p, const char *line)
{
    char reply[1024] = "";
    uint8_t b[256];
    unsigned count;
    char reg[8];
    int n;

    if (strcmp(line, "COM") == 0 || strcmp(line, "PON") == 0 || strcmp(line, "POFF") == 0) {
        strcpy(reply, "CMD OK.\n");
    } else if (strncmp(line, "SERR", 4) == 0) {
        if (sscanf(line + 4, "%x,%4s", &count, reg) == 2 && count <= sizeof b && parse_hex(reg, b + 128, 2) == 2) {
            uint8_t data[256];
            player_read(p, b + 128, count, data);
            for (unsigned i = 0; i < count; i++) {
                sprintf(reply + strlen(reply), "%02X%s", data[i], i % 16 == 15 || i == count - 1 ? "\n" : ",");
            }
            strcat(reply, "CMD OK.\n");
        } else {
            strcpy(reply, "ERR: bad read\n");
        }
    } else if ((n = parse_hex(strncmp(line, "SER", 3) == 0 ? line + 3 : line, b, sizeof b)) > 0) {
        player_command(p, b, n);
        strcpy(reply, "CMD OK.\n");
    } else {
        strcpy(reply, "ERR: unknown command\n");
    }
    if (write(fd, reply, strlen(reply)) < 0) {
        perror("write");
    }
}

int main(int argc, char **argv)
{
    int master = posix_openpt(O_RDWR | O_NOCTTY);
    struct termios raw;
    char line[512], c;
    size_t len = 0;
    player_t *p;
    int slave;

    if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) {
        perror("posix_openpt");
        return 1;
    }
    /* Kept open, in raw mode, so that the line stays up between the clients' opens. */
    slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    tcgetattr(slave, &raw);
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);
    if (argc > 1) {
        unlink(argv[1]);
        if (symlink(ptsname(master), argv[1]) != 0) {
            perror("symlink");
            return 1;
        }
    }
    printf("%s\n", ptsname(master));
    fflush(stdout);

    p = player_new();
    while (read(master, &c, 1) == 1) {
        if (c == '\r') {
            continue;
        }
        if (c != '\n') {
            if (len < sizeof line - 1) {
                line[len++] = c;
            }
            continue;
        }
        line[len] = '\0';
        len = 0;
        answer(master, p, line);
    }
    player_free(p);
    return 0;
}
