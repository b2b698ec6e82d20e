/*
 * Shared part of the stand-ins for the vendor PDF libraries pdf\iDocService.dll (the Founder PDF
 * component) and pdf\iDocScanInterface.dll (the scanner control), see idocpdf.h. Linked into both.
 *
 * The signature block: the signed PDF is the unsigned one followed by an incremental update whose
 * object is << /Type /Sig ... /ByteRange [0 L 0 0] /Cert <DER hex> /Contents <signature hex> >>,
 * where L is the unsigned length and the signature is the card's RSA PKCS#1 v1.5 signature over
 * the SHA-1 of those L bytes (the digest handed out before signing).
 */
#define _GNU_SOURCE
#include "idocpdf.h"
#include <ctype.h>
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <openssl/evp.h>
#include <openssl/rsa.h>
#include <openssl/sha.h>
#include <openssl/x509.h>

#define SIG_MARK "\n%iDocSign\n"

void sb_mem(sb_t *b, const void *d, size_t n)
{
    if (b->len + n + 1 > b->cap) {
        b->cap = (b->len + n + 1) * 2;
        b->s = realloc(b->s, b->cap);
    }
    memcpy(b->s + b->len, d, n);
    b->len += n;
    b->s[b->len] = 0;
}

void sb_add(sb_t *b, const char *fmt, ...)
{
    char *t = NULL;
    va_list ap;
    va_start(ap, fmt);
    int n = vasprintf(&t, fmt, ap);
    va_end(ap);
    if (n > 0)
        sb_mem(b, t, n);
    free(t);
}

void sb_esc(sb_t *b, const char *s)
{
    for (; s && *s; s++) {
        switch (*s) {
        case '&': sb_add(b, "&amp;"); break;
        case '<': sb_add(b, "&lt;"); break;
        case '>': sb_add(b, "&gt;"); break;
        case '"': sb_add(b, "&quot;"); break;
        default: sb_mem(b, s, 1);
        }
    }
}

static __thread char *last_reply;

const char *idoc_reply(sb_t *b)
{
    free(last_reply);
    last_reply = b->s ? b->s : strdup("");
    memset(b, 0, sizeof *b);
    return last_reply;
}

const char *idoc_result(const char *code, const char *msg, const char *extra)
{
    sb_t b = {0};
    sb_add(&b, "<response><retcode>%s</retcode><retmessage>", code);
    sb_esc(&b, msg);
    sb_add(&b, "</retmessage>%s</response>", extra ? extra : "");
    return idoc_reply(&b);
}

/* Text of the first <name> element of a request, with XML escapes undone. */
char *xml_get(const char *xml, const char *name)
{
    char open[128], close[128];
    snprintf(open, sizeof open, "<%s", name);
    snprintf(close, sizeof close, "</%s>", name);
    for (const char *p = xml ? strstr(xml, open) : NULL; p; p = strstr(p + 1, open)) {
        const char *q = p + strlen(open);
        if (*q != '>' && *q != '/' && !isspace((unsigned char)*q))
            continue;
        const char *gt = strchr(q, '>');
        if (!gt || gt[-1] == '/')
            break;
        const char *e = strstr(gt + 1, close);
        if (!e)
            break;
        sb_t b = {0};
        sb_mem(&b, "", 0);
        for (const char *s = gt + 1; s < e; s++) {
            if (*s != '&') {
                sb_mem(&b, s, 1);
                continue;
            }
            const char *semi = memchr(s, ';', e - s);
            unsigned long c = 0;
            if (!semi)
                c = '&';
            else if (!strncmp(s, "&lt;", 4)) c = '<';
            else if (!strncmp(s, "&gt;", 4)) c = '>';
            else if (!strncmp(s, "&amp;", 5)) c = '&';
            else if (!strncmp(s, "&quot;", 6)) c = '"';
            else if (!strncmp(s, "&apos;", 6)) c = '\'';
            else if (s[1] == '#') c = s[2] == 'x' ? strtoul(s + 3, NULL, 16) : strtoul(s + 2, NULL, 10);
            unsigned char u[4];
            int k = c < 0x80 ? (u[0] = c, 1)
                : c < 0x800 ? (u[0] = 0xC0 | c >> 6, u[1] = 0x80 | (c & 63), 2)
                : c < 0x10000 ? (u[0] = 0xE0 | c >> 12, u[1] = 0x80 | (c >> 6 & 63), u[2] = 0x80 | (c & 63), 3)
                : (u[0] = 0xF0 | c >> 18, u[1] = 0x80 | (c >> 12 & 63), u[2] = 0x80 | (c >> 6 & 63), u[3] = 0x80 | (c & 63), 4);
            sb_mem(&b, u, k);
            if (semi)
                s = semi;
        }
        return b.s;
    }
    return strdup("");
}

