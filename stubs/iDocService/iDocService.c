/*
 * Stand-in for pdf\iDocService.dll, the Founder (方正) PDF component, which can't be had. Every
 * function takes a <request> XML string (and a file path or a buffer) and returns a <response> XML
 * string owned by the library (valid until the next call on the thread).
 *   idocPdfViewFile/Stream    "views" a PDF: opens no window, reports the file (pages, length)
 *   idocPdfCheckFile/Stream   checks that it is a PDF: page count, blank pages, resolution, fonts,
 *                             validity (checkValid=Y adds the validPageSize bytes-per-page rule) and,
 *                             with checkSign=Y, whether its signature block verifies
 *   idocGetDigestFile/Stream  keeps the PDF with the signing attributes under the program folder
 *                             (iDocService.pending/) and returns the SHA-1 digest the card signs
 *   idocDoSign                verifies the card's signature against the certificate and the digest
 *                             and writes the PDF with its signature block to signedPdfPath
 *   idocClearPdfView          closes the (absent) viewer
 * Return codes: 000 success, 101 not a PDF, 102 file not readable, 103-108 signing errors.
 */
#include "idocpdf.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define KIND "iDocService"

/* A NUL-terminated copy of a caller's buffer. */
static unsigned char *copy(const unsigned char *buf, int size)
{
    if (!buf || size < 0)
        return NULL;
    unsigned char *d = malloc(size + 1);
    memcpy(d, buf, size);
    d[size] = 0;
    return d;
}

static const char *not_pdf(const unsigned char *d)
{
    return d ? idoc_result("101", "文件不是有效的PDF文件(缺少%PDF文件头或%%EOF结束标记)", NULL)
             : idoc_result("102", "PDF文件读取失败", NULL);
}

static const char *view(const char *xml, unsigned char *d, size_t n)
{
    if (!d || !pdf_is_pdf(d, n)) {
        const char *r = not_pdf(d);
        free(d);
        return r;
    }
    sb_t desc = {0}, extra = {0};
    int pages = pdf_describe(d, n, &desc);
    char *title = xml_get(xml, "fileName");
    sb_add(&extra, "<fileName>");
    sb_esc(&extra, title);
    sb_add(&extra, "</fileName><pagecount>%d</pagecount><fileLength>%zu</fileLength>", pages, n);
    const char *r = idoc_result("000", "预览完成(替身组件,未打开窗口)", extra.s);
    free(title);
    free(desc.s);
    free(extra.s);
    free(d);
    return r;
}

static const char *check(const char *xml, unsigned char *d, size_t n)
{
    if (!d || !pdf_is_pdf(d, n)) {
        const char *r = not_pdf(d);
        free(d);
        return r;
    }
    char *checkSign = xml_get(xml, "checkSign"), *checkValid = xml_get(xml, "checkValid"), *pageSize = xml_get(xml, "validPageSize");
    sb_t extra = {0};
    int pages = pdf_describe(d, n, &extra);
    const char *validMsg = pages > 0 ? "" : "PDF文件中没有页面";
    if (pages > 0 && !strcmp(checkValid, "Y") && atol(pageSize) > 0 && n / pages > (size_t)atol(pageSize))
        validMsg = "页平均字节数超限";
    sb_add(&extra, "<validStatus>%d</validStatus><validMsg>%s</validMsg>", *validMsg ? 0 : 1, validMsg);
    if (!strcmp(checkSign, "Y")) {
        const char *signMsg;
        int ok = pdf_verify(d, n, &signMsg);
        sb_add(&extra, "<signStatus>%d</signStatus><signMsg>%s</signMsg>", ok, signMsg);
    }
    const char *r = idoc_result("000", "检查完成", extra.s);
    free(extra.s);
    free(checkSign);
    free(checkValid);
    free(pageSize);
    free(d);
    return r;
}

static const char *digest(const char *xml, unsigned char *d, size_t n)
{
    const char *r = !d || !pdf_is_pdf(d, n) ? not_pdf(d) : idoc_digest_reply(KIND, xml, d, n);
    free(d);
    return r;
}

IDOC_API const char *idocPdfViewStream(const char *xmlStr, const unsigned char *buf, int size)
{
    return view(xmlStr, copy(buf, size), size);
}

IDOC_API const char *idocPdfViewFile(const char *xmlStr, const char *filePath)
{
    size_t n = 0;
    unsigned char *d = file_read(filePath, &n);
    return view(xmlStr, d, n);
}

IDOC_API const char *idocPdfCheckStream(const char *xmlStr, const unsigned char *buf, int size)
{
    return check(xmlStr, copy(buf, size), size);
}

IDOC_API const char *idocPdfCheckFile(const char *xmlStr, const char *filePath)
{
    size_t n = 0;
    unsigned char *d = file_read(filePath, &n);
    return check(xmlStr, d, n);
}

IDOC_API const char *idocGetDigestStream(const char *xmlStr, const unsigned char *buf, int size)
{
    return digest(xmlStr, copy(buf, size), size);
}

IDOC_API const char *idocGetDigestFile(const char *xmlStr, const char *filePath)
{
    size_t n = 0;
    unsigned char *d = file_read(filePath, &n);
    return digest(xmlStr, d, n);
}

IDOC_API const char *idocDoSign(const char *xmlStr)
{
    return idoc_sign_reply(KIND, xmlStr);
}

IDOC_API const char *idocClearPdfView(void)
{
    return idoc_result("000", "预览已清除", NULL);
}
