/*
 * Stand-in for SPSecureAPI.dll, the customs card (PointSec/"Spc") reader middleware, which can't
 * be had. It is a virtual card: its PIN, tries left, card id, RSA key and certificate live in the
 * file SPSecureAPI.card beside this library (the program folder). The file is made on first use
 * with a fresh RSA-2048 key and a self-signed certificate; its PIN is 88888888 and can be edited.
 * Signatures and digests are computed for real with OpenSSL libcrypto.
 *
 * Functions (all return 0 on success or an error code that SpcGetErrMsg turns into text):
 *   SpcInitEnvEx()                        open the card (a new session, PIN not verified)
 *   SpcClearEnv()                         close the card
 *   SpcVerifyPIN(pin, len)                check the PIN; counts tries, locks at 0
 *   SpcGetCardID(buf, &len)               card id (ASCII)
 *   SpcGetCardUserInfo(buf, &len)         holder info XML (ASCII, a subset of GB2312)
 *   SpcGetSignCert(buf, &len)             signing certificate, DER
 *   SpcSignData(in, inLen, sig, &sigLen)  SHA1withRSA (PKCS#1 v1.5) over the data
 *   SpcSignDataNoHash(in, inLen, sig, &sigLen)
 *                                         the data is a digest: 20 bytes are signed as SHA-1,
 *                                         32 bytes as SHA-256 (PKCS#1 v1.5 DigestInfo), other
 *                                         lengths with bare PKCS#1 v1.5 type 1 padding
 *   SpcGetErrMsg(code)                    the message of a code (UTF-8, owned by the library)
 * Buffer lengths are in/out: buffer size in, data length out.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <openssl/bio.h>
#include <openssl/bn.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/rand.h>
#include <openssl/rsa.h>
#include <openssl/x509.h>

typedef unsigned int UINT;

#define SPC_OK 0u
#define SPC_ERR_CONNECT 50040u     /* card file can't be read or made */
#define SPC_ERR_NOT_VERIFIED 51540u
#define SPC_ERR_PIN 51550u
#define SPC_ERR_LOCKED 51560u
#define SPC_ERR_NOT_OPEN 51580u
#define SPC_ERR_SIGN 51600u
#define SPC_ERR_BUFFER 51610u
#define SPC_ERR_PARAM 51620u

#define CARD_FILE "SPSecureAPI.card"
#define DEFAULT_PIN "88888888"
#define MAX_TRIES 5

typedef struct {
    char pin[64];
    int tries;
    char cardid[32];
    char username[64];
    char *pem; /* key and certificate, PEM, as written */
    EVP_PKEY *key;
    X509 *cert;
} card_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int opened = 0;
static int pin_ok = 0;

static void card_path(char *out, size_t n)
{
    Dl_info info;
    const char *dir = ".";
    char buf[4096];
    if (dladdr((void *)card_path, &info) && info.dli_fname) {
        snprintf(buf, sizeof buf, "%s", info.dli_fname);
        char *slash = strrchr(buf, '/');
        if (slash) {
            *slash = 0;
            dir = buf;
        }
    }
    snprintf(out, n, "%s/%s", dir, CARD_FILE);
}

static void card_free(card_t *c)
{
    free(c->pem);
    EVP_PKEY_free(c->key);
    X509_free(c->cert);
    memset(c, 0, sizeof *c);
}

static int card_write(const char *path, const card_t *c)
{
    char tmp[4200];
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    FILE *f = fopen(tmp, "w");
    if (!f)
        return -1;
    chmod(tmp, 0600);
    fprintf(f, "# SPSecureAPI virtual card (stand-in); delete this file to get a new card\n");
    fprintf(f, "pin=%s\ntries=%d\ncardid=%s\nusername=%s\n%s", c->pin, c->tries, c->cardid, c->username, c->pem);
    if (fclose(f) != 0)
        return -1;
    return rename(tmp, path);
}