void idoc_dir(char *out, size_t n)
{
    Dl_info info;
    snprintf(out, n, ".");
    if (dladdr((void *)idoc_dir, &info) && info.dli_fname) {
        snprintf(out, n, "%s", info.dli_fname);
        char *slash = strrchr(out, '/');
        if (slash)
            *slash = 0;
        else
            snprintf(out, n, ".");
    }
}

/* The callers hand Windows paths (backslashes) to the DLL; they are read as / here. */
static void unix_path(char *out, size_t n, const char *path)
{
    snprintf(out, n, "%s", path ? path : "");
    for (char *p = out; *p; p++)
        if (*p == '\\')
            *p = '/';
}

unsigned char *file_read(const char *path, size_t *len)
{
    char name[4096];
    unix_path(name, sizeof name, path);
    FILE *f = *name ? fopen(name, "rb") : NULL;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *d = size >= 0 ? malloc(size + 1) : NULL;
    if (d) {
        *len = fread(d, 1, size, f);
        d[*len] = 0;
    }
    fclose(f);
    return d;
}

int file_write(const char *path, const void *d, size_t n)
{
    char name[4096], tmp[4200];
    unix_path(name, sizeof name, path);
    snprintf(tmp, sizeof tmp, "%s.tmp", name);
    FILE *f = fopen(tmp, "wb");
    if (!f)
        return -1;
    int ok = fwrite(d, 1, n, f) == n;
    ok = fclose(f) == 0 && ok;
    if (!ok || rename(tmp, name) != 0) {
        remove(tmp);
        return -1;
    }
    return 0;
}

void hex_enc(sb_t *b, const unsigned char *d, size_t n)
{
    for (size_t i = 0; i < n; i++)
        sb_add(b, "%02X", d[i]);
}

unsigned char *hex_dec(const char *hex, size_t *n)
{
    size_t len = strlen(hex);
    unsigned char *out = malloc(len / 2 + 1);
    *n = 0;
    int hi = -1;
    for (const char *p = hex; *p; p++) {
        if (!isxdigit((unsigned char)*p))
            continue;
        int v = isdigit((unsigned char)*p) ? *p - '0' : (toupper((unsigned char)*p) - 'A' + 10);
        if (hi < 0) {
            hi = v;
        } else {
            out[(*n)++] = (unsigned char)(hi << 4 | v);
            hi = -1;
        }
    }
    if (hi >= 0 || *n == 0) {
        free(out);
        return NULL;
    }
    return out;
}

void utf16_hex(sb_t *b, const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    sb_add(b, "<FEFF");
    while (p && *p) {
        unsigned long c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 7 : more == 2 ? 15 : more == 1 ? 31 : 127;
        while (more-- > 0 && (*p & 0xC0) == 0x80)
            c = c << 6 | (*p++ & 63);
        if (c >= 0x10000)
            sb_add(b, "%04lX%04lX", 0xD800 + ((c - 0x10000) >> 10), 0xDC00 + ((c - 0x10000) & 0x3FF));
        else
            sb_add(b, "%04lX", c);
    }
    sb_add(b, ">");
}

static void pending_path(char *out, size_t n, const char *kind, const char *filename, const char *ext)
{
    char dir[4096];
    unsigned char md[SHA_DIGEST_LENGTH];
    sb_t h = {0};
    idoc_dir(dir, sizeof dir);
    SHA1((const unsigned char *)filename, strlen(filename), md);
    hex_enc(&h, md, sizeof md);
    snprintf(out, n, "%s/%s.pending/%s%s", dir, kind, h.s, ext);
    free(h.s);
}

