/*
 * Stand-in for the RA card (the customs "电子口岸" IC card / USB key) behind UserCpuCardApi.dll,
 * CertUpdateApi.dll and Check903Reader.dll, which can't be had: one virtual card shared by the three
 * stand-in libraries. Its state lives in the text file UserCpuCardApi.card beside the libraries (the
 * program folder), one name=value a line:
 *   inserted   1 = the card sits in the (903) reader, 0 = no card
 *   pin        the card PIN (通行证), 88888888 on a new card
 *   unlockpin  the unlock (admin) PIN, 12345678 on a new card
 *   tries      PIN tries left (3 at most); 0 = locked
 *   cardid     card id; certid the serial (hex) of the signing certificate on the card
 *   icctype, devtype, symalgo  device facts as the RA_Get* functions report them
 *   algo       SM2 or RSA: the algorithm of the card's key pair
 *   userinfo   holder info, fields "||"-separated (UTF-8 here, GB2312 when read); field 8 is the
 *              RA code, field 9 the card type
 *   key        the key pair (private key DER, base64); signcert, envcert, casignkey, caenvkey,
 *              kmskey, envdata, cardinfo: what the write functions wrote (base64 of the bytes)
 *   servercert.<name>  RA server certificates by name (DER, base64)
 * A new card (made on first use) has an SM2 key with a self-signed signing certificate and a
 * server certificate server1s.cer. Keys and signatures are real (OpenSSL libcrypto): SM2 with SM3
 * (id 1234567812345678), RSA with SHA-1 (PKCS#1 v1.5). Delete the file to get a new card.
 */
#ifndef VIRTUAL_CARD_H
#define VIRTUAL_CARD_H

#include <stddef.h>
#include <pthread.h>
#include <stdint.h>

typedef unsigned int UINT;

#define VC_FILE "UserCpuCardApi.card"
#define VC_MAX_TRIES 3
#define VC_DEFAULT_PIN "88888888"
#define VC_MAX_ITEMS 48

typedef struct {
    int fd;
    int n;
    char *name[VC_MAX_ITEMS];
    char *value[VC_MAX_ITEMS];
} vcard_t;

/* vc_open results */
#define VC_OK 0
#define VC_IOERR 1  /* the card file can't be read, made or understood */
#define VC_ABSENT 2 /* no card in the reader */

/* Locks and loads the card (making it on first use); needInserted also asks for a card in the reader. */
int vc_open(vcard_t *c, int needInserted);
/* Saves (when save) and unlocks; 0 or -1 when the save failed. */
int vc_close(vcard_t *c, int save);
const char *vc_get(const vcard_t *c, const char *name);
void vc_path(char *out, size_t n);

/* The error codes of a family (RA_* or APP_*). pinPlusTries: the wrong-PIN code is pin plus the
 * tries left before the wrong try (RA 5230N); otherwise it is pin itself. */
typedef struct {
    UINT connect, open, decode, locked, pin, pinPlusTries, unlock, notVerified, param, buffer,
        noKey, noData, data;
} vc_codes_t;

/* A family's session: whose PIN it has verified (a card id), until it closes or the card changes. */
typedef struct {
    pthread_mutex_t mu;
    char verified[64];
} vc_session_t;

UINT vc_op_init(const vc_codes_t *k, vc_session_t *s);
UINT vc_op_close(vc_session_t *s);
UINT vc_op_verify(const vc_codes_t *k, vc_session_t *s, const unsigned char *pin, UINT len);
UINT vc_op_change(const vc_codes_t *k, vc_session_t *s, const unsigned char *old, UINT oldLen, const unsigned char *pin, UINT len);
UINT vc_op_unlock(const vc_codes_t *k, vc_session_t *s, const unsigned char *unlock, UINT unlockLen, const unsigned char *pin, UINT len);
/* A text field (cardid, certid, userinfo); gb2312 converts it. */
UINT vc_op_text(const vc_codes_t *k, const char *field, int gb2312, unsigned char *out, UINT *outLen);
UINT vc_op_number(const vc_codes_t *k, const char *field, UINT *value);
UINT vc_op_crypt_algo(const vc_codes_t *k, UINT *algo);      /* 0 SM2 (国密), 1 RSA */
UINT vc_op_asym_flag(const vc_codes_t *k, uint64_t *flag);   /* SGD_SM2 0x20100, SGD_RSA 0x10000 */
/* Issues the card: publishes the PIN (empty: 88888888) and makes a new key pair; out: public key PEM. */
UINT vc_op_issue(const vc_codes_t *k, vc_session_t *s, const unsigned char *pin, UINT len, int sm2, unsigned char *out, UINT *outLen);
UINT vc_op_format(const vc_codes_t *k, vc_session_t *s);
UINT vc_op_public_key(const vc_codes_t *k, unsigned char *out, UINT *outLen);
UINT vc_op_gen_key(const vc_codes_t *k, uint64_t algo, unsigned char *out, UINT *outLen);
/* Writes certificates and keys after checking the PIN; a NULL item is left as it is. The signing
 * certificate's serial becomes the certificate id. */
UINT vc_op_write(const vc_codes_t *k, const unsigned char *items[7], const UINT lens[7], const unsigned char *pin, UINT pinLen);
/* Signs with the card's key (PIN verified): base64 signature and the certificate id. */
UINT vc_op_sign(const vc_codes_t *k, vc_session_t *s, const unsigned char *in, UINT inLen,
    unsigned char *sig, UINT *sigLen, unsigned char *certId, UINT *certIdLen);
UINT vc_op_identify(const vc_codes_t *k, vc_session_t *s, const unsigned char *rand, UINT randLen,
    unsigned char *sig, UINT *sigLen, unsigned char *clientRand, UINT *clientRandLen, unsigned char *certId, UINT *certIdLen);
UINT vc_op_server_cert(const vc_codes_t *k, const char *name, UINT *len);
int vc_tries(void); /* tries left, -1 when the card can't be read */

/* Length of a certificate text passed as char* without a length: a PEM text ends with its END line,
 * a bare base64 text with its last whole group of four characters. */
size_t vc_pem_len(const unsigned char *text);

#endif
