/*
 * Stand-in for the RA card behind UserCpuCardApi.dll, CertUpdateApi.dll and Check903Reader.dll:
 * the virtual card that the three stand-in libraries share (see VirtualCard.h for its state file).
 * The file is locked (flock) while a function works on it, so the libraries and threads take turns.
 */
#define _GNU_SOURCE
#include "VirtualCard.h"

#include <dlfcn.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/bio.h>
#include <openssl/bn.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/rand.h>
#include <openssl/x509.h>

#define SM2_ID "1234567812345678"
#define VC_PIN_RIGHT 0
#define VC_PIN_WRONG 1
#define VC_PIN_LOCKED 2

static void set_pin(vcard_t *c, const unsigned char *pin, UINT len);

void vc_path(char *out, size_t n)
{
    Dl_info info;
    char dir[4096] = ".";
    if (dladdr((void *)vc_path, &info) && info.dli_fname) {
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        char *slash = strrchr(dir, '/');
        if (slash)
            *slash = 0;
        else
            strcpy(dir, ".");
    }
    snprintf(out, n, "%s/%s", dir, VC_FILE);
}

static void vc_random(unsigned char *out, size_t n)
{
    RAND_bytes(out, (int)n);
}

const char *vc_get(const vcard_t *c, const char *name)
{
    for (int i = 0; i < c->n; i++)
        if (strcmp(c->name[i], name) == 0)
            return c->value[i];
    return "";
}

static void vc_set(vcard_t *c, const char *name, const char *value)
{
    for (int i = 0; i < c->n; i++) {
        if (strcmp(c->name[i], name) == 0) {
            free(c->value[i]);
            c->value[i] = strdup(value);
            return;
        }
    }
    if (c->n < VC_MAX_ITEMS) {
        c->name[c->n] = strdup(name);
        c->value[c->n] = strdup(value);
        c->n++;
    }
}

static char *vc_b64(const unsigned char *data, size_t len)
{
    char *out = malloc(4 * ((len + 2) / 3) + 1);
    EVP_EncodeBlock((unsigned char *)out, data, (int)len);
    return out;
}

static unsigned char *vc_unb64(const char *text, size_t textLen, size_t *len)
{
    char *clean = malloc(textLen + 1);
    size_t n = 0;
    for (size_t i = 0; i < textLen; i++) {
        char ch = text[i];
        if (ch == '\r' || ch == '\n' || ch == ' ' || ch == '\t')
            continue;
        if (!(ch >= 'A' && ch <= 'Z') && !(ch >= 'a' && ch <= 'z') && !(ch >= '0' && ch <= '9') && ch != '+' && ch != '/' && ch != '=') {
            free(clean);
            return NULL;
        }
        clean[n++] = ch;
    }
    if (n % 4 != 0) {
        free(clean);
        return NULL;
    }
    unsigned char *out = malloc(n / 4 * 3 + 1);
    int got = EVP_DecodeBlock(out, (unsigned char *)clean, (int)n);
    if (got < 0) {
        free(clean);
        free(out);
        return NULL;
    }
    if (n > 0 && clean[n - 1] == '=')
        got--;
    if (n > 1 && clean[n - 2] == '=')
        got--;
    free(clean);
    *len = (size_t)got;
    return out;
}

static void vc_set_bytes(vcard_t *c, const char *name, const unsigned char *data, size_t len)
{
    char *b64 = vc_b64(data, len);
    vc_set(c, name, b64);
    free(b64);
}

static unsigned char *vc_get_bytes(const vcard_t *c, const char *name, size_t *len)
{
    const char *v = vc_get(c, name);
    return *v ? vc_unb64(v, strlen(v), len) : NULL;
}