int pending_put(const char *kind, const char *filename, const unsigned char *pdf, size_t n, const char *meta)
{
    char path[4400];
    pending_path(path, sizeof path, kind, filename, "");
    *strrchr(path, '/') = 0;
    mkdir(path, 0755);
    pending_path(path, sizeof path, kind, filename, ".pdf");
    if (file_write(path, pdf, n) != 0)
        return -1;
    pending_path(path, sizeof path, kind, filename, ".meta");
    return file_write(path, meta, strlen(meta));
}

unsigned char *pending_get(const char *kind, const char *filename, size_t *n, char **meta)
{
    char path[4400];
    size_t ml;
    pending_path(path, sizeof path, kind, filename, ".meta");
    *meta = (char *)file_read(path, &ml);
    pending_path(path, sizeof path, kind, filename, ".pdf");
    unsigned char *pdf = *meta ? file_read(path, n) : NULL;
    if (!pdf) {
        free(*meta);
        *meta = NULL;
    }
    return pdf;
}

void pending_del(const char *kind, const char *filename)
{
    char path[4400];
    pending_path(path, sizeof path, kind, filename, ".pdf");
    remove(path);
    pending_path(path, sizeof path, kind, filename, ".meta");
    remove(path);
}

int pdf_is_pdf(const unsigned char *d, size_t n)
{
    size_t tail = n > 1024 ? 1024 : n;
    return n >= 8 && memcmp(d, "%PDF-", 5) == 0 && memmem(d + n - tail, tail, "%%EOF", 5) != NULL;
}

void pdf_digest(const unsigned char *d, size_t n, char out[41])
{
    unsigned char md[SHA_DIGEST_LENGTH];
    SHA1(d, n, md);
    for (int i = 0; i < SHA_DIGEST_LENGTH; i++)
        sprintf(out + 2 * i, "%02X", md[i]);
}

/* RSA PKCS#1 v1.5 SHA-1 signature check of sig over the 20-byte md with the DER certificate. */
static int verify_md(const unsigned char *md, const unsigned char *cert, size_t certLen, const unsigned char *sig, size_t sigLen)
{
    const unsigned char *p = cert;
    X509 *x = d2i_X509(NULL, &p, (long)certLen);
    EVP_PKEY *key = x ? X509_get_pubkey(x) : NULL;
    EVP_PKEY_CTX *ctx = key ? EVP_PKEY_CTX_new(key, NULL) : NULL;
    int ok = ctx && EVP_PKEY_verify_init(ctx) == 1
        && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) == 1
        && EVP_PKEY_CTX_set_signature_md(ctx, EVP_sha1()) == 1
        && EVP_PKEY_verify(ctx, sig, sigLen, md, SHA_DIGEST_LENGTH) == 1;
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(key);
    X509_free(x);
    return ok;
}

/* ---- a small PDF reader: the objects, their dictionaries and references ---- */

typedef struct {
    long num;
    const unsigned char *b, *e; /* the dictionary part of the object (up to "stream"/"endobj") */
    const unsigned char *data, *dataEnd; /* its stream data, if any */
} obj_t;

typedef struct {
    obj_t *o;
    int n;
} objs_t;

static int is_delim(int c)
{
    return c == 0 || isspace(c) || strchr("()<>[]{}/%", c) != NULL;
}

