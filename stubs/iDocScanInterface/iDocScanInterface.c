/*
 * Stand-in for pdf\iDocScanInterface.dll, the scanner control, which can't be had. A virtual
 * scanner whose state (driver installed, resolution, scans made) lives in the file
 * iDocScanInterface.scanner beside this library (the program folder), made on first use.
 *   idocScanCtrlInstalled  0 when the driver is installed (installed=1), 1 when not, 3 when the
 *                          state file can't be read or made
 *   idocDoScan             "scans" a page: writes a real one-page PDF holding a grayscale A4 image
 *                          it draws (a bar code of the request and the scan, and lines of "text")
 *                          at the scanner's dpi, keeps it under iDocScanInterface.pending/ and
 *                          returns its SHA-1 digest for the card to sign
 *   idocDoSign             verifies the card's signature and writes the signed PDF (the signature
 *                          block of ../iDocService/idocpdf.c) to signedPdfPath
 *   idocScanCtrlFreeLib    releases the last reply
 * Replies are <response> XML strings owned by the library, as the real control's.
 */
#include "../iDocService/idocpdf.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <zlib.h>
#include <openssl/sha.h>

#define KIND "iDocScanInterface"

typedef struct {
    int installed, dpi;
    long scans;
} scanner_t;

static void state_path(char *out, size_t n)
{
    char dir[4096];
    idoc_dir(dir, sizeof dir);
    snprintf(out, n, "%s/%s.scanner", dir, KIND);
}

static int state_save(const scanner_t *s)
{
    char path[4200], text[256];
    state_path(path, sizeof path);
    snprintf(text, sizeof text, "# iDocScanInterface virtual scanner (stand-in)\ninstalled=%d\ndpi=%d\nscans=%ld\n",
        s->installed, s->dpi, s->scans);
    return file_write(path, text, strlen(text));
}

static int state_load(scanner_t *s)
{
    char path[4200];
    size_t n;
    state_path(path, sizeof path);
    s->installed = 1;
    s->dpi = 100;
    s->scans = 0;
    char *text = (char *)file_read(path, &n);
    if (!text)
        return state_save(s);
    for (char *p = text; p && *p; p = strchr(p, '\n') ? strchr(p, '\n') + 1 : NULL) {
        sscanf(p, "installed=%d", &s->installed);
        sscanf(p, "dpi=%d", &s->dpi);
        sscanf(p, "scans=%ld", &s->scans);
    }
    free(text);
    if (s->dpi < 50 || s->dpi > 600)
        s->dpi = 100;
    return 0;
}

/* The scanned page: an A4 gray image at dpi, drawn from the seed, as a one-page PDF. */
static unsigned char *scan_pdf(int dpi, const unsigned char seed[SHA_DIGEST_LENGTH], const char *title, const char *when, size_t *len)
{
    int w = 827 * dpi / 100, h = 1169 * dpi / 100, m = w / 20;
    unsigned char *img = malloc((size_t)w * h), bits[SHA_DIGEST_LENGTH];
    memset(img, 255, (size_t)w * h);
    memcpy(bits, seed, sizeof bits);
    for (int y = m; y < m + h / 25; y++) /* the bar code: 160 bits of the seed */
        for (int x = 0; x < w - 2 * m; x++)
            img[(size_t)y * w + m + x] = bits[x * 160 / (w - 2 * m) / 8] >> (7 - x * 160 / (w - 2 * m) % 8) & 1 ? 0 : 255;
    for (int line = 0; line < 36; line++) { /* lines of "text" of lengths from the seed */
        if (line % SHA_DIGEST_LENGTH == 0)
            SHA1(bits, sizeof bits, bits);
        int y0 = m + h / 12 + line * (h - 3 * m) / 40, len = (w - 2 * m) * (40 + bits[line % SHA_DIGEST_LENGTH] % 60) / 100;
        for (int y = y0; y < y0 + h / 110; y++)
            memset(img + (size_t)y * w + m, 40, len);
    }
    uLongf zl = compressBound((uLong)w * h);
    unsigned char *z = malloc(zl);
    compress2(z, &zl, img, (uLong)w * h, 9);
    free(img);

    sb_t b = {0};
    size_t off[7];
    sb_add(&b, "%%PDF-1.4\n%%\xE2\xE3\xCF\xD3\n");
    off[1] = b.len;
    sb_add(&b, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
    off[2] = b.len;
    sb_add(&b, "2 0 obj\n<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n");
    off[3] = b.len;
    sb_add(&b, "3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /XObject << /Im0 4 0 R >> >> /Contents 5 0 R >>\nendobj\n");
    off[4] = b.len;
    sb_add(&b, "4 0 obj\n<< /Type /XObject /Subtype /Image /Width %d /Height %d /ColorSpace /DeviceGray /BitsPerComponent 8 /Filter /FlateDecode /Length %lu >>\nstream\n",
        w, h, (unsigned long)zl);
    sb_mem(&b, z, zl);
    sb_add(&b, "\nendstream\nendobj\n");
    free(z);
    const char *content = "q 595 0 0 842 0 0 cm /Im0 Do Q\n";
    off[5] = b.len;
    sb_add(&b, "5 0 obj\n<< /Length %zu >>\nstream\n%sendstream\nendobj\n", strlen(content), content);
    off[6] = b.len;
    sb_add(&b, "6 0 obj\n<< /Producer (iDocScanInterface stand-in) /CreationDate (D:%s) /Title ", when);
    utf16_hex(&b, title);
    sb_add(&b, " >>\nendobj\n");
    size_t xref = b.len;
    sb_add(&b, "xref\n0 7\n0000000000 65535 f \n");
    for (int i = 1; i < 7; i++)
        sb_add(&b, "%010zu 00000 n \n", off[i]);
    sb_add(&b, "trailer\n<< /Size 7 /Root 1 0 R /Info 6 0 R >>\nstartxref\n%zu\n%%%%EOF\n", xref);
    *len = b.len;
    return (unsigned char *)b.s;
}

IDOC_API int idocScanCtrlInstalled(void)
{
    scanner_t s;
    if (state_load(&s) != 0)
        return 3;
    return s.installed == 1 ? 0 : 1;
}

IDOC_API int idocScanCtrlFreeLib(void)
{
    sb_t none = {0};
    idoc_reply(&none);
    return 0;
}

IDOC_API const char *idocDoScan(const char *pXml)
{
    scanner_t s;
    if (state_load(&s) != 0 || s.installed != 1)
        return idoc_result("201", "扫描仪驱动未安装或扫描仪状态文件不可用", NULL);
    char *filename = xml_get(pXml, "filename"), *code = xml_get(pXml, "filetypecode"), *type = xml_get(pXml, "filetype");
    char when[16];
    time_t now = time(NULL);
    strftime(when, sizeof when, "%Y%m%d%H%M%S", localtime(&now));
    s.scans++;
    state_save(&s);
    sb_t seed = {0};
    sb_add(&seed, "%s|%s|%s|%s|%ld", filename, code, type, when, s.scans);
    unsigned char md[SHA_DIGEST_LENGTH];
    SHA1((const unsigned char *)seed.s, seed.len, md);
    size_t n;
    unsigned char *pdf = scan_pdf(s.dpi, md, type, when, &n);
    const char *reply = idoc_digest_reply(KIND, pXml, pdf, n);
    free(pdf);
    free(seed.s);
    free(filename);
    free(code);
    free(type);
    return reply;
}

IDOC_API const char *idocDoSign(const char *pXml)
{
    return idoc_sign_reply(KIND, pXml);
}