static int is_b64(unsigned char ch)
{
    return (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '+' || ch == '/' || ch == '=';
}

/* The write functions get the certificates as char* without a length (the caller passes the bytes
 * of the text without a terminator): a PEM text ends with its END line, a bare base64 text with the
 * last whole group of four characters. */
size_t vc_pem_len(const unsigned char *text)
{
    if (!text)
        return 0;
    if (strncmp((const char *)text, "-----BEGIN", 10) == 0) {
        const char *end = strstr((const char *)text, "-----END");
        const char *close = end ? strstr(end + 8, "-----") : NULL;
        if (close)
            return (size_t)(close + 5 - (const char *)text);
    }
    size_t len = 0, sig = 0;
    while (len < (1u << 20) && (is_b64(text[len]) || text[len] == '\r' || text[len] == '\n')) {
        if (is_b64(text[len]))
            sig++;
        len++;
    }
    while (sig % 4 != 0 && len > 0) {
        if (is_b64(text[--len]))
            sig--;
    }
    while (len > 0 && (text[len - 1] == '\r' || text[len - 1] == '\n'))
        len--;
    return len;
}

static int vc_cert_serial(const unsigned char *text, size_t len, char *serial, size_t n)
{
    X509 *x = NULL;
    if (len >= 10 && strncmp((const char *)text, "-----BEGIN", 10) == 0) {
        BIO *b = BIO_new_mem_buf(text, (int)len);
        x = PEM_read_bio_X509(b, NULL, NULL, NULL);
        BIO_free(b);
    } else {
        size_t derLen;
        unsigned char *der = vc_unb64((const char *)text, len, &derLen);
        if (der) {
            const unsigned char *p = der;
            x = d2i_X509(NULL, &p, (long)derLen);
            free(der);
        }
    }
    if (!x)
        return -1;
    BIGNUM *bn = ASN1_INTEGER_to_BN(X509_get0_serialNumber(x), NULL);
    char *hex = bn ? BN_bn2hex(bn) : NULL;
    if (hex)
        snprintf(serial, n, "%s", hex);
    OPENSSL_free(hex);
    BN_free(bn);
    X509_free(x);
    return hex ? 0 : -1;
}

static char *vc_gb2312(const char *utf8, size_t *len)
{
    iconv_t cd = iconv_open("GB2312", "UTF-8");
    if (cd == (iconv_t)-1)
        return NULL;
    size_t inLeft = strlen(utf8), outSize = inLeft * 2 + 1, outLeft = outSize;
    char *out = malloc(outSize), *in = (char *)utf8, *o = out;
    size_t r = iconv(cd, &in, &inLeft, &o, &outLeft);
    iconv_close(cd);
    if (r == (size_t)-1) {
        free(out);
        return NULL;
    }
    *len = outSize - outLeft;
    return out;
}

static int vc_put(unsigned char *out, UINT *outLen, const void *data, size_t len)
{
    if (!outLen)
        return 2;
    if (*outLen < len) {
        *outLen = (UINT)len;
        return 1;
    }
    if (len && !out)
        return 2;
    memcpy(out, data, len);
    *outLen = (UINT)len;
    return 0;
}

static EVP_PKEY *load_key(const vcard_t *c)
{
    size_t len;
    unsigned char *der = vc_get_bytes(c, "key", &len);
    if (!der)
        return NULL;
    const unsigned char *p = der;
    EVP_PKEY *key = d2i_AutoPrivateKey(NULL, &p, (long)len);
    free(der);
    return key;
}

static int vc_has_key(const vcard_t *c)
{
    return *vc_get(c, "key") != 0;
}

static int store_key(vcard_t *c, EVP_PKEY *key)
{
    unsigned char *der = NULL;
    int len = key ? i2d_PrivateKey(key, &der) : -1;
    if (len <= 0)
        return -1;
    vc_set_bytes(c, "key", der, (size_t)len);
    vc_set(c, "algo", EVP_PKEY_is_a(key, "SM2") ? "SM2" : "RSA");
    OPENSSL_free(der);
    return 0;
}

static int vc_new_key(vcard_t *c, int sm2)
{
    EVP_PKEY *key = sm2 ? EVP_PKEY_Q_keygen(NULL, NULL, "SM2") : EVP_RSA_gen(2048);
    int rc = store_key(c, key);
    EVP_PKEY_free(key);
    return rc;
}

static char *vc_public_pem(const vcard_t *c)
{
    EVP_PKEY *key = load_key(c);
    BIO *b = BIO_new(BIO_s_mem());
    char *pem = NULL;
    if (key && PEM_write_bio_PUBKEY(b, key)) {
        char *data;
        long len = BIO_get_mem_data(b, &data);
        pem = malloc(len + 1);
        memcpy(pem, data, len);
        pem[len] = 0;
    }
    BIO_free(b);
    EVP_PKEY_free(key);
    return pem;
}

static char *vc_sign_b64(const vcard_t *c, const unsigned char *in, size_t len)
{
    EVP_PKEY *key = load_key(c);
    EVP_MD_CTX *md = EVP_MD_CTX_new();
    EVP_PKEY_CTX *pctx = NULL;
    unsigned char *sig = NULL;
    size_t sigLen = 0;
    char *b64 = NULL;
    int sm2 = key && EVP_PKEY_is_a(key, "SM2");
    if (key && md && EVP_DigestSignInit(md, &pctx, sm2 ? EVP_sm3() : EVP_sha1(), NULL, key) == 1
        && (!sm2 || EVP_PKEY_CTX_set1_id(pctx, SM2_ID, strlen(SM2_ID)) == 1)
        && EVP_DigestSign(md, NULL, &sigLen, in, len) == 1 && (sig = malloc(sigLen))
        && EVP_DigestSign(md, sig, &sigLen, in, len) == 1)
        b64 = vc_b64(sig, sigLen);
    free(sig);
    EVP_MD_CTX_free(md);
    EVP_PKEY_free(key);
    return b64;
}

/* A self-signed certificate (DER) for key; the serial (hex) goes to serialHex. */
static unsigned char *self_signed(EVP_PKEY *key, const char *cn, int *derLen, char *serialHex, size_t n)
{
    X509 *x = X509_new();
    BIGNUM *serial = BN_new();
    unsigned char *der = NULL;
    int ok = x && serial && BN_rand(serial, 63, BN_RAND_TOP_ONE, BN_RAND_BOTTOM_ANY)
        && BN_to_ASN1_INTEGER(serial, X509_get_serialNumber(x)) && X509_set_version(x, 2)
        && X509_gmtime_adj(X509_getm_notBefore(x), 0) && X509_gmtime_adj(X509_getm_notAfter(x), 10L * 365 * 24 * 3600)
        && X509_set_pubkey(x, key)
        && X509_NAME_add_entry_by_txt(X509_get_subject_name(x), "CN", MBSTRING_UTF8, (const unsigned char *)cn, -1, -1, 0)
        && X509_set_issuer_name(x, X509_get_subject_name(x))
        && X509_sign(x, key, EVP_PKEY_is_a(key, "SM2") ? EVP_sm3() : EVP_sha256()) > 0
        && (*derLen = i2d_X509(x, &der)) > 0;
    if (ok && serialHex) {
        char *hex = BN_bn2hex(serial);
        snprintf(serialHex, n, "%s", hex);
        OPENSSL_free(hex);
    }
    BN_free(serial);
    X509_free(x);
    return ok ? der : NULL;
}

/* A new card: PIN 88888888, unlock PIN 12345678, SM2 key with its certificate, a server certificate. */
static int make(vcard_t *c)
{
    unsigned char rnd[8];
    char cardid[32], certid[64], userinfo[512];
    unsigned long long v = 0;
    vc_random(rnd, sizeof rnd);
    for (int i = 0; i < 8; i++)
        v = (v << 8) | rnd[i];
    snprintf(cardid, sizeof cardid, "%016llu", 1000000000000000ULL + v % 9000000000000000ULL);
    snprintf(userinfo, sizeof userinfo,
        "%s||张三||01||110101199001011234||测试进出口有限公司||91110000100000000X||1101234567||北京||0100||06", cardid);
    vc_set(c, "inserted", "1");
    vc_set(c, "unlockpin", "12345678");
    set_pin(c, (const unsigned char *)VC_DEFAULT_PIN, (UINT)strlen(VC_DEFAULT_PIN));
    vc_set(c, "cardid", cardid);
    vc_set(c, "icctype", "0");
    vc_set(c, "devtype", "1002");
    vc_set(c, "symalgo", "1025");
    vc_set(c, "userinfo", userinfo);
    if (vc_new_key(c, 1) != 0)
        return -1;

    int len;
    EVP_PKEY *key = load_key(c);
    unsigned char *der = key ? self_signed(key, "张三", &len, certid, sizeof certid) : NULL;
    EVP_PKEY_free(key);
    if (!der)
        return -1;
    vc_set_bytes(c, "signcert", der, (size_t)len);
    vc_set(c, "certid", certid);
    OPENSSL_free(der);

    EVP_PKEY *server = EVP_PKEY_Q_keygen(NULL, NULL, "SM2");
    der = server ? self_signed(server, "RA Server", &len, NULL, 0) : NULL;
    EVP_PKEY_free(server);
    if (!der)
        return -1;
    vc_set_bytes(c, "servercert.server1s.cer", der, (size_t)len);
    OPENSSL_free(der);
    return 0;
}

static void free_items(vcard_t *c)
{
    for (int i = 0; i < c->n; i++) {
        free(c->name[i]);
        free(c->value[i]);
    }
    c->n = 0;
}

int vc_close(vcard_t *c, int save)
{
    int rc = 0;
    if (save) {
        size_t size = 128;
        for (int i = 0; i < c->n; i++)
            size += strlen(c->name[i]) + strlen(c->value[i]) + 2;
        char *text = malloc(size), *p = text;
        p += sprintf(p, "# UserCpuCardApi virtual card (stand-in); delete this file to get a new card\n");
        for (int i = 0; i < c->n; i++)
            p += sprintf(p, "%s=%s\n", c->name[i], c->value[i]);
        size_t len = (size_t)(p - text);
        rc = ftruncate(c->fd, 0) == 0 && pwrite(c->fd, text, len, 0) == (ssize_t)len ? 0 : -1;
        free(text);
    }
    flock(c->fd, LOCK_UN);
    close(c->fd);
    free_items(c);
    return rc;
}

int vc_open(vcard_t *c, int needInserted)
{
    char path[4200];
    struct stat st;
    memset(c, 0, sizeof *c);
    vc_path(path, sizeof path);
    c->fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0600);
    if (c->fd < 0)
        return VC_IOERR;
    if (flock(c->fd, LOCK_EX) != 0 || fstat(c->fd, &st) != 0) {
        close(c->fd);
        return VC_IOERR;
    }
    if (st.st_size == 0) {
        if (make(c) != 0 || vc_close(c, 1) != 0)
            return VC_IOERR;
        return vc_open(c, needInserted);
    }
    char *text = malloc(st.st_size + 1);
    ssize_t got = pread(c->fd, text, st.st_size, 0);
    text[got > 0 ? got : 0] = 0;
    for (char *line = strtok(text, "\r\n"); line; line = strtok(NULL, "\r\n")) {
        char *eq = strchr(line, '=');
        if (line[0] == '#' || !eq)
            continue;
        *eq = 0;
        vc_set(c, line, eq + 1);
    }
    free(text);
    if (!*vc_get(c, "pin") || !*vc_get(c, "cardid")) {
        vc_close(c, 0);
        return VC_IOERR;
    }
    if (needInserted && strcmp(vc_get(c, "inserted"), "1") != 0) {
        vc_close(c, 0);
        return VC_ABSENT;
    }
    return VC_OK;
}