static void objs_scan(const unsigned char *d, size_t n, objs_t *t)
{
    size_t i = 0;
    memset(t, 0, sizeof *t);
    while (i < n) {
        const unsigned char *p = memmem(d + i, n - i, "obj", 3);
        if (!p)
            break;
        long at = p - d, j = at - 1;
        i = at + 3;
        if ((at >= 3 && memcmp(p - 3, "end", 3) == 0) || !is_delim(d[i]) || j < 0 || !isspace(d[j]))
            continue;
        while (j >= 0 && isspace(d[j])) j--;
        long ge = j;
        while (j >= 0 && isdigit(d[j])) j--;
        if (j == ge || j < 0 || !isspace(d[j]))
            continue;
        while (j >= 0 && isspace(d[j])) j--;
        long ne = j;
        while (j >= 0 && isdigit(d[j])) j--;
        if (j == ne || (j >= 0 && !is_delim(d[j])))
            continue;
        obj_t o = { strtol((const char *)d + j + 1, NULL, 10), d + i, NULL, NULL, NULL };
        const unsigned char *end = memmem(d + i, n - i, "endobj", 6);
        o.e = end ? end : d + n;
        const unsigned char *s = memmem(o.b, o.e - o.b, "stream", 6);
        if (s) {
            o.data = s + 6;
            if (*o.data == '\r') o.data++;
            if (*o.data == '\n') o.data++;
            const unsigned char *es = memmem(o.data, o.e - o.data, "endstream", 9);
            o.dataEnd = es ? es : o.e;
            o.e = s;
        }
        int k = 0;
        while (k < t->n && t->o[k].num != o.num) k++;
        if (k == t->n)
            t->o = realloc(t->o, sizeof(obj_t) * ++t->n);
        t->o[k] = o;
        i = o.dataEnd ? (size_t)(o.dataEnd - d) : (size_t)(o.e - d);
    }
}

static const obj_t *obj_get(const objs_t *t, long num)
{
    for (int k = 0; k < t->n; k++)
        if (t->o[k].num == num)
            return &t->o[k];
    return NULL;
}

static const unsigned char *skip_ws(const unsigned char *p, const unsigned char *e)
{
    while (p < e && isspace(*p)) p++;
    return p;
}

/* The value after key (e.g. "/Contents") in [b, e), or NULL. */
static const unsigned char *key_val(const unsigned char *b, const unsigned char *e, const char *key)
{
    size_t kl = strlen(key);
    for (const unsigned char *p = b; p < e && (p = memmem(p, e - p, key, kl)); p += kl)
        if (p + kl >= e || is_delim(p[kl]))
            return skip_ws(p + kl, e);
    return NULL;
}

/* 1 when the name after key is exactly name. */
static int name_is(const unsigned char *b, const unsigned char *e, const char *key, const char *name)
{
    const unsigned char *v = key_val(b, e, key);
    size_t nl = strlen(name);
    return v && v + 1 + nl <= e && *v == '/' && !memcmp(v + 1, name, nl) && (v + 1 + nl == e || is_delim(v[1 + nl]));
}

/* "N G R" at p: N, else -1. *after gets the position after it. */
static long ref_at(const unsigned char *p, const unsigned char *e, const unsigned char **after)
{
    char buf[64];
    size_t l = e - p < 63 ? (size_t)(e - p) : 63;
    memcpy(buf, p, l);
    buf[l] = 0;
    long num, gen;
    int used = 0;
    if (sscanf(buf, "%ld %ld R%n", &num, &gen, &used) == 2 && used > 0) {
        if (after) *after = p + used;
        return num;
    }
    return -1;
}

/* The object referenced by the value of key in o (or by the first item of an array value). */
static const obj_t *ref_of(const objs_t *t, const obj_t *o, const char *key)
{
    const unsigned char *v = o ? key_val(o->b, o->e, key) : NULL;
    if (v && *v == '[')
        v = skip_ws(v + 1, o->e);
    return v ? obj_get(t, ref_at(v, o->e, NULL)) : NULL;
}

/* The dictionary that is the value at v: inline << >> or a referenced object's. */
static int dict_at(const objs_t *t, const unsigned char *v, const unsigned char *e, const unsigned char **db, const unsigned char **de)
{
    if (!v)
        return 0;
    if (v + 1 < e && v[0] == '<' && v[1] == '<') {
        int depth = 0;
        for (const unsigned char *p = v; p + 1 < e; p++) {
            if (p[0] == '<' && p[1] == '<') depth++, p++;
            else if (p[0] == '>' && p[1] == '>' && --depth == 0) {
                *db = v;
                *de = p + 2;
                return 1;
            } else if (p[0] == '>' && p[1] == '>') p++;
        }
        return 0;
    }
    const obj_t *o = obj_get(t, ref_at(v, e, NULL));
    if (!o)
        return 0;
    *db = o->b;
    *de = o->e;
    return 1;
}

