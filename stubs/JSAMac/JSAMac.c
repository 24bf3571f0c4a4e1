/*
 * Stand-in for the JPKI basic-data library libJSAMac.dylib (JPKIGetBasicDataMac, JPKIFreeBasicDataMac) that
 * the Mac program loads through src/JPKIAPI.cs, for running on Linux. The real library reads the holder's
 * basic data from a card's signing certificate; this one reads it from the X.509 certificate it is given:
 *   name        : the subject's commonName (2.5.4.3), as UTF-16 (the struct's strings are CharSet.Unicode)
 *   dateOfBirth : the dateOfBirth attribute (1.3.6.1.5.5.7.9.1, GeneralizedTime) of the certificate's
 *                 subjectDirectoryAttributes extension (2.5.29.9), as "YYYYMMDD" (an 8-bit string)
 * address, gender and the substitute characters are left NULL. Returns 0 when both values were found,
 * 1 when the certificate parsed but lacks one (the found one is still set), -1 when it does not parse.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    unsigned int len;
    unsigned char *data;
} JPKI_CertBinaryData;

typedef struct {
    uint16_t *name;
    uint16_t *address;
    char *gender;
    char *dateOfBirth;
    char *substituteCharacterOfName;
    char *substituteCharacterOfAddress;
} JPKI_BasicData;

typedef struct {
    const unsigned char *p;
    size_t len;
} span;

/* Reads one DER element at *pos (before end): its tag and contents; moves *pos past it. */
static int next(const unsigned char **pos, const unsigned char *end, int *tag, span *content)
{
    const unsigned char *q = *pos;
    size_t len;
    if (q >= end || (*q & 0x1f) == 0x1f) return -1;
    *tag = *q++;
    if (q >= end) return -1;
    len = *q++;
    if (len & 0x80) {
        int n = len & 0x7f;
        if (n == 0 || n > 4 || end - q < n) return -1;
        for (len = 0; n > 0; n--) len = (len << 8) | *q++;
    }
    if ((size_t)(end - q) < len) return -1;
    content->p = q;
    content->len = len;
    *pos = q + len;
    return 0;
}

static int is_oid(span s, const unsigned char *oid, size_t n)
{
    return s.len == n && memcmp(s.p, oid, n) == 0;
}

static void put16(uint16_t *out, size_t *n, uint32_t c)
{
    if (c >= 0x10000) {
        c -= 0x10000;
        out[(*n)++] = (uint16_t)(0xD800 | (c >> 10));
        out[(*n)++] = (uint16_t)(0xDC00 | (c & 0x3FF));
    } else {
        out[(*n)++] = (uint16_t)c;
    }
}

/* A directory string (UTF8String, PrintableString, IA5String, T61String or BMPString) as UTF-16. */
static uint16_t *to_utf16(int tag, span s)
{
    uint16_t *out = malloc((s.len + 1) * sizeof(uint16_t));
    size_t i = 0, n = 0;
    if (out == NULL) return NULL;
    if (tag == 0x1E) { /* BMPString: UTF-16BE */
        for (; i + 1 < s.len; i += 2) out[n++] = (uint16_t)((s.p[i] << 8) | s.p[i + 1]);
    } else if (tag == 0x0C) { /* UTF8String */
        while (i < s.len) {
            uint32_t c = s.p[i];
            int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            if (more) c &= 0x3F >> more;
            for (i++; more > 0 && i < s.len; more--, i++) c = (c << 6) | (s.p[i] & 0x3F);
            put16(out, &n, c);
        }
    } else { /* the 8-bit string types */
        for (; i < s.len; i++) out[n++] = s.p[i];
    }
    out[n] = 0;
    return out;
}

static const unsigned char OID_CN[] = { 0x55, 0x04, 0x03 };
static const unsigned char OID_SUBJECT_DIRECTORY_ATTRIBUTES[] = { 0x55, 0x1D, 0x09 };
static const unsigned char OID_DATE_OF_BIRTH[] = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x09, 0x01 };