static int vc_pin(vcard_t *c, const char *field, const unsigned char *pin, UINT len, int *triesBefore)
{
    int tries = atoi(vc_get(c, "tries"));
    const char *want = vc_get(c, field);
    char buf[16];
    *triesBefore = tries;
    if (tries <= 0)
        return VC_PIN_LOCKED;
    if (pin && len == strlen(want) && memcmp(pin, want, len) == 0) {
        snprintf(buf, sizeof buf, "%d", VC_MAX_TRIES);
        vc_set(c, "tries", buf);
        return VC_PIN_RIGHT;
    }
    snprintf(buf, sizeof buf, "%d", --tries);
    vc_set(c, "tries", buf);
    return tries == 0 ? VC_PIN_LOCKED : VC_PIN_WRONG;
}

/* ---- the operations of both families ---- */

static void session_set(vc_session_t *s, const char *cardid)
{
    pthread_mutex_lock(&s->mu);
    snprintf(s->verified, sizeof s->verified, "%s", cardid);
    pthread_mutex_unlock(&s->mu);
}

static int session_has(vc_session_t *s, const vcard_t *c)
{
    pthread_mutex_lock(&s->mu);
    int r = s->verified[0] && strcmp(s->verified, vc_get(c, "cardid")) == 0;
    pthread_mutex_unlock(&s->mu);
    return r;
}