static int is_blank(const objs_t *t, const obj_t *page)
{
    const unsigned char *v = key_val(page->b, page->e, "/Contents"), *after;
    if (!v)
        return 1;
    int array = *v == '[';
    for (const unsigned char *p = v + array; p < page->e; p = skip_ws(after, page->e)) {
        const obj_t *c = obj_get(t, ref_at(p, page->e, &after));
        if (!c)
            break;
        for (const unsigned char *s = c->data; s && s < c->dataEnd; s++)
            if (!isspace(*s))
                return 0;
        if (!array)
            break;
    }
    return 1;
}

/* The page's resolution in dpi from its first image and the media box width; 72 without images. */
static long resolution(const objs_t *t, const obj_t *page)
{
    const obj_t *parent = ref_of(t, page, "/Parent");
    const unsigned char *mb = key_val(page->b, page->e, "/MediaBox");
    if (!mb && parent)
        mb = key_val(parent->b, parent->e, "/MediaBox");
    double x0 = 0, y0 = 0, x1 = 612, y1 = 792;
    if (mb) {
        char buf[128];
        size_t l = 0;
        while (l < sizeof buf - 1 && mb[l] && mb[l] != ']') { buf[l] = mb[l]; l++; }
        buf[l] = 0;
        sscanf(buf, "[%lf %lf %lf %lf", &x0, &y0, &x1, &y1);
    }
    const unsigned char *rb, *re, *xb, *xe;
    const unsigned char *rv = key_val(page->b, page->e, "/Resources");
    int has = rv ? dict_at(t, rv, page->e, &rb, &re) : parent && dict_at(t, key_val(parent->b, parent->e, "/Resources"), parent->e, &rb, &re);
    if (!has || !dict_at(t, key_val(rb, re, "/XObject"), re, &xb, &xe))
        return 72;
    for (const unsigned char *p = xb; p < xe; p++) {
        const unsigned char *after;
        const obj_t *img = (isdigit(*p) && !isdigit(p[-1])) ? obj_get(t, ref_at(p, xe, &after)) : NULL;
        if (img && name_is(img->b, img->e, "/Subtype", "Image")) {
            const unsigned char *w = key_val(img->b, img->e, "/Width");
            double width = x1 - x0;
            return w && width > 0 ? (long)(atol((const char *)w) * 72.0 / width + 0.5) : 0;
        }
    }
    return 72;
}

int pdf_describe(const unsigned char *d, size_t n, sb_t *out)
{
    objs_t t;
    sb_t blank = {0}, res = {0}, fonts = {0};
    int pages = 0;
    objs_scan(d, n, &t);
    sb_mem(&fonts, "", 0);
    for (int k = 0; k < t.n; k++) {
        const obj_t *o = &t.o[k];
        if (name_is(o->b, o->e, "/Type", "Page")) {
            sb_add(&blank, "%s%d", pages ? "," : "", is_blank(&t, o) ? 0 : 1);
            sb_add(&res, "%s%ld", pages ? "," : "", resolution(&t, o));
            pages++;
        } else if (name_is(o->b, o->e, "/Type", "Font") && !name_is(o->b, o->e, "/Subtype", "CIDFontType0")
            && !name_is(o->b, o->e, "/Subtype", "CIDFontType2")) {
            char name[128] = "";
            const unsigned char *v = key_val(o->b, o->e, "/BaseFont");
            for (size_t l = 0; v && l < sizeof name - 1 && v + 1 + l < o->e && !is_delim(v[1 + l]); l++)
                name[l] = v[1 + l], name[l + 1] = 0;
            const obj_t *fd = ref_of(&t, o, "/FontDescriptor");
            if (!fd)
                fd = ref_of(&t, ref_of(&t, o, "/DescendantFonts"), "/FontDescriptor");
            int embedded = fd && (key_val(fd->b, fd->e, "/FontFile") || key_val(fd->b, fd->e, "/FontFile2")
                || key_val(fd->b, fd->e, "/FontFile3"));
            int subset = strlen(name) > 7 && name[6] == '+';
            for (int i = 0; subset && i < 6; i++)
                subset = isupper((unsigned char)name[i]);
            sb_add(&fonts, "<font name=\"");
            sb_esc(&fonts, name);
            sb_add(&fonts, "\" embedded=\"%d\" subsetted=\"%d\"/>", embedded, subset);
        }
    }
    sb_add(out, "<pagecount>%d</pagecount><blankpage>%s</blankpage><resolution>%s</resolution><retdata><fontsinfo>%s</fontsinfo></retdata>",
        pages, blank.s ? blank.s : "", res.s ? res.s : "", fonts.s);
    free(blank.s);
    free(res.s);
    free(fonts.s);
    free(t.o);
    return pages;
}