/* A new card: RSA-2048 key, self-signed certificate, random 13-digit card id. */
static int card_make(const char *path)
{
    card_t c;
    unsigned char rnd[8];
    memset(&c, 0, sizeof c);
    if (RAND_bytes(rnd, sizeof rnd) != 1)
        return -1;
    unsigned long long v = 0;
    for (int i = 0; i < 8; i++)
        v = (v << 8) | rnd[i];
    snprintf(c.cardid, sizeof c.cardid, "%013llu", 1000000000000ULL + v % 9000000000000ULL);
    snprintf(c.pin, sizeof c.pin, "%s", DEFAULT_PIN);
    snprintf(c.username, sizeof c.username, "Card %s", c.cardid);
    c.tries = MAX_TRIES;

    EVP_PKEY *key = EVP_RSA_gen(2048);
    X509 *x = X509_new();
    BIGNUM *serial = BN_new();
    BIO *bio = BIO_new(BIO_s_mem());
    int ok = key && x && serial && bio
        && BN_rand(serial, 63, BN_RAND_TOP_ANY, BN_RAND_BOTTOM_ANY)
        && BN_to_ASN1_INTEGER(serial, X509_get_serialNumber(x))
        && X509_set_version(x, 2)
        && X509_gmtime_adj(X509_getm_notBefore(x), 0)
        && X509_gmtime_adj(X509_getm_notAfter(x), 10L * 365 * 24 * 3600)
        && X509_set_pubkey(x, key);
    if (ok) {
        X509_NAME *name = X509_get_subject_name(x);
        ok = X509_NAME_add_entry_by_txt(name, "C", MBSTRING_ASC, (const unsigned char *)"CN", -1, -1, 0)
            && X509_NAME_add_entry_by_txt(name, "O", MBSTRING_ASC, (const unsigned char *)"SPSecureAPI virtual card", -1, -1, 0)
            && X509_NAME_add_entry_by_txt(name, "CN", MBSTRING_ASC, (const unsigned char *)c.cardid, -1, -1, 0)
            && X509_set_issuer_name(x, name)
            && X509_sign(x, key, EVP_sha256())
            && PEM_write_bio_PrivateKey(bio, key, NULL, NULL, 0, NULL, NULL)
            && PEM_write_bio_X509(bio, x);
    }
    if (ok) {
        char *data;
        long len = BIO_get_mem_data(bio, &data);
        c.pem = malloc(len + 1);
        memcpy(c.pem, data, len);
        c.pem[len] = 0;
        ok = card_write(path, &c) == 0;
    }
    free(c.pem);
    BIO_free(bio);
    BN_free(serial);
    X509_free(x);
    EVP_PKEY_free(key);
    return ok ? 0 : -1;
}

static void header_value(const char *text, const char *name, char *out, size_t n)
{
    size_t len = strlen(name);
    for (const char *p = text; p && *p; p = strchr(p, '\n') ? strchr(p, '\n') + 1 : NULL) {
        if (strncmp(p, name, len) == 0 && p[len] == '=') {
            const char *v = p + len + 1;
            size_t vl = strcspn(v, "\r\n");
            if (vl >= n)
                vl = n - 1;
            memcpy(out, v, vl);
            out[vl] = 0;
            return;
        }
    }
    out[0] = 0;
}

