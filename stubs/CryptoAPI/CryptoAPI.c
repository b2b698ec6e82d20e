/*
 * Stand-in for the Win32 CryptoAPI in advapi32.dll (CryptAcquireContextA ... CryptReleaseContext) and for
 * the two vendor CSPs behind it that the JSCA security plug-in (007) opens through
 * TelraLia.Pub.Utils.Win32.Crypt32: "IdeaBank Secucard Cryptographic Provider V1.0" and
 * "HaiTai Cryptographic Service Provider 20575". Mono finds it through the dllmap in
 * TelraLia.Pub.Utils.dll.config (advapi32.dll -> libCryptoAPI.so).
 *
 * The virtual device lives in the folder of this library (the program folder):
 *   CryptoAPI/<provider name>/                 a provider (PROV_RSA_FULL)
 *   CryptoAPI/<provider name>/<container>/     a key container, holding
 *       cert.pem  the signing certificate (KP_CERTIFICATE gives it as DER)
 *       key.pem   its RSA private key (AT_SIGNATURE)
 *       pin.txt   the PIN (PP_SIGNATURE_PIN)
 * Hashes are real SHA-1, signatures real RSA PKCS#1 v1.5 (OpenSSL libcrypto), returned little-endian as
 * CryptSignHash does. A failure returns FALSE and sets errno to the Win32 error code, which Mono hands to
 * Marshal.GetLastWin32Error() as GetLastError would.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/rsa.h>
#include <openssl/x509.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef unsigned char BYTE;
typedef uintptr_t HCRYPT;

#define PROV_RSA_FULL 1
#define CRYPT_MACHINE_KEYSET 0x20
#define CRYPT_SILENT 0x40
#define PP_ENUMCONTAINERS 2
#define PP_SIGNATURE_PIN 33
#define CRYPT_FIRST 1
#define AT_SIGNATURE 2
#define KP_CERTIFICATE 26
#define CALG_SHA1 0x8004

#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define NTE_BAD_UID 0x80090001u
#define NTE_BAD_HASH 0x80090002u
#define NTE_BAD_KEY 0x80090003u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_FLAGS 0x80090009u
#define NTE_BAD_TYPE 0x8009000Au
#define NTE_BAD_HASH_STATE 0x8009000Cu
#define NTE_NO_KEY 0x8009000Du
#define NTE_BAD_KEYSET 0x80090016u
#define NTE_KEYSET_NOT_DEF 0x80090019u
#define NTE_PROV_TYPE_NO_MATCH 0x8009001Bu
#define NTE_FAIL 0x80090020u
#define SCARD_E_NO_SUCH_CERTIFICATE 0x8010002Cu
#define SCARD_W_WRONG_CHV 0x8010006Bu
#define SCARD_W_CARD_NOT_AUTHENTICATED 0x8010006Fu

#define PROV_MAGIC 0x50524F56u
#define KEY_MAGIC 0x4B455921u
#define HASH_MAGIC 0x48415348u

struct prov {
    DWORD magic;
    char dir[PATH_MAX];        /* the provider folder */
    char container[PATH_MAX];  /* the container folder, "" for a context without container */
    char **names;              /* container names for PP_ENUMCONTAINERS */
    int count, pos;
    int pin_ok;
};

struct key {
    DWORD magic;
    char container[PATH_MAX];
};

struct hash {
    DWORD magic;
    struct prov *prov;
    EVP_MD_CTX *ctx;
    BYTE digest[EVP_MAX_MD_SIZE];
    unsigned int digest_len;
    int finished;
};

static BOOL fail(DWORD code)
{
    errno = (int)code;
    return 0;
}

