/*
 * Stand-in for the BU94xx USB/SD audio player (not the real device): a small player model
 * shared by the EZ-USB driver stand-in (kernel32.c) and the serial jig stand-in (jig.c).
 * Its answers are computed from the commands it was told and from the media file
 * ($BU94XX_MEDIA, default media.txt beside this file).
 */
#ifndef PLAYER_H
#define PLAYER_H

#include <stdint.h>

typedef struct player player_t;

/* A new player: media loaded, stopped on the first track of the first inserted medium. */
player_t *player_new(void);
void player_free(player_t *p);

/* Runs one command (the bytes after the slave address, e.g. 50 01 for play). */
void player_command(player_t *p, const uint8_t *cmd, int len);

/* Reads n bytes of the register reg[0] reg[1] (5F00 status, 5Exx window, ...) into out. */
void player_read(player_t *p, const uint8_t *reg, int n, uint8_t *out);

#endif