/* Name: SEQUENCE OF SET OF SEQUENCE { type, value }; the first commonName. */
static uint16_t *common_name(span name)
{
    const unsigned char *p = name.p, *end = name.p + name.len;
    int tag;
    span set, atv, type, value;
    while (next(&p, end, &tag, &set) == 0) {
        const unsigned char *q = set.p, *qend = set.p + set.len;
        while (next(&q, qend, &tag, &atv) == 0) {
            const unsigned char *r = atv.p, *rend = atv.p + atv.len;
            int vtag;
            if (next(&r, rend, &tag, &type) == 0 && tag == 0x06 && is_oid(type, OID_CN, sizeof OID_CN)
                && next(&r, rend, &vtag, &value) == 0)
                return to_utf16(vtag, value);
        }
    }
    return NULL;
}

/* Extensions: SEQUENCE OF { extnID, critical?, extnValue }; dateOfBirth in subjectDirectoryAttributes. */
static char *date_of_birth(span extensions)
{
    const unsigned char *p = extensions.p, *end = extensions.p + extensions.len;
    int tag;
    span ext, field, attrs, attr, values, value;
    while (next(&p, end, &tag, &ext) == 0) {
        const unsigned char *q = ext.p, *qend = ext.p + ext.len;
        if (next(&q, qend, &tag, &field) != 0 || tag != 0x06
            || !is_oid(field, OID_SUBJECT_DIRECTORY_ATTRIBUTES, sizeof OID_SUBJECT_DIRECTORY_ATTRIBUTES))
            continue;
        while (next(&q, qend, &tag, &field) == 0 && tag != 0x04)
            ; /* skips "critical" */
        if (tag != 0x04) return NULL;
        q = field.p;
        qend = field.p + field.len;
        if (next(&q, qend, &tag, &attrs) != 0 || tag != 0x30) return NULL;
        q = attrs.p;
        qend = attrs.p + attrs.len;
        while (next(&q, qend, &tag, &attr) == 0) {
            const unsigned char *r = attr.p, *rend = attr.p + attr.len;
            if (next(&r, rend, &tag, &field) != 0 || tag != 0x06
                || !is_oid(field, OID_DATE_OF_BIRTH, sizeof OID_DATE_OF_BIRTH)
                || next(&r, rend, &tag, &values) != 0 || tag != 0x31)
                continue;
            r = values.p;
            if (next(&r, values.p + values.len, &tag, &value) == 0 && tag == 0x18 && value.len >= 8) {
                char *date = malloc(9);
                if (date != NULL) {
                    memcpy(date, value.p, 8);
                    date[8] = '\0';
                }
                return date;
            }
        }
    }
    return NULL;
}

int JPKIGetBasicDataMac(JPKI_CertBinaryData *certData, JPKI_BasicData *basicData)
{
    const unsigned char *p, *end;
    int tag, index = 0;
    span cert, tbs, item, subject = { NULL, 0 }, extensions = { NULL, 0 };
    if (certData == NULL || certData->data == NULL || basicData == NULL) return -1;
    memset(basicData, 0, sizeof *basicData);
    p = certData->data;
    if (next(&p, p + certData->len, &tag, &cert) != 0 || tag != 0x30) return -1;
    p = cert.p;
    if (next(&p, cert.p + cert.len, &tag, &tbs) != 0 || tag != 0x30) return -1;
    /* TBSCertificate: [0] version?, serial, signature, issuer, validity, subject, spki, [1]?, [2]?, [3] extensions? */
    p = tbs.p;
    end = tbs.p + tbs.len;
    while (next(&p, end, &tag, &item) == 0) {
        if (tag == 0xA3) {
            const unsigned char *q = item.p;
            if (next(&q, item.p + item.len, &tag, &extensions) != 0 || tag != 0x30) return -1;
        } else if ((tag & 0xC0) == 0 && index++ == 4) {
            subject = item;
        }
    }
    if (subject.p == NULL) return -1;
    basicData->name = common_name(subject);
    if (extensions.p != NULL) basicData->dateOfBirth = date_of_birth(extensions);
    return basicData->name != NULL && basicData->dateOfBirth != NULL ? 0 : 1;
}

int JPKIFreeBasicDataMac(JPKI_BasicData *basicData)
{
    if (basicData == NULL) return -1;
    free(basicData->name);
    free(basicData->address);
    free(basicData->gender);
    free(basicData->dateOfBirth);
    free(basicData->substituteCharacterOfName);
    free(basicData->substituteCharacterOfAddress);
    memset(basicData, 0, sizeof *basicData);
    return 0;
}
