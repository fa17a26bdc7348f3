/*
 * Stand-in for the BU94xx USB/SD audio player (not the real device): the player model behind
 * the EZ-USB driver stand-in and the serial jig stand-in. See player.h.
 *
 * Media file: one line per track, fields separated by '|', tracks of one folder together:
 *   medium(USB|SD)|folder|file|codec(MP3|WMA|AAC)|seconds|tag encoding|title|artist|album
 * Tag encodings: ISO-8859-1, SHIFT_JIS, UTF-16 (with BOM), UTF-16BE, UTF-8; empty for no tags.
 * $BU94XX_TRACE names a file to which every command and register read is appended.
 * Memory (5D00 address, 5D01 read into 5E7C): only the mode byte at 84BD is kept, 1 (MODE2), or
 * 0 (MODE3) when $BU94XX_MODE3 is set; every other address reads 0.
 */
#include "player.h"

#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#ifndef MEDIA_DEFAULT
#define MEDIA_DEFAULT "media.txt"
#endif

#define MAX_TRACKS 256
#define NAME_SIZE 64
#define RESUME_SIZE 42

enum { USB = 0, SD = 1 };
enum { STOPPED, PLAYING, PAUSED };

typedef struct {
    int medium;
    char folder[NAME_SIZE];
    char file[NAME_SIZE];
    int codec;                  /* STS5 bits: 00 MP3, 10 WMA, 20 AAC */
    int seconds;
    int tag_code;               /* 5E1C: 0 ISO-8859-1 (also Shift_JIS), 1 UTF-16 BOM, 2 UTF-16BE, 3 UTF-8 */
    int has_tags;
    uint8_t tags[3][NAME_SIZE]; /* title, artist, album, encoded */
} track_t;

struct player {
    track_t tracks[MAX_TRACKS];
    int ntracks;
    int medium;                 /* active medium */
    int cur;                    /* current track */
    int state;
    double pos_ms;
    double last_ms;
    int seek;                   /* +1 FFP, -1 FBP */
    int play_time, skip_time, attenuation;
    int volume, equalizer, repeat;
    int sel_id3, sel_toc;
    uint8_t name[NAME_SIZE];    /* 5E20, word-swapped */
    uint8_t resume[RESUME_SIZE];
    int mem_addr;               /* 5D00 */
    uint8_t mem[4];             /* 5E7C, filled by 5D01 */
    double change_end;          /* end of a device change in progress, 0 for none */
    int change_state;           /* state to go on in after it */
    FILE *trace;
};

static double now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

/* Converts UTF-8 text into enc; the last two bytes of out stay zero. */
static void encode(const char *enc, const char *text, uint8_t *out, size_t size)
{
    iconv_t cd = iconv_open(enc, "UTF-8");
    char *in = (char *)text, *o = (char *)out;
    size_t in_left = strlen(text), out_left = size - 2;

    memset(out, 0, size);
    if (cd == (iconv_t)-1) {
        return;
    }
    iconv(cd, &in, &in_left, &o, &out_left);
    iconv_close(cd);
}

static int count_in(const player_t *p, int medium)
{
    int n = 0;
    for (int i = 0; i < p->ntracks; i++) {
        n += p->tracks[i].medium == medium;
    }
    return n;
}

/* The k-th track of a medium, k wrapping around. */
static int nth(const player_t *p, int medium, int k)
{
    int n = count_in(p, medium);
    if (n == 0) {
        return p->cur;
    }
    k = ((k % n) + n) % n;
    for (int i = 0; i < p->ntracks; i++) {
        if (p->tracks[i].medium == medium && k-- == 0) {
            return i;
        }
    }
    return p->cur;
}

/* Position of a track in its medium, from 0. */
static int rank(const player_t *p, int idx)
{
    int k = 0;
    for (int i = 0; i < idx; i++) {
        k += p->tracks[i].medium == p->tracks[idx].medium;
    }
    return k;
}

/* Folder number of a track in its medium, from 1 (tracks of a folder stand together). */
static int folder_no(const player_t *p, int idx)
{
    int f = 0;
    const char *last = NULL;
    for (int i = 0; i <= idx && i < p->ntracks; i++) {
        if (p->tracks[i].medium != p->tracks[idx].medium) {
            continue;
        }
        if (last == NULL || strcmp(last, p->tracks[i].folder) != 0) {
            f++;
            last = p->tracks[i].folder;
        }
    }
    return f;
}