static UINT card(const vc_codes_t *k, vcard_t *c)
{
    int r = vc_open(c, 1);
    return r == VC_OK ? 0 : r == VC_ABSENT ? k->connect : k->open;
}

/* Closes the card; a failed save turns a success into the open error. */
static UINT done(const vc_codes_t *k, vcard_t *c, int save, UINT rc)
{
    if (vc_close(c, save) != 0 && rc == 0)
        rc = k->open;
    return rc;
}

static UINT put(const vc_codes_t *k, unsigned char *out, UINT *outLen, const void *data, size_t len)
{
    int r = vc_put(out, outLen, data, len);
    return r == 0 ? 0 : r == 1 ? k->buffer : k->param;
}

static UINT check_pin(const vc_codes_t *k, vcard_t *c, const unsigned char *pin, UINT len)
{
    int before, r = vc_pin(c, "pin", pin, len, &before);
    return r == VC_PIN_RIGHT ? 0 : r == VC_PIN_LOCKED ? k->locked : k->pin + (k->pinPlusTries ? (UINT)before : 0);
}

static void set_pin(vcard_t *c, const unsigned char *pin, UINT len)
{
    char buf[64];
    memcpy(buf, pin, len);
    buf[len] = 0;
    vc_set(c, "pin", buf);
    snprintf(buf, sizeof buf, "%d", VC_MAX_TRIES);
    vc_set(c, "tries", buf);
}