/* The last number after key in [b, e), or -1. */
static long last_num(const unsigned char *d, size_t n, const char *key)
{
    long v = -1;
    size_t kl = strlen(key);
    for (const unsigned char *p = d; (p = memmem(p, d + n - p, key, kl)); p += kl) {
        const unsigned char *q = skip_ws(p + kl, d + n);
        if (q < d + n && isdigit(*q))
            v = atol((const char *)q);
    }
    return v;
}

unsigned char *pdf_sign(const unsigned char *d, size_t n, const char *certHex, const char *signHex,
    const char *datetime, const char *typecode, const char *type, size_t *outLen, const char **err)
{
    size_t cl, sl;
    unsigned char md[SHA_DIGEST_LENGTH];
    unsigned char *cert = hex_dec(certHex, &cl), *sig = hex_dec(signHex, &sl);
    SHA1(d, n, md);
    int ok = cert && sig && verify_md(md, cert, cl, sig, sl);
    free(cert);
    free(sig);
    if (!ok) {
        *err = !sig ? "签名值为空或格式错误" : "签名值验证失败,签名与证书或文件摘要不符";
        return NULL;
    }
    /* the trailer of the unsigned file: its root, size and last xref */
    objs_t t;
    objs_scan(d, n, &t);
    long size = last_num(d, n, "/Size"), prev = last_num(d, n, "startxref"), root = -1, num;
    for (const unsigned char *p = d; (p = memmem(p, d + n - p, "/Root", 5)); p += 5) {
        long r = ref_at(skip_ws(p + 5, d + n), d + n, NULL);
        root = r >= 0 ? r : root;
    }
    num = size;
    for (int k = 0; k < t.n; k++)
        if (t.o[k].num >= num)
            num = t.o[k].num + 1;
    free(t.o);

    sb_t b = {0};
    sb_mem(&b, d, n);
    sb_mem(&b, SIG_MARK, strlen(SIG_MARK));
    size_t off = b.len;
    char when[32] = "";
    for (size_t i = 0, l = 0; datetime && datetime[i] && l < sizeof when - 1; i++)
        if (isdigit((unsigned char)datetime[i]))
            when[l++] = datetime[i], when[l] = 0;
    sb_add(&b, "%ld 0 obj\n<< /Type /Sig /Filter /Adobe.PPKLite /SubFilter /adbe.x509.rsa_sha1 /ByteRange [0 %zu 0 0] /M (D:%s) /Location ",
        num, n, when);
    utf16_hex(&b, typecode);
    sb_add(&b, " /Reason ");
    utf16_hex(&b, type);
    sb_add(&b, " /Cert <%s> /Contents <%s> >>\nendobj\n", certHex, signHex);
    if (root >= 0) {
        size_t xref = b.len;
        sb_add(&b, "xref\n%ld 1\n%010zu 00000 n \ntrailer\n<< /Size %ld /Root %ld 0 R", num, off, num + 1, root);
        if (prev >= 0)
            sb_add(&b, " /Prev %ld", prev);
        sb_add(&b, " >>\nstartxref\n%zu\n", xref);
    }
    sb_add(&b, "%%%%EOF\n");
    *outLen = b.len;
    return (unsigned char *)b.s;
}