/* Loads the card, making it on first use. 0 or SPC_ERR_CONNECT. */
static UINT card_load(card_t *c, char *path, size_t pathLen)
{
    memset(c, 0, sizeof *c);
    card_path(path, pathLen);
    FILE *f = fopen(path, "r");
    if (!f) {
        if (card_make(path) != 0 || !(f = fopen(path, "r")))
            return SPC_ERR_CONNECT;
    }
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(size + 1);
    size_t got = fread(text, 1, size, f);
    fclose(f);
    text[got] = 0;

    char tries[16];
    header_value(text, "pin", c->pin, sizeof c->pin);
    header_value(text, "tries", tries, sizeof tries);
    header_value(text, "cardid", c->cardid, sizeof c->cardid);
    header_value(text, "username", c->username, sizeof c->username);
    c->tries = atoi(tries);
    char *begin = strstr(text, "-----BEGIN");
    if (begin) {
        c->pem = strdup(begin);
        BIO *b = BIO_new_mem_buf(c->pem, -1);
        c->key = PEM_read_bio_PrivateKey(b, NULL, NULL, NULL);
        BIO_free(b);
        b = BIO_new_mem_buf(c->pem, -1);
        c->cert = PEM_read_bio_X509(b, NULL, NULL, NULL);
        BIO_free(b);
    }
    free(text);
    if (!c->key || !c->cert || !c->pin[0] || !c->cardid[0]) {
        card_free(c);
        return SPC_ERR_CONNECT;
    }
    return SPC_OK;
}

static UINT put(unsigned char *out, UINT *outLen, const void *data, UINT len)
{
    if (!out || !outLen)
        return SPC_ERR_PARAM;
    if (*outLen < len) {
        *outLen = len;
        return SPC_ERR_BUFFER;
    }
    memcpy(out, data, len);
    *outLen = len;
    return SPC_OK;
}

UINT SpcInitEnvEx(void)
{
    char path[4200];
    card_t c;
    pthread_mutex_lock(&lock);
    UINT rc = card_load(&c, path, sizeof path);
    card_free(&c);
    opened = rc == SPC_OK;
    pin_ok = 0;
    pthread_mutex_unlock(&lock);
    return rc;
}

UINT SpcClearEnv(void)
{
    pthread_mutex_lock(&lock);
    opened = 0;
    pin_ok = 0;
    pthread_mutex_unlock(&lock);
    return SPC_OK;
}