UINT vc_op_init(const vc_codes_t *k, vc_session_t *s)
{
    vcard_t c;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    session_set(s, "");
    return done(k, &c, 0, 0);
}

UINT vc_op_close(vc_session_t *s)
{
    session_set(s, "");
    return 0;
}

UINT vc_op_verify(const vc_codes_t *k, vc_session_t *s, const unsigned char *pin, UINT len)
{
    vcard_t c;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    session_set(s, "");
    rc = check_pin(k, &c, pin, len);
    if (!rc)
        session_set(s, vc_get(&c, "cardid"));
    return done(k, &c, 1, rc);
}

UINT vc_op_change(const vc_codes_t *k, vc_session_t *s, const unsigned char *old, UINT oldLen, const unsigned char *pin, UINT len)
{
    vcard_t c;
    if (!pin || len == 0 || len >= 64)
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    rc = check_pin(k, &c, old, oldLen);
    if (!rc)
        set_pin(&c, pin, len);
    return done(k, &c, 1, rc);
}

UINT vc_op_unlock(const vc_codes_t *k, vc_session_t *s, const unsigned char *unlock, UINT unlockLen, const unsigned char *pin, UINT len)
{
    vcard_t c;
    if (!pin || len == 0 || len >= 64)
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    const char *want = vc_get(&c, "unlockpin");
    if (!unlock || unlockLen != strlen(want) || memcmp(unlock, want, unlockLen) != 0)
        return done(k, &c, 0, k->unlock);
    set_pin(&c, pin, len);
    session_set(s, "");
    return done(k, &c, 1, 0);
}

