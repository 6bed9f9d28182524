/* Stand-in for aisound.dll, the iFlytek AISound text-to-speech engine that
 * 002_DotnetSpeech/src/aisound.net.cs calls through P/Invoke. There is no engine and no sound
 * device here: Speak writes the text (UTF-8) to standard output as "[aisound] <text>" and then
 * counts as speaking for a time proportional to the text length (shorter at higher speed);
 * Pause/Resume/Stop act on that time. Parameters (0 voice, 1 speed, 2 volume, 3 pitch,
 * 4 device) are only kept. Windows BOOL results are ints. Build:
 *   gcc -shared -fPIC -o libaisound.so aisound.c -lpthread */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

static const uint16_t *voices[] = { u"女声", u"男声" };
static pthread_mutex_t gate = PTHREAD_MUTEX_INITIALIZER;
static int inited, paused;
static int param[5] = { 0, 75, 75, 50, -1 };
static double until, left; /* end of speech (ms on the monotonic clock); time left while paused */

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

int InitTTS(int ver)
{
    inited = 1;
    return 1;
}

int GetVoiceCount(void)
{
    return inited ? 2 : 0;
}

/* The caller's buffer holds 32 UTF-16 units; the name with its terminator fits. */
void GetVoiceName(int vid, uint16_t *name)
{
    int i = 0;
    if (inited && vid >= 0 && vid < 2)
        for (; voices[vid][i] && i < 31; i++)
            name[i] = voices[vid][i];
    name[i] = 0;
}

void SetParam(int type, int value)
{
    if (type >= 0 && type < 5)
        param[type] = value;
}

int IsSpeaking(void)
{
    pthread_mutex_lock(&gate);
    int r = paused || now() < until;
    pthread_mutex_unlock(&gate);
    return r;
}

/* UTF-16 (with surrogate pairs) to UTF-8, written with one write() so lines do not mix. */
void Speak(const uint16_t *text)
{
    if (!inited || text == NULL)
        return;
    size_t n = 0, len = 0;
    while (text[len])
        len++;
    char *buf = malloc(16 + 4 * len), *p;
    if (buf == NULL)
        return;
    memcpy(buf, "[aisound] ", 10);
    p = buf + 10;
    for (size_t i = 0; i < len; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80)
            *p++ = c;
        else if (c < 0x800)
            *p++ = 0xC0 | c >> 6, *p++ = 0x80 | (c & 0x3F);
        else if (c < 0x10000)
            *p++ = 0xE0 | c >> 12, *p++ = 0x80 | (c >> 6 & 0x3F), *p++ = 0x80 | (c & 0x3F);
        else
            *p++ = 0xF0 | c >> 18, *p++ = 0x80 | (c >> 12 & 0x3F), *p++ = 0x80 | (c >> 6 & 0x3F), *p++ = 0x80 | (c & 0x3F);
        n++;
    }
    *p++ = '\n';
    ssize_t w = write(1, buf, p - buf);
    free(buf);
    if (w < 0)
        return;
    /* 300 ms a character at speed 0, 150 at the default 75, 100 at 100 */
    pthread_mutex_lock(&gate);
    paused = 0;
    until = now() + n * (300 - 2 * param[1]);
    pthread_mutex_unlock(&gate);
}

void Stop(void)
{
    pthread_mutex_lock(&gate);
    paused = 0;
    until = 0;
    pthread_mutex_unlock(&gate);
}

void Pause(void)
{
    pthread_mutex_lock(&gate);
    if (!paused && now() < until) {
        paused = 1;
        left = until - now();
    }
    pthread_mutex_unlock(&gate);
}

void Resume(void)
{
    pthread_mutex_lock(&gate);
    if (paused) {
        paused = 0;
        until = now() + left;
    }
    pthread_mutex_unlock(&gate);
}