int pdf_verify(const unsigned char *d, size_t n, const char **msg)
{
    const unsigned char *mark = NULL;
    size_t ml = strlen(SIG_MARK);
    for (const unsigned char *p = d; (p = memmem(p, d + n - p, SIG_MARK, ml)); p += ml)
        mark = p;
    if (!mark) {
        *msg = "文件未签名";
        return 0;
    }
    const unsigned char *e = d + n, *br = key_val(mark, e, "/ByteRange"), *cv = key_val(mark, e, "/Cert"), *sv = key_val(mark, e, "/Contents");
    size_t len = 0;
    if (br)
        sscanf((const char *)br, "[%*d %zu", &len);
    char *certHex = cv ? strndup((const char *)cv + 1, strcspn((const char *)cv + 1, ">")) : NULL;
    char *signHex = sv ? strndup((const char *)sv + 1, strcspn((const char *)sv + 1, ">")) : NULL;
    size_t cl = 0, sl = 0;
    unsigned char *cert = certHex ? hex_dec(certHex, &cl) : NULL, *sig = signHex ? hex_dec(signHex, &sl) : NULL;
    unsigned char md[SHA_DIGEST_LENGTH];
    int ok = cert && sig && len == (size_t)(mark - d);
    if (ok) {
        SHA1(d, len, md);
        ok = verify_md(md, cert, cl, sig, sl);
    }
    free(certHex);
    free(signHex);
    free(cert);
    free(sig);
    *msg = ok ? "签名验证通过" : "签名验证失败,文件已被修改或签名无效";
    return ok;
}

static char *meta_get(const char *meta, const char *key)
{
    size_t kl = strlen(key);
    for (const char *p = meta; p && *p; p = strchr(p, '\n') ? strchr(p, '\n') + 1 : NULL)
        if (!strncmp(p, key, kl) && p[kl] == '=')
            return strndup(p + kl + 1, strcspn(p + kl + 1, "\n"));
    return strdup("");
}

const char *idoc_digest_reply(const char *kind, const char *xml, const unsigned char *pdf, size_t n)
{
    char *cert = xml_get(xml, "cert"), *filename = xml_get(xml, "filename"), *when = xml_get(xml, "signdatetime");
    char *code = xml_get(xml, "filetypecode"), *type = xml_get(xml, "filetype");
    const char *reply;
    if (!*cert) {
        reply = idoc_result("103", "证书不能为空", NULL);
    } else if (!*filename) {
        reply = idoc_result("104", "文件名不能为空", NULL);
    } else {
        sb_t meta = {0};
        sb_add(&meta, "cert=%s\nsigndatetime=%s\nfiletypecode=%s\nfiletype=%s\n", cert, when, code, type);
        if (pending_put(kind, filename, pdf, n, meta.s) != 0) {
            reply = idoc_result("105", "待签名文件保存失败", NULL);
        } else {
            char digest[41], extra[64];
            pdf_digest(pdf, n, digest);
            snprintf(extra, sizeof extra, "<digest>%s</digest>", digest);
            reply = idoc_result("000", "获取摘要成功", extra);
        }
        free(meta.s);
    }
    free(cert);
    free(filename);
    free(when);
    free(code);
    free(type);
    return reply;
}

const char *idoc_sign_reply(const char *kind, const char *xml)
{
    char *filename = xml_get(xml, "filename"), *path = xml_get(xml, "signedPdfPath"), *sign = xml_get(xml, "sign");
    char *meta = NULL, extra[64];
    size_t n = 0, outLen = 0;
    const char *err = NULL, *reply;
    unsigned char *pdf = pending_get(kind, filename, &n, &meta), *out = NULL;
    if (!pdf) {
        sb_t m = {0};
        sb_add(&m, "未找到待签名的文件[%s],请先获取摘要", filename);
        reply = idoc_result("106", m.s, NULL);
        free(m.s);
    } else {
        char *cert = meta_get(meta, "cert"), *when = meta_get(meta, "signdatetime");
        char *code = meta_get(meta, "filetypecode"), *type = meta_get(meta, "filetype");
        out = pdf_sign(pdf, n, cert, sign, when, code, type, &outLen, &err);
        if (!out) {
            reply = idoc_result("107", err, NULL);
        } else if (file_write(path, out, outLen) != 0) {
            sb_t m = {0};
            sb_add(&m, "签名文件[%s]写入失败", path);
            reply = idoc_result("108", m.s, NULL);
            free(m.s);
        } else {
            pending_del(kind, filename);
            snprintf(extra, sizeof extra, "<fileLength>%zu</fileLength>", outLen);
            reply = idoc_result("000", "加签成功", extra);
        }
        free(cert);
        free(when);
        free(code);
        free(type);
    }
    free(out);
    free(pdf);
    free(meta);
    free(filename);
    free(path);
    free(sign);
    return reply;
}