UINT vc_op_text(const vc_codes_t *k, const char *field, int gb2312, unsigned char *out, UINT *outLen)
{
    vcard_t c;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    const char *v = vc_get(&c, field);
    if (!*v) {
        rc = k->noData;
    } else if (gb2312) {
        size_t n;
        char *g = vc_gb2312(v, &n);
        rc = g ? put(k, out, outLen, g, n) : k->data;
        free(g);
    } else {
        rc = put(k, out, outLen, v, strlen(v));
    }
    return done(k, &c, 0, rc);
}

UINT vc_op_number(const vc_codes_t *k, const char *field, UINT *value)
{
    vcard_t c;
    if (!value)
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    *value = (UINT)strtoul(vc_get(&c, field), NULL, 10);
    return done(k, &c, 0, 0);
}

UINT vc_op_crypt_algo(const vc_codes_t *k, UINT *algo)
{
    vcard_t c;
    if (!algo)
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    *algo = strcmp(vc_get(&c, "algo"), "RSA") == 0 ? 1 : 0;
    return done(k, &c, 0, 0);
}

UINT vc_op_asym_flag(const vc_codes_t *k, uint64_t *flag)
{
    vcard_t c;
    if (!flag)
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    *flag = strcmp(vc_get(&c, "algo"), "RSA") == 0 ? 0x10000 : 0x20100;
    return done(k, &c, 0, 0);
}

static UINT put_public(const vc_codes_t *k, const vcard_t *c, unsigned char *out, UINT *outLen)
{
    char *pem = vc_public_pem(c);
    UINT rc = pem ? put(k, out, outLen, pem, strlen(pem)) : k->data;
    free(pem);
    return rc;
}

UINT vc_op_issue(const vc_codes_t *k, vc_session_t *s, const unsigned char *pin, UINT len, int sm2, unsigned char *out, UINT *outLen)
{
    vcard_t c;
    if (len >= 64 || (len && !pin))
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    set_pin(&c, len ? pin : (const unsigned char *)VC_DEFAULT_PIN, len ? len : (UINT)strlen(VC_DEFAULT_PIN));
    session_set(s, "");
    rc = vc_new_key(&c, sm2) == 0 ? put_public(k, &c, out, outLen) : k->data;
    return done(k, &c, rc == 0, rc);
}

UINT vc_op_format(const vc_codes_t *k, vc_session_t *s)
{
    static const char *erased[] = { "key", "certid", "signcert", "envcert", "casignkey", "caenvkey", "kmskey", "envdata", "cardinfo" };
    vcard_t c;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    for (size_t i = 0; i < sizeof erased / sizeof *erased; i++)
        vc_set(&c, erased[i], "");
    session_set(s, "");
    return done(k, &c, 1, 0);
}

UINT vc_op_public_key(const vc_codes_t *k, unsigned char *out, UINT *outLen)
{
    vcard_t c;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    rc = vc_has_key(&c) ? put_public(k, &c, out, outLen) : k->noKey;
    return done(k, &c, 0, rc);
}

UINT vc_op_gen_key(const vc_codes_t *k, uint64_t algo, unsigned char *out, UINT *outLen)
{
    vcard_t c;
    if (algo != 0x20100 && algo != 0x10000)
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    rc = vc_new_key(&c, algo == 0x20100) == 0 ? put_public(k, &c, out, outLen) : k->data;
    return done(k, &c, rc == 0, rc);
}