static int folder_count(const player_t *p, int medium)
{
    int n = count_in(p, medium);
    return n == 0 ? 0 : folder_no(p, nth(p, medium, n - 1));
}

static void trace(player_t *p, const char *kind, const uint8_t *b, int len, int count)
{
    if (p->trace == NULL) {
        return;
    }
    fputs(kind, p->trace);
    if (count >= 0) {
        fprintf(p->trace, " %02X,", count);
    } else {
        fputc(' ', p->trace);
    }
    for (int i = 0; i < len; i++) {
        fprintf(p->trace, "%02X", b[i]);
    }
    fputc('\n', p->trace);
    fflush(p->trace);
}

static void load_media(player_t *p, const char *path)
{
    static const char *encodings[] = { "ISO-8859-1", "UTF-16", "UTF-16BE", "UTF-8", "SHIFT_JIS" };
    static const int codes[] = { 0, 1, 2, 3, 0 };
    char line[1024];
    FILE *f = fopen(path, "r");

    if (f == NULL) {
        return;
    }
    while (p->ntracks < MAX_TRACKS && fgets(line, sizeof line, f) != NULL) {
        char *rest = line, *field[9];
        int n = 0;
        track_t *t = &p->tracks[p->ntracks];

        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '#' || line[0] == '\0') {
            continue;
        }
        while (n < 9 && rest != NULL) {
            field[n++] = strsep(&rest, "|");
        }
        if (n < 5) {
            continue;
        }
        memset(t, 0, sizeof *t);
        t->medium = strcmp(field[0], "SD") == 0 ? SD : USB;
        snprintf(t->folder, sizeof t->folder, "%s", field[1]);
        snprintf(t->file, sizeof t->file, "%s", field[2]);
        t->codec = strcmp(field[3], "WMA") == 0 ? 0x10 : strcmp(field[3], "AAC") == 0 ? 0x20 : 0x00;
        t->seconds = atoi(field[4]);
        for (int e = 0; n == 9 && e < 5; e++) {
            if (strcmp(field[5], encodings[e]) == 0) {
                t->has_tags = 1;
                t->tag_code = codes[e];
                for (int k = 0; k < 3; k++) {
                    encode(encodings[e], field[6 + k], t->tags[k], NAME_SIZE);
                }
            }
        }
        p->ntracks++;
    }
    fclose(f);
}

player_t *player_new(void)
{
    player_t *p = calloc(1, sizeof *p);
    const char *media = getenv("BU94XX_MEDIA");
    const char *trace_file = getenv("BU94XX_TRACE");

    load_media(p, media != NULL && *media != '\0' ? media : MEDIA_DEFAULT);
    if (trace_file != NULL && *trace_file != '\0') {
        p->trace = fopen(trace_file, "a");
    }
    p->medium = count_in(p, USB) > 0 ? USB : SD;
    p->cur = nth(p, p->medium, 0);
    p->state = STOPPED;
    p->volume = 16;
    p->last_ms = now_ms();
    return p;
}

void player_free(player_t *p)
{
    if (p->trace != NULL) {
        fclose(p->trace);
    }
    free(p);
}

static void select_track(player_t *p, int idx)
{
    p->cur = idx;
    p->pos_ms = 0;
}

/* At the end of a track the next one on the medium plays (the repeat byte is only reported). */
static void track_end(player_t *p)
{
    select_track(p, nth(p, p->medium, rank(p, p->cur) + 1));
}

/* Moves the play position on by the time passed; seeking plays play_time and skips skip_time. */
static void advance(player_t *p)
{
    double now = now_ms();
    double rate = 1.0;

    if (p->change_end > 0 && now >= p->change_end) {
        p->change_end = 0;
        p->medium = 1 - p->medium;
        select_track(p, nth(p, p->medium, 0));
        p->seek = 0;
        p->state = p->change_state;
    }
    if (p->seek != 0) {
        rate = p->play_time > 0 ? (p->play_time + p->seek * p->skip_time) / (double)p->play_time : 4.0 * p->seek;
    }
    if (p->state == PLAYING && p->ntracks > 0) {
        p->pos_ms += (now - p->last_ms) * rate;
        if (p->pos_ms < 0) {
            p->pos_ms = 0;
        }
        if (p->pos_ms >= p->tracks[p->cur].seconds * 1000.0) {
            track_end(p);
        }
    }
    p->last_ms = now;
}