static const char *program_dir(void)
{
    static char dir[PATH_MAX];
    Dl_info info;
    if (!dir[0] && dladdr((void *)program_dir, &info) && info.dli_fname) {
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        char *slash = strrchr(dir, '/');
        if (slash) *slash = 0; else strcpy(dir, ".");
    }
    return dir;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static char *read_file(const char *dir, const char *name)
{
    char path[PATH_MAX + 16];
    snprintf(path, sizeof path, "%s/%s", dir, name);
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    char *buf = calloc(1, 4096);
    size_t n = fread(buf, 1, 4095, f);
    fclose(f);
    while (n > 0 && (buf[n - 1] == '\n' || buf[n - 1] == '\r' || buf[n - 1] == ' ')) buf[--n] = 0;
    return buf;
}

static EVP_PKEY *load_key(const char *container)
{
    char path[PATH_MAX + 16];
    snprintf(path, sizeof path, "%s/key.pem", container);
    FILE *f = fopen(path, "r");
    if (!f) return NULL;
    EVP_PKEY *pkey = PEM_read_PrivateKey(f, NULL, NULL, NULL);
    fclose(f);
    return pkey;
}

static int cmp_names(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

static void free_names(struct prov *p)
{
    for (int i = 0; i < p->count; i++) free(p->names[i]);
    free(p->names);
    p->names = NULL;
    p->count = p->pos = 0;
}

static void list_containers(struct prov *p)
{
    free_names(p);
    DIR *d = opendir(p->dir);
    if (!d) return;
    struct dirent *e;
    char path[2 * PATH_MAX];
    while ((e = readdir(d)) != NULL) {
        snprintf(path, sizeof path, "%s/%s", p->dir, e->d_name);
        if (e->d_name[0] == '.' || !is_dir(path)) continue;
        p->names = realloc(p->names, sizeof(char *) * (p->count + 1));
        p->names[p->count++] = strdup(e->d_name);
    }
    closedir(d);
    qsort(p->names, p->count, sizeof(char *), cmp_names);
}

static struct prov *as_prov(HCRYPT h)
{
    struct prov *p = (struct prov *)h;
    return p && p->magic == PROV_MAGIC ? p : NULL;
}

BOOL CryptAcquireContextA(HCRYPT *phProv, const char *szContainer, const char *szProvider, DWORD dwProvType, DWORD dwFlags)
{
    if (!phProv) return fail(ERROR_INVALID_PARAMETER);
    *phProv = 0;
    if (dwFlags & ~(DWORD)(CRYPT_MACHINE_KEYSET | CRYPT_SILENT)) return fail(NTE_BAD_FLAGS);
    if (dwProvType != PROV_RSA_FULL) return fail(NTE_PROV_TYPE_NO_MATCH);

    struct prov *p = calloc(1, sizeof *p);
    snprintf(p->dir, sizeof p->dir, "%s/CryptoAPI/%s", program_dir(), szProvider ? szProvider : "");
    if (!szProvider || !is_dir(p->dir)) {
        free(p);
        return fail(NTE_KEYSET_NOT_DEF);
    }
    if (szContainer && szContainer[0]) {
        snprintf(p->container, sizeof p->container, "%s/%s", p->dir, szContainer);
        if (!is_dir(p->container)) {
            free(p);
            return fail(NTE_BAD_KEYSET);
        }
    }
    p->magic = PROV_MAGIC;
    *phProv = (HCRYPT)p;
    return 1;
}

BOOL CryptGetProvParam(HCRYPT hProv, DWORD dwParam, char *pbData, DWORD *pdwDataLen, DWORD dwFlags)
{
    struct prov *p = as_prov(hProv);
    if (!p) return fail(NTE_BAD_UID);
    if (dwParam != PP_ENUMCONTAINERS) return fail(NTE_BAD_TYPE);
    if (!pdwDataLen) return fail(ERROR_INVALID_PARAMETER);
    if ((dwFlags & CRYPT_FIRST) || !p->names) list_containers(p);
    if (p->pos >= p->count) return fail(ERROR_NO_MORE_ITEMS);

    const char *name = p->names[p->pos];
    DWORD need = (DWORD)strlen(name) + 1;
    if (!pbData) {
        *pdwDataLen = need;
        return 1;
    }
    if (*pdwDataLen < need) {
        *pdwDataLen = need;
        return fail(ERROR_MORE_DATA);
    }
    memcpy(pbData, name, need);
    *pdwDataLen = need;
    p->pos++;
    return 1;
}

BOOL CryptSetProvParam(HCRYPT hProv, DWORD dwParam, const BYTE *pbData, DWORD dwFlags)
{
    struct prov *p = as_prov(hProv);
    if (!p) return fail(NTE_BAD_UID);
    if (dwParam != PP_SIGNATURE_PIN) return fail(NTE_BAD_TYPE);
    if (!pbData) return fail(ERROR_INVALID_PARAMETER);
    if (!p->container[0]) return fail(NTE_BAD_KEYSET);

    char *pin = read_file(p->container, "pin.txt");
    if (!pin) return fail(NTE_FAIL);
    p->pin_ok = strcmp(pin, (const char *)pbData) == 0;
    free(pin);
    return p->pin_ok ? 1 : fail(SCARD_W_WRONG_CHV);
}

BOOL CryptGetUserKey(HCRYPT hProv, DWORD dwKeySpec, HCRYPT *phUserKey)
{
    struct prov *p = as_prov(hProv);
    if (!p) return fail(NTE_BAD_UID);
    if (!phUserKey) return fail(ERROR_INVALID_PARAMETER);
    *phUserKey = 0;
    char path[PATH_MAX + 16];
    snprintf(path, sizeof path, "%s/key.pem", p->container);
    struct stat st;
    if (dwKeySpec != AT_SIGNATURE || !p->container[0] || stat(path, &st) != 0) return fail(NTE_NO_KEY);

    struct key *k = calloc(1, sizeof *k);
    k->magic = KEY_MAGIC;
    snprintf(k->container, sizeof k->container, "%s", p->container);
    *phUserKey = (HCRYPT)k;
    return 1;
}

BOOL CryptGetKeyParam(HCRYPT hKey, DWORD dwParam, BYTE *pbData, DWORD *pdwDataLen, DWORD dwFlags)
{
    struct key *k = (struct key *)hKey;
    if (!k || k->magic != KEY_MAGIC) return fail(NTE_BAD_KEY);
    if (dwParam != KP_CERTIFICATE) return fail(NTE_BAD_TYPE);
    if (!pdwDataLen) return fail(ERROR_INVALID_PARAMETER);

    char path[PATH_MAX + 16];
    snprintf(path, sizeof path, "%s/cert.pem", k->container);
    FILE *f = fopen(path, "r");
    X509 *cert = f ? PEM_read_X509(f, NULL, NULL, NULL) : NULL;
    if (f) fclose(f);
    if (!cert) return fail(SCARD_E_NO_SUCH_CERTIFICATE);
    BYTE *der = NULL;
    int len = i2d_X509(cert, &der);
    X509_free(cert);
    if (len <= 0) return fail(SCARD_E_NO_SUCH_CERTIFICATE);

    BOOL ok = 1;
    DWORD code = 0;
    if (pbData && *pdwDataLen < (DWORD)len) {
        ok = 0;
        code = ERROR_MORE_DATA;
    } else if (pbData) {
        memcpy(pbData, der, len);
    }
    *pdwDataLen = (DWORD)len;
    OPENSSL_free(der);
    return ok ? 1 : fail(code);
}

BOOL CryptCreateHash(HCRYPT hProv, DWORD Algid, HCRYPT hKey, DWORD dwFlags, HCRYPT *phHash)
{
    struct prov *p = as_prov(hProv);
    if (!p) return fail(NTE_BAD_UID);
    if (!phHash) return fail(ERROR_INVALID_PARAMETER);
    *phHash = 0;
    if (Algid != CALG_SHA1) return fail(NTE_BAD_ALGID);
    if (hKey) return fail(NTE_BAD_KEY);
    if (dwFlags) return fail(NTE_BAD_FLAGS);

    struct hash *h = calloc(1, sizeof *h);
    h->magic = HASH_MAGIC;
    h->prov = p;
    h->ctx = EVP_MD_CTX_new();
    EVP_DigestInit_ex(h->ctx, EVP_sha1(), NULL);
    *phHash = (HCRYPT)h;
    return 1;
}

static struct hash *as_hash(HCRYPT hHash)
{
    struct hash *h = (struct hash *)hHash;
    return h && h->magic == HASH_MAGIC ? h : NULL;
}

BOOL CryptHashData(HCRYPT hHash, const BYTE *pbData, DWORD dwDataLen, DWORD dwFlags)
{
    struct hash *h = as_hash(hHash);
    if (!h) return fail(NTE_BAD_HASH);
    if (h->finished) return fail(NTE_BAD_HASH_STATE);
    if (dwDataLen && !pbData) return fail(ERROR_INVALID_PARAMETER);
    EVP_DigestUpdate(h->ctx, pbData, dwDataLen);
    return 1;
}

BOOL CryptSignHashA(HCRYPT hHash, DWORD dwKeySpec, const char *szDescription, DWORD dwFlags, BYTE *pbSignature, DWORD *pdwSigLen)
{
    struct hash *h = as_hash(hHash);
    if (!h) return fail(NTE_BAD_HASH);
    if (!pdwSigLen) return fail(ERROR_INVALID_PARAMETER);
    struct prov *p = as_prov((HCRYPT)h->prov);
    if (!p) return fail(NTE_BAD_UID);
    EVP_PKEY *pkey = dwKeySpec == AT_SIGNATURE && p->container[0] ? load_key(p->container) : NULL;
    if (!pkey) return fail(NTE_NO_KEY);

    DWORD size = (DWORD)EVP_PKEY_get_size(pkey);
    if (!pbSignature || *pdwSigLen < size) {
        EVP_PKEY_free(pkey);
        *pdwSigLen = size;
        return pbSignature ? fail(ERROR_MORE_DATA) : 1;
    }
    if (!p->pin_ok) {
        EVP_PKEY_free(pkey);
        return fail(SCARD_W_CARD_NOT_AUTHENTICATED);
    }
    if (!h->finished) {
        EVP_DigestFinal_ex(h->ctx, h->digest, &h->digest_len);
        h->finished = 1;
    }

    BYTE sig[1024];
    size_t siglen = sizeof sig;
    EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new(pkey, NULL);
    int ok = ctx && EVP_PKEY_sign_init(ctx) > 0
        && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) > 0
        && EVP_PKEY_CTX_set_signature_md(ctx, EVP_sha1()) > 0
        && EVP_PKEY_sign(ctx, sig, &siglen, h->digest, h->digest_len) > 0;
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(pkey);
    if (!ok) return fail(NTE_FAIL);

    /* CryptoAPI gives the signature little-endian */
    for (size_t i = 0; i < siglen; i++) pbSignature[i] = sig[siglen - 1 - i];
    *pdwSigLen = (DWORD)siglen;
    return 1;
}

BOOL CryptDestroyHash(HCRYPT hHash)
{
    struct hash *h = as_hash(hHash);
    if (!h) return fail(NTE_BAD_HASH);
    h->magic = 0;
    EVP_MD_CTX_free(h->ctx);
    free(h);
    return 1;
}

BOOL CryptDestroyKey(HCRYPT hKey)
{
    struct key *k = (struct key *)hKey;
    if (!k || k->magic != KEY_MAGIC) return fail(NTE_BAD_KEY);
    k->magic = 0;
    free(k);
    return 1;
}

BOOL CryptReleaseContext(HCRYPT hProv, DWORD dwFlags)
{
    struct prov *p = as_prov(hProv);
    if (!p) return fail(NTE_BAD_UID);
    if (dwFlags) return fail(NTE_BAD_FLAGS);
    p->magic = 0;
    free_names(p);
    free(p);
    return 1;
}