UINT SpcVerifyPIN(const unsigned char *szPIN, UINT nPINLen)
{
    char path[4200];
    card_t c;
    UINT rc;
    pthread_mutex_lock(&lock);
    if (!opened) {
        pthread_mutex_unlock(&lock);
        return SPC_ERR_NOT_OPEN;
    }
    pin_ok = 0;
    rc = card_load(&c, path, sizeof path);
    if (rc == SPC_OK) {
        if (c.tries <= 0) {
            rc = SPC_ERR_LOCKED;
        } else if (szPIN && nPINLen == strlen(c.pin) && memcmp(szPIN, c.pin, nPINLen) == 0) {
            if (c.tries != MAX_TRIES) {
                c.tries = MAX_TRIES;
                card_write(path, &c);
            }
            pin_ok = 1;
        } else {
            c.tries--;
            rc = card_write(path, &c) != 0 ? SPC_ERR_CONNECT : c.tries == 0 ? SPC_ERR_LOCKED : SPC_ERR_PIN;
        }
        card_free(&c);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

/* Loads the card of an open session; needPin also asks for a verified PIN. */
static UINT session_card(card_t *c, int needPin)
{
    char path[4200];
    if (!opened)
        return SPC_ERR_NOT_OPEN;
    if (needPin && !pin_ok)
        return SPC_ERR_NOT_VERIFIED;
    return card_load(c, path, sizeof path);
}

UINT SpcGetCardID(unsigned char *szCardID, UINT *nCardIDLen)
{
    card_t c;
    pthread_mutex_lock(&lock);
    UINT rc = session_card(&c, 0);
    if (rc == SPC_OK) {
        rc = put(szCardID, nCardIDLen, c.cardid, strlen(c.cardid));
        card_free(&c);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

UINT SpcGetCardUserInfo(unsigned char *szInfo, UINT *nInfoLen)
{
    card_t c;
    char xml[512];
    pthread_mutex_lock(&lock);
    UINT rc = session_card(&c, 0);
    if (rc == SPC_OK) {
        snprintf(xml, sizeof xml,
            "<?xml version=\"1.0\" encoding=\"GB2312\"?><CardUserInfo><CardID>%s</CardID><UserName>%s</UserName></CardUserInfo>",
            c.cardid, c.username);
        rc = put(szInfo, nInfoLen, xml, strlen(xml));
        card_free(&c);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

UINT SpcGetSignCert(unsigned char *szCert, UINT *nCertLen)
{
    card_t c;
    pthread_mutex_lock(&lock);
    UINT rc = session_card(&c, 0);
    if (rc == SPC_OK) {
        unsigned char *der = NULL;
        int len = i2d_X509(c.cert, &der);
        rc = len > 0 ? put(szCert, nCertLen, der, len) : SPC_ERR_SIGN;
        OPENSSL_free(der);
        card_free(&c);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

static UINT sign(const unsigned char *in, UINT inLen, unsigned char *sig, UINT *sigLen, int hash)
{
    card_t c;
    if (!in || !inLen || !sig || !sigLen)
        return SPC_ERR_PARAM;
    pthread_mutex_lock(&lock);
    UINT rc = session_card(&c, 1);
    if (rc == SPC_OK) {
        size_t len = EVP_PKEY_get_size(c.key);
        unsigned char *out = malloc(len);
        int ok;
        if (hash) {
            EVP_MD_CTX *md = EVP_MD_CTX_new();
            ok = md && EVP_DigestSignInit(md, NULL, EVP_sha1(), NULL, c.key) == 1
                && EVP_DigestSign(md, out, &len, in, inLen) == 1;
            EVP_MD_CTX_free(md);
        } else {
            EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new(c.key, NULL);
            const EVP_MD *digest = inLen == 20 ? EVP_sha1() : inLen == 32 ? EVP_sha256() : NULL;
            ok = ctx && EVP_PKEY_sign_init(ctx) == 1
                && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) == 1
                && (!digest || EVP_PKEY_CTX_set_signature_md(ctx, digest) == 1)
                && EVP_PKEY_sign(ctx, out, &len, in, inLen) == 1;
            EVP_PKEY_CTX_free(ctx);
        }
        rc = ok ? put(sig, sigLen, out, (UINT)len) : SPC_ERR_SIGN;
        free(out);
        card_free(&c);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

UINT SpcSignData(const unsigned char *szInData, UINT nInDataLen, unsigned char *szSignData, UINT *nSignDataLen)
{
    return sign(szInData, nInDataLen, szSignData, nSignDataLen, 1);
}

UINT SpcSignDataNoHash(const unsigned char *szInData, UINT nInDataLen, unsigned char *szSignData, UINT *nSignDataLen)
{
    return sign(szInData, nInDataLen, szSignData, nSignDataLen, 0);
}

const char *SpcGetErrMsg(UINT errCode)
{
    static __thread char msg[4400];
    switch (errCode) {
    case SPC_OK:
        return "成功";
    case SPC_ERR_CONNECT: {
        char path[4200];
        card_path(path, sizeof path);
        snprintf(msg, sizeof msg, "连接卡介质失败:虚拟卡文件%s无法读取或创建", path);
        return msg;
    }
    case SPC_ERR_NOT_VERIFIED:
        return "未验证口令,不能使用卡上的私钥";
    case SPC_ERR_PIN: {
        char path[4200];
        card_t c;
        pthread_mutex_lock(&lock);
        UINT rc = card_load(&c, path, sizeof path);
        snprintf(msg, sizeof msg, "口令错误,还可以尝试%d次", rc == SPC_OK ? c.tries : 0);
        card_free(&c);
        pthread_mutex_unlock(&lock);
        return msg;
    }
    case SPC_ERR_LOCKED:
        return "口令被锁死";
    case SPC_ERR_NOT_OPEN:
        return "卡环境未初始化,请先打开卡(SpcInitEnvEx)";
    case SPC_ERR_SIGN:
        return "卡签名运算失败";
    case SPC_ERR_BUFFER:
        return "输出缓冲区太小";
    case SPC_ERR_PARAM:
        return "参数错误";
    default:
        snprintf(msg, sizeof msg, "未知的错误码:%u", errCode);
        return msg;
    }
}