static void folder_step(player_t *p, int dir)
{
    int folders = folder_count(p, p->medium);
    int target = ((folder_no(p, p->cur) - 1 + dir) % folders + folders) % folders + 1;

    for (int k = 0; k < count_in(p, p->medium); k++) {
        if (folder_no(p, nth(p, p->medium, k)) == target) {
            select_track(p, nth(p, p->medium, k));
            return;
        }
    }
}

/* 55 xx yy 00: xx 01 FF, 02 FB, 03 folder+, 04 folder-, 05 10+, 06 10-; yy 00 move, 01 move and
 * play, 02 seek start, 03 seek stop (FF/FB). */
static void skip(player_t *p, int what, int how)
{
    static const int steps[] = { 0, 1, -1, 0, 0, 10, -10 };

    if (what < 1 || what > 6 || p->ntracks == 0) {
        return;
    }
    if (how == 2 || how == 3) {
        p->seek = how == 3 || what > 2 ? 0 : what == 1 ? 1 : -1;
        return;
    }
    if (what == 3 || what == 4) {
        folder_step(p, what == 3 ? 1 : -1);
    } else {
        select_track(p, nth(p, p->medium, rank(p, p->cur) + steps[what]));
    }
    if (how == 1) {
        p->state = PLAYING;
    }
}

static void put16(uint8_t *b, int v)
{
    b[0] = v & 0xFF;
    b[1] = (v >> 8) & 0xFF;
}

static void put32(uint8_t *b, long v)
{
    put16(b, v & 0xFFFF);
    put16(b + 2, (v >> 16) & 0xFFFF);
}

/* Resume block: 01, medium, folder id, file id (LE16), position in ms (LE32), zeros. */
static void resume_block(const player_t *p, uint8_t *b)
{
    memset(b, 0, RESUME_SIZE);
    b[0] = 0x01;
    b[1] = p->medium;
    put16(b + 2, folder_no(p, p->cur));
    put16(b + 4, rank(p, p->cur) + 1);
    put32(b + 6, (long)p->pos_ms);
}

static void play_resume(player_t *p)
{
    const uint8_t *b = p->resume;
    int medium = b[1];
    int file = b[4] | b[5] << 8;
    long pos = b[6] | b[7] << 8 | b[8] << 16 | (long)b[9] << 24;

    if (b[0] == 0x01 && medium <= SD && file >= 1 && file <= count_in(p, medium)) {
        p->medium = medium;
        select_track(p, nth(p, medium, file - 1));
        if (pos < p->tracks[p->cur].seconds * 1000L) {
            p->pos_ms = pos;
        }
    }
    p->seek = 0;
    p->state = PLAYING;
}

/* 5F04..5F08: title, artist, album (in their tag encoding), file name, folder name (UTF-16LE)
 * into the name buffer, each 16-bit word swapped as the device sends it. */
static void fetch_name(player_t *p, int which)
{
    const track_t *t = &p->tracks[p->cur];
    uint8_t raw[NAME_SIZE] = { 0 };

    if (which <= 6 && t->has_tags) {
        memcpy(raw, t->tags[which - 4], NAME_SIZE);
    } else if (which == 7) {
        encode("UTF-16LE", t->file, raw, NAME_SIZE);
    } else if (which == 8) {
        encode("UTF-16LE", t->folder, raw, NAME_SIZE);
    }
    for (int i = 0; i < NAME_SIZE; i += 2) {
        p->name[i] = raw[i + 1];
        p->name[i + 1] = raw[i];
    }
}

