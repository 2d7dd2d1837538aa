// Stands in for Tolk.dll (the screen reader bridge the companion speaks through).
// Each text Tolk_Output is asked to speak is appended as one UTF-8 line "<interrupt 0|1>\t<text>" to the file
// named by the environment variable TOLK_STUB_OUTPUT; with no such variable there is no speech output.
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static int loaded;

void Tolk_Load(void) { loaded = 1; }
void Tolk_Unload(void) { loaded = 0; }
int Tolk_IsLoaded(void) { return loaded; }
int Tolk_HasSpeech(void) { return loaded && getenv("TOLK_STUB_OUTPUT") != NULL; }

// The text arrives as UTF-16 (wchar_t on Windows); it is written as UTF-8.
int Tolk_Output(const uint16_t *text, int interrupt)
{
    const char *path = getenv("TOLK_STUB_OUTPUT");
    FILE *file;
    if (!loaded || path == NULL || text == NULL || (file = fopen(path, "ab")) == NULL)
        return 0;
    fprintf(file, "%d\t", interrupt ? 1 : 0);
    for (; *text; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c < 0x80)
            fputc(c, file);
        else if (c < 0x800)
            fprintf(file, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(file, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(file, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
    fputc('\n', file);
    fclose(file);
    return 1;
}
