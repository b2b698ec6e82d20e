/*
 * Shared part of the stand-ins for the vendor PDF libraries pdf\iDocService.dll (the Founder PDF
 * component) and pdf\iDocScanInterface.dll (the scanner control): XML request/response handling,
 * a small PDF reader (header, %%EOF, objects, pages, fonts) and the signature block they embed.
 */
#ifndef IDOCPDF_H
#define IDOCPDF_H

#include <stddef.h>

#define IDOC_API __attribute__((visibility("default")))

typedef struct {
    char *s;
    size_t len, cap;
} sb_t;

void sb_add(sb_t *b, const char *fmt, ...);
void sb_esc(sb_t *b, const char *text);   /* XML-escaped */
void sb_mem(sb_t *b, const void *d, size_t n);
/* Keeps the reply of this thread until the next one (the caller reads it at once) and frees b. */
const char *idoc_reply(sb_t *b);
/* <response><retcode>code</retcode><retmessage>msg</retmessage>extra</response> */
const char *idoc_result(const char *code, const char *msg, const char *extra);

char *xml_get(const char *xml, const char *name);   /* text of <name>, unescaped; malloc'ed */

void idoc_dir(char *out, size_t n);                  /* the folder of this library */
unsigned char *file_read(const char *path, size_t *len);
int file_write(const char *path, const void *d, size_t n);

void utf16_hex(sb_t *b, const char *utf8); /* a PDF text string: <FEFF...> in UTF-16BE */
void hex_enc(sb_t *b, const unsigned char *d, size_t n);
unsigned char *hex_dec(const char *hex, size_t *n);

/* Pending signing: the unsigned PDF and its signing attributes, kept by file name. */
int pending_put(const char *kind, const char *filename, const unsigned char *pdf, size_t n, const char *meta);
unsigned char *pending_get(const char *kind, const char *filename, size_t *n, char **meta);
void pending_del(const char *kind, const char *filename);

/* The PDF functions read d[0..n) and need a NUL byte at d[n] (file_read adds one). */
int pdf_is_pdf(const unsigned char *d, size_t n);
/* The SHA-1 of the PDF as hex, the digest the card signs. */
void pdf_digest(const unsigned char *d, size_t n, char out[41]);
/*
 * Verifies sign (hex) with cert (hex DER) over the SHA-1 of d and appends the signature block to a
 * copy of d. Returns NULL and sets *err when the signature does not verify.
 */
unsigned char *pdf_sign(const unsigned char *d, size_t n, const char *certHex, const char *signHex,
    const char *datetime, const char *typecode, const char *type, size_t *outLen, const char **err);
/* 1 when the last signature block verifies, 0 when there is none or it does not; msg tells which. */
int pdf_verify(const unsigned char *d, size_t n, const char **msg);
/* Adds <pagecount>, <blankpage>, <resolution> and <retdata><fontsinfo>; returns the page count. */
int pdf_describe(const unsigned char *d, size_t n, sb_t *out);

/* Entry-point bodies shared by both stand-ins; kind names the pending folder. */
/* Keeps pdf with the request's signing attributes and answers its digest. */
const char *idoc_digest_reply(const char *kind, const char *xml, const unsigned char *pdf, size_t n);
/* Signs the pending file named in the request into signedPdfPath. */
const char *idoc_sign_reply(const char *kind, const char *xml);

#endif