void player_command(player_t *p, const uint8_t *c, int len)
{
    trace(p, "CMD", c, len, -1);
    advance(p);
    if (len < 2) {
        return;
    }
    switch (c[0]) {
    case 0x50:
        if (c[1] == 0x01) {
            p->state = PLAYING;
        } else if (c[1] == 0x02 && p->state == PLAYING) {
            p->state = PAUSED;
        } else if (c[1] == 0x03) {
            p->state = STOPPED;
            p->pos_ms = 0;
            p->seek = 0;
        } else if (c[1] == 0x08 && count_in(p, 1 - p->medium) > 0 && p->change_end == 0) {
            /* Both media inserted: about a second in the change state (see status()), then the
             * other medium's first track, in the state the player was in (advance()). */
            p->change_state = p->state;
            p->change_end = now_ms() + 1000;
            p->state = STOPPED;
        }
        break;
    case 0x51:
        if (c[1] >= 0x41 && c[1] <= 0x47 && len >= 8) {
            memcpy(p->resume + (c[1] - 0x41) * 6, c + 2, 6);
        } else if (c[1] == 0x48) {
            play_resume(p);
        }
        break;
    case 0x52:
        p->equalizer = c[1] & 0x0F;
        break;
    case 0x53:
        p->volume = c[1] & 0x1F;
        break;
    case 0x54:
        p->repeat = c[1] & 0x0F;
        break;
    case 0x55:
        if (len >= 3) {
            skip(p, c[1], c[2]);
        }
        break;
    case 0x56:
        p->sel_id3 = c[1] != 0;
        break;
    case 0x57:
        p->sel_toc = c[1] != 0;
        break;
    case 0x5B:
        if (c[1] == 0x00 && len >= 6) {
            p->play_time = c[2] | c[3] << 8;
            p->skip_time = c[4] | c[5] << 8;
        } else if (c[1] == 0x01 && len >= 3) {
            p->attenuation = c[2];
        }
        break;
    case 0x5D:
        if (c[1] == 0x00 && len >= 4) {
            p->mem_addr = c[2] | c[3] << 8;
        } else if (c[1] == 0x01) {
            for (int i = 0; i < 4; i++) {
                p->mem[i] = p->mem_addr + i == 0x84BD && getenv("BU94XX_MODE3") == NULL;
            }
        }
        break;
    case 0x5F:
        if (c[1] >= 0x04 && c[1] <= 0x08) {
            fetch_name(p, c[1]);
        }
        break;
    }
}

static void status(const player_t *p, uint8_t *s)
{
    const track_t *t = &p->tracks[p->cur];
    int loaded = p->state != STOPPED;
    int usb = count_in(p, USB) > 0, sd = count_in(p, SD) > 0;

    s[0] = (p->state == PLAYING ? 0x01 : p->state == PAUSED ? 0x02 : 0x04)
        | (p->sel_id3 ? 0x20 : 0) | (p->sel_toc ? 0x10 : 0);
    s[1] = (usb ? 0xA0 : 0) | (sd ? 0x50 : 0);
    if (usb || sd) {
        s[1] |= (p->medium == USB ? 0x08 : 0x04) | (loaded ? (p->medium == USB ? 0x02 : 0x01) : 0);
    }
    s[2] = (loaded ? 0x40 : 0) | (loaded && t->has_tags ? 0x10 : 0) | (usb ? 0x02 : 0) | (sd ? 0x01 : 0);
    s[3] = p->repeat;
    s[4] = t->codec | (p->seek < 0 ? 0x08 : 0) | (p->seek > 0 ? 0x04 : 0);
    s[5] = p->volume;
    if (p->change_end > 0) {
        /* Changing device: both media inserted, no file, media or play device, nothing to fetch. */
        s[1] = 0xC0;
        s[2] = 0;
    }
}

void player_read(player_t *p, const uint8_t *reg, int n, uint8_t *out)
{
    uint8_t buf[128] = { 0 };
    int from = 0;

    trace(p, "READ", reg, 2, n);
    advance(p);
    if (reg[0] == 0x5E) {
        const track_t *t = &p->tracks[p->cur];
        buf[0x05] = p->volume;
        buf[0x06] = p->equalizer << 4;
        put16(buf + 0x10, folder_count(p, USB));
        put32(buf + 0x12, count_in(p, USB));
        put16(buf + 0x16, folder_count(p, SD));
        put32(buf + 0x18, count_in(p, SD));
        buf[0x1C] = t->tag_code;
        memcpy(buf + 0x20, p->name, NAME_SIZE);
        memcpy(buf + 0x7C, p->mem, sizeof p->mem);
        from = reg[1];
    } else if (reg[0] == 0x5F && reg[1] == 0x00) {
        status(p, buf);
    } else if (reg[0] == 0x5F && reg[1] == 0x01 && p->change_end == 0) {
        int sec = (int)(p->pos_ms / 1000);
        int m = sec / 60 % 100, s = sec % 60;
        put16(buf, folder_no(p, p->cur));
        put16(buf + 2, rank(p, p->cur) + 1);
        buf[4] = (s / 10) << 4 | s % 10;
        buf[5] = (m / 10) << 4 | m % 10;
    } else if (reg[0] == 0x5F && reg[1] == 0x09) {
        resume_block(p, buf);
    } else if (reg[0] == 0x5F && reg[1] == 0x10) {
        buf[0] = 0x12;
    }
    for (int i = 0; i < n; i++) {
        out[i] = from + i < (int)sizeof buf ? buf[from + i] : 0;
    }
}