UINT vc_op_write(const vc_codes_t *k, const unsigned char *items[7], const UINT lens[7], const unsigned char *pin, UINT pinLen)
{
    static const char *names[7] = { "signcert", "envcert", "casignkey", "caenvkey", "kmskey", "envdata", "cardinfo" };
    char serial[128];
    vcard_t c;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    rc = check_pin(k, &c, pin, pinLen);
    if (rc)
        return done(k, &c, 1, rc);
    if (items[0] && vc_cert_serial(items[0], lens[0], serial, sizeof serial) != 0)
        return done(k, &c, 1, k->decode);
    for (int i = 0; i < 7; i++)
        if (items[i])
            vc_set_bytes(&c, names[i], items[i], lens[i]);
    if (items[0])
        vc_set(&c, "certid", serial);
    return done(k, &c, 1, 0);
}

/* The card of a verified session with a key, or an error. */
static UINT signing_card(const vc_codes_t *k, vc_session_t *s, vcard_t *c)
{
    UINT rc = card(k, c);
    if (rc)
        return rc;
    rc = !session_has(s, c) ? k->notVerified : !vc_has_key(c) ? k->noKey : 0;
    if (rc)
        vc_close(c, 0);
    return rc;
}

UINT vc_op_sign(const vc_codes_t *k, vc_session_t *s, const unsigned char *in, UINT inLen,
    unsigned char *sig, UINT *sigLen, unsigned char *certId, UINT *certIdLen)
{
    vcard_t c;
    if (!in || !inLen)
        return k->param;
    UINT rc = signing_card(k, s, &c);
    if (rc)
        return rc;
    char *b64 = vc_sign_b64(&c, in, inLen);
    const char *id = vc_get(&c, "certid");
    rc = !b64 ? k->data : put(k, sig, sigLen, b64, strlen(b64));
    if (!rc)
        rc = put(k, certId, certIdLen, id, strlen(id));
    free(b64);
    return done(k, &c, 0, rc);
}

UINT vc_op_identify(const vc_codes_t *k, vc_session_t *s, const unsigned char *rand, UINT randLen,
    unsigned char *sig, UINT *sigLen, unsigned char *clientRand, UINT *clientRandLen, unsigned char *certId, UINT *certIdLen)
{
    vcard_t c;
    size_t n = 0;
    unsigned char *server = rand ? vc_unb64((const char *)rand, randLen, &n) : NULL;
    if (!server || !n) {
        free(server);
        return k->decode;
    }
    UINT rc = signing_card(k, s, &c);
    if (rc) {
        free(server);
        return rc;
    }
    unsigned char client[48];
    vc_random(client, sizeof client);
    char *b64 = vc_sign_b64(&c, server, n), *cb = vc_b64(client, sizeof client);
    const char *id = vc_get(&c, "certid");
    rc = !b64 ? k->data : put(k, sig, sigLen, b64, strlen(b64));
    if (!rc)
        rc = put(k, clientRand, clientRandLen, cb, strlen(cb));
    if (!rc)
        rc = put(k, certId, certIdLen, id, strlen(id));
    free(b64);
    free(cb);
    free(server);
    return done(k, &c, 0, rc);
}

UINT vc_op_server_cert(const vc_codes_t *k, const char *name, UINT *len)
{
    vcard_t c;
    char field[512];
    size_t n;
    if (!name || !len)
        return k->param;
    UINT rc = card(k, &c);
    if (rc)
        return rc;
    snprintf(field, sizeof field, "servercert.%s", name);
    unsigned char *der = vc_get_bytes(&c, field, &n);
    if (!der)
        rc = k->noData;
    else if (*len < n)
        rc = k->buffer;
    *len = der ? (UINT)n : *len;
    free(der);
    return done(k, &c, 0, rc);
}

int vc_tries(void)
{
    vcard_t c;
    if (vc_open(&c, 0) != VC_OK)
        return -1;
    int tries = atoi(vc_get(&c, "tries"));
    vc_close(&c, 0);
    return tries;
}
