/*
 * Stand-in for ChCardOCR.dll, the Windows native card recogniser, which can't be had here.
 * Built as libChCardOCR.so, it recognises the card image with Tesseract and reads its printed
 * lines of the form "Label: value" into CARDID_DATA as Service declares it.
 * isRecogCardIDDib is not provided: nothing calls it.
 */
#include <iconv.h>
#include <stdint.h>
#include <string.h>
#include <tesseract/capi.h>
#include <leptonica/allheaders.h>

#define FIELD_COUNT 20
#define NAME_CHARS 30
#define VALUE_CHARS 50

#pragma pack(push, 1)
typedef struct
{
    uint32_t left, top, right, bottom;
} RECT_DATA;

typedef struct
{
    uint16_t wType;
    uint32_t nFieldNum;
    uint32_t nCharNum[FIELD_COUNT];
    uint16_t FieldName[FIELD_COUNT * NAME_CHARS];
    uint32_t FieldLang[FIELD_COUNT];
    uint16_t FieldValue[FIELD_COUNT * VALUE_CHARS];
    RECT_DATA FieldRect[FIELD_COUNT];
} CARDID_DATA;
#pragma pack(pop)

/* Converts with iconv into out (outSize bytes, cut off where it is full); returns bytes written. */
static size_t convert(const char *to, const char *from, char *in, size_t inSize, char *out, size_t outSize)
{
    iconv_t cd = iconv_open(to, from);
    size_t left = outSize;
    iconv(cd, &in, &inSize, &out, &left);
    iconv_close(cd);
    return outSize - left;
}

/* Copies text to the UTF-16 slot of chars characters; returns the characters written. */
static uint32_t put_field(uint16_t *slot, size_t chars, char *text)
{
    return convert("UTF-16LE", "UTF-8", text, strlen(text), (char *)slot, chars * 2) / 2;
}

/* Cuts the white space at both ends of s in place. */
static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t')
    {
        s++;
    }
    size_t n = strlen(s);
    while (n > 0 && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r'))
    {
        s[--n] = '\0';
    }
    return s;
}

/*
 * filename is UTF-16 with Windows separators. Returns the number of fields read, 0 when none,
 * and -1 when the image can't be read.
 */
int isRecogCardIDFile(const uint16_t *filename, CARDID_DATA *pResult)
{
    char path[4096] = { 0 };
    size_t units = 0;
    while (filename[units] != 0)
    {
        units++;
    }
    convert("UTF-8", "UTF-16LE", (char *)filename, units * 2, path, sizeof(path) - 1);
    for (char *c = path; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }

    memset(pResult, 0, sizeof(CARDID_DATA));
    struct Pix *pix = pixRead(path);
    if (pix == NULL)
    {
        return -1;
    }
    TessBaseAPI *api = TessBaseAPICreate();
    if (TessBaseAPIInit3(api, NULL, "eng") != 0)
    {
        TessBaseAPIDelete(api);
        pixDestroy(&pix);
        return -1;
    }
    TessBaseAPISetImage2(api, pix);
    char *text = TessBaseAPIGetUTF8Text(api);
    int isBack = 0;
    char *rest = NULL;
    for (char *line = text ? strtok_r(text, "\n", &rest) : NULL; line && pResult->nFieldNum < FIELD_COUNT;
         line = strtok_r(NULL, "\n", &rest))
    {
        char *colon = strchr(line, ':');
        if (colon == NULL)
        {
            continue;
        }
        *colon = '\0';
        char *label = trim(line);
        char *value = trim(colon + 1);
        if (*label == '\0' || *value == '\0')
        {
            continue;
        }
        uint32_t i = pResult->nFieldNum++;
        put_field(pResult->FieldName + i * NAME_CHARS, NAME_CHARS, label);
        pResult->nCharNum[i] = put_field(pResult->FieldValue + i * VALUE_CHARS, VALUE_CHARS, value);
        isBack |= strcmp(label, "Police Unit") == 0 || strcmp(label, "Valid Date") == 0;
    }
    pResult->wType = isBack ? 0 : 1;

    TessDeleteText(text);
    TessBaseAPIEnd(api);
    TessBaseAPIDelete(api);
    pixDestroy(&pix);
    return (int)pResult->nFieldNum;
}
