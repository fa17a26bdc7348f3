/*
 * Stand-in for the EZ-USB (FX2) driver and the BU94xx player behind it (not the real driver):
 * libkernel32.so with the three kernel32 calls Fx2Communication makes. CreateFile opens
 * \\.\ezusb-0, a freshly plugged player each time, unless $BU94XX_NODEVICE is set (unplugged).
 * DeviceIoControl answers the string descriptors, halt/run/download, and the bulk pipes:
 *   pipe 0  10 len 40 <bytes>  write a command, or select a register for the next read
 *           11 n 40 <reg>      read n bytes of the selected register
 *           70 ...             interrupt status (none pending)
 *   pipe 1  response packets  xx 00 <up to 62 data bytes>; byte 1 not 0 means "nothing yet"
 *           11 9E              time-out: the player does not answer, while $BU94XX_NOANSWER is set
 */
#include "player.h"

#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define IOCTL(index, method) ((0x22u << 16) | ((0x800u + (index)) << 2) | (method))
#define IOCTL_VENDOR_REQUEST IOCTL(5, 0)
#define IOCTL_ANCHOR_DOWNLOAD IOCTL(7, 0)
#define IOCTL_GET_STRING_DESCRIPTOR IOCTL(17, 0)
#define IOCTL_BULK_READ IOCTL(19, 2)
#define IOCTL_BULK_WRITE IOCTL(20, 1)

#define INVALID_HANDLE ((void *)(intptr_t)-1)
#define MAX_HANDLES 64
#define PACKET 64
#define QUEUE 8

typedef struct {
    player_t *player;
    uint8_t reg[2];
    uint8_t queue[QUEUE][PACKET];
    int head, count;
} device_t;

static device_t *devices[MAX_HANDLES];

static device_t *lookup(void *handle)
{
    intptr_t h = (intptr_t)handle;
    return h > 0 && h < MAX_HANDLES ? devices[h] : NULL;
}

void *CreateFile(const char *name, uint32_t access, uint32_t share, uint32_t attributes,
                 uint32_t disposition, uint32_t flags, uint32_t template_file)
{
    if (getenv("BU94XX_NODEVICE") != NULL || strcmp(name, "\\\\.\\ezusb-0") != 0) {
        return INVALID_HANDLE;
    }
    for (intptr_t h = 1; h < MAX_HANDLES; h++) {
        if (devices[h] == NULL) {
            devices[h] = calloc(1, sizeof(device_t));
            devices[h]->player = player_new();
            return (void *)h;
        }
    }
    return INVALID_HANDLE;
}

int CloseHandle(void *handle)
{
    device_t *d = lookup(handle);
    if (d == NULL) {
        return 0;
    }
    player_free(d->player);
    free(d);
    devices[(intptr_t)handle] = NULL;
    return 1;
}

static void push(device_t *d, const uint8_t *packet)
{
    if (d->count < QUEUE) {
        memcpy(d->queue[(d->head + d->count++) % QUEUE], packet, PACKET);
    }
}

static void bulk_write(device_t *d, const uint8_t *b)
{
    const uint8_t *c = b + 3;
    int len = b[1];

    if (b[0] == 0x10) {
        if (len >= 2) {
            d->reg[0] = c[0];
            d->reg[1] = c[1];
        }
        /* 5Exx and 5F00..5F03, 5F09.. only select a register; 5F04..5F08 fill the name buffer */
        if (!(len == 2 && (c[0] == 0x5E || (c[0] == 0x5F && (c[1] < 0x04 || c[1] > 0x08))))) {
            player_command(d->player, c, len);
        }
    } else if (b[0] == 0x11 && getenv("BU94XX_NOANSWER") != NULL) {
        uint8_t packet[PACKET] = { 0x11, 0x9E };
        push(d, packet);
    } else if (b[0] == 0x11) {
        uint8_t data[256];
        player_read(d->player, d->reg, len, data);
        for (int off = 0; off < len; off += PACKET - 2) {
            uint8_t packet[PACKET] = { 0x11, 0x00 };
            memcpy(packet + 2, data + off, len - off < PACKET - 2 ? len - off : PACKET - 2);
            push(d, packet);
        }
    } else if (b[0] == 0x70) {
        uint8_t packet[PACKET] = { 0x70, 0x00, 0x00 };
        push(d, packet);
    }
}

static void bulk_read(device_t *d, uint8_t *out)
{
    if (d->count == 0) {
        uint8_t empty[PACKET] = { 0x00, 0xFF };
        memcpy(out, empty, PACKET);
        return;
    }
    memcpy(out, d->queue[d->head], PACKET);
    d->head = (d->head + 1) % QUEUE;
    d->count--;
}

int DeviceIoControl(void *handle, uint32_t code, void *in, uint32_t in_size, void *out,
                    int32_t out_size, uint32_t *returned, uint32_t overlapped)
{
    device_t *d = lookup(handle);
    uint32_t pipe = in_size >= 4 && in != NULL ? *(uint32_t *)in : 0;

    if (d == NULL) {
        return 0;
    }
    *returned = 0;
    switch (code) {
    case IOCTL_GET_STRING_DESCRIPTOR: {
        int index = *(uint8_t *)in;
        const char *s = index == 1 ? "BRANORIA" : index == 2 ? "BU94XX Control" : NULL;
        uint8_t *o = out;
        int len = s != NULL ? (int)strlen(s) : 0;
        if (s == NULL || out_size < 2 + 2 * len) {
            return 0;
        }
        o[0] = 2 + 2 * len;
        o[1] = 0x03;
        for (int i = 0; i < len; i++) {
            o[2 + 2 * i] = s[i];
            o[3 + 2 * i] = 0;
        }
        *returned = o[0];
        return 1;
    }
    case IOCTL_VENDOR_REQUEST:
    case IOCTL_ANCHOR_DOWNLOAD:
        return 1;
    case IOCTL_BULK_WRITE:
        if (pipe != 0 || out_size < PACKET) {
            return 0;
        }
        bulk_write(d, out);
        *returned = out_size;
        return 1;
    case IOCTL_BULK_READ:
        if (pipe != 1 || out_size < PACKET) {
            return 0;
        }
        bulk_read(d, out);
        *returned = PACKET;
        return 1;
    }
    return 0;
}
