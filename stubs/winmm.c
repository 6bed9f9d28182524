/* Stand-in for winmm.dll (Windows multimedia), only the two wave-out queries that
 * 002_DotnetSpeech/src/aisound.net.cs makes: one output device, described in the WAVEOUTCAPS
 * layout that file declares (48 bytes, the name as 32 bytes of ANSI text). Build:
 *   gcc -shared -fPIC -o libwinmm.so winmm.c */
#include <stdint.h>
#include <string.h>

typedef struct {
    int16_t wMid, wPid;
    int32_t vDriverVersion;
    char szPname[32];
    uint32_t dwFormats;
    int16_t wChannels, wReserved;
} WAVEOUTCAPS;

int waveOutGetNumDevs(void)
{
    return 1;
}

int waveOutGetDevCapsA(uintptr_t id, WAVEOUTCAPS *caps, unsigned size)
{
    if (id != 0)
        return 2;  /* MMSYSERR_BADDEVICEID */
    if (caps == NULL || size < sizeof *caps)
        return 11; /* MMSYSERR_INVALPARAM */
    memset(caps, 0, sizeof *caps);
    caps->vDriverVersion = 0x0100;
    strcpy(caps->szPname, "Stand-in wave output");
    caps->dwFormats = 0x800; /* WAVE_FORMAT_4S16: 44.1 kHz, stereo, 16-bit */
    caps->wChannels = 2;
    return 0;
}
