/*
 * Stand-in for CertUpdateApi.dll, the certificate-update ("shield103") API (APP_* functions), which
 * can't be had. It works on the same virtual card as the UserCpuCardApi stand-in (VirtualCard.c, file
 * UserCpuCardApi.card in the program folder). APP_InitCpuCard / APP_CloseCpuCard start and end a
 * session; a PIN verified with APP_verifyPassWD holds for APP_DeclareData until the session ends.
 * Error codes follow the key-device (SKF) numbering: wrong PIN 0x0A000024, locked 0x0A000025, no key
 * 0x0A00001B; APP_GetErrMsg gives the text of every code returned here (UTF-8, owned by the library),
 * the wrong-PIN text with the tries left.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "../UserCpuCardApi/VirtualCard.h"

#define APP_ERR_DECODE 30100u
#define APP_ERR_CONNECT 50040u
#define APP_ERR_OPEN 51590u
#define APP_ERR_FAIL 0x0A000001u
#define APP_ERR_NO_DATA 0x0A000004u
#define APP_ERR_PARAM 0x0A000006u
#define APP_ERR_NO_KEY 0x0A00001Bu
#define APP_ERR_BUFFER 0x0A000020u
#define APP_ERR_PIN 0x0A000024u
#define APP_ERR_LOCKED 0x0A000025u
#define APP_ERR_UNLOCK 0x0A000026u
#define APP_ERR_NOT_VERIFIED 0x0A00002Du

static const vc_codes_t codes = {
    .connect = APP_ERR_CONNECT, .open = APP_ERR_OPEN, .decode = APP_ERR_DECODE, .locked = APP_ERR_LOCKED,
    .pin = APP_ERR_PIN, .pinPlusTries = 0, .unlock = APP_ERR_UNLOCK, .notVerified = APP_ERR_NOT_VERIFIED,
    .param = APP_ERR_PARAM, .buffer = APP_ERR_BUFFER, .noKey = APP_ERR_NO_KEY, .noData = APP_ERR_NO_DATA,
    .data = APP_ERR_FAIL,
};

static vc_session_t session = { PTHREAD_MUTEX_INITIALIZER, "" };

UINT APP_InitCpuCard(void)
{
    return vc_op_init(&codes, &session);
}

UINT APP_CloseCpuCard(void)
{
    return vc_op_close(&session);
}

UINT APP_GetCryptAlgo(UINT *nCryptAlgo)
{
    return vc_op_crypt_algo(&codes, nCryptAlgo);
}

UINT APP_verifyPassWD(const unsigned char *szPin, UINT nPinLen)
{
    return vc_op_verify(&codes, &session, szPin, nPinLen);
}

UINT APP_unlockPasswd(const unsigned char *szUnlockPin, UINT nUnlockPinLen, const unsigned char *szNewPin, UINT nNewPinLen)
{
    return vc_op_unlock(&codes, &session, szUnlockPin, nUnlockPinLen, szNewPin, nNewPinLen);
}

UINT APP_getUserCertID(unsigned char *szCertID, UINT *nCertIDLen)
{
    return vc_op_text(&codes, "certid", 0, szCertID, nCertIDLen);
}

UINT APP_getItemUserInfo(unsigned char *szItemUserInfo, UINT *nItemUserInfoLen)
{
    return vc_op_text(&codes, "userinfo", 1, szItemUserInfo, nItemUserInfoLen);
}

/* Issues the card with an RSA key pair. */
UINT APP_InitMakeCard(const unsigned char *szClearPin, UINT nClearLen, unsigned char *szPubKey, UINT *nPubKeyLen)
{
    return vc_op_issue(&codes, &session, szClearPin, nClearLen, 0, szPubKey, nPubKeyLen);
}

/* Issues the card with an SM2 (国密) key pair. */
UINT APP_InitCard(const unsigned char *szClearPin, UINT nClearLen, unsigned char *szPubKey, UINT *nPubKeyLen)
{
    return vc_op_issue(&codes, &session, szClearPin, nClearLen, 1, szPubKey, nPubKeyLen);
}

/* The certificates come as char* without lengths (see vc_pem_len). */
UINT APP_WriteCpuCard(const unsigned char *szSignCert, const unsigned char *szEnvCert, const unsigned char *szCaSignKey,
    const unsigned char *szCaEnvKey, const unsigned char *szKmsKey, const unsigned char *szEnvData, UINT nEnvDataLen,
    const unsigned char *szCardInfo, UINT nCardInfoLen, const char *szAdminPin, UINT nAdminPinLen)
{
    const unsigned char *items[7] = { szSignCert, szEnvCert, szCaSignKey, szCaEnvKey, szKmsKey, szEnvData, szCardInfo };
    const UINT lens[7] = { vc_pem_len(szSignCert), vc_pem_len(szEnvCert), vc_pem_len(szCaSignKey), vc_pem_len(szCaEnvKey),
        vc_pem_len(szKmsKey), nEnvDataLen, nCardInfoLen };
    return vc_op_write(&codes, items, lens, (const unsigned char *)szAdminPin, nAdminPinLen);
}

UINT APP_GetDevType(UINT *nDevType)
{
    return vc_op_number(&codes, "devtype", nDevType);
}

UINT APP_GetDevAsymAlgoFlag(uint64_t *algoFlag)
{
    return vc_op_asym_flag(&codes, algoFlag);
}

UINT APP_GetPublicKey(unsigned char *szPublicKey, UINT *nPublicKeyLen, uint64_t aSymAlgoID)
{
    return vc_op_public_key(&codes, szPublicKey, nPublicKeyLen);
}

UINT APP_WriteCard(const unsigned char *szSignCert, UINT nSignCertLen, const unsigned char *szEnvCert, UINT nEnvCertLen,
    const unsigned char *szEnvData, UINT nEnvDataLen, const char *szAdminPin, UINT nAdminPinLen)
{
    const unsigned char *items[7] = { szSignCert, szEnvCert, NULL, NULL, NULL, szEnvData, NULL };
    const UINT lens[7] = { nSignCertLen, nEnvCertLen, 0, 0, 0, nEnvDataLen, 0 };
    return vc_op_write(&codes, items, lens, (const unsigned char *)szAdminPin, nAdminPinLen);
}

UINT APP_DeclareData(const unsigned char *szInputData, UINT nInputDataLen, unsigned char *szSignData, UINT *nSignDataLen,
    unsigned char *szCertID, UINT *nCertIDLen)
{
    return vc_op_sign(&codes, &session, szInputData, nInputDataLen, szSignData, nSignDataLen, szCertID, nCertIDLen);
}

const char *APP_GetErrMsg(UINT errCode)
{
    static __thread char msg[4400];
    switch (errCode) {
    case 0:
        return "成功";
    case APP_ERR_DECODE:
        return "Base64/PEM解码失败";
    case APP_ERR_CONNECT:
        return "连接卡介质失败:没有插入卡介质";
    case APP_ERR_OPEN: {
        char path[4200];
        vc_path(path, sizeof path);
        snprintf(msg, sizeof msg, "打开卡介质失败:虚拟卡文件%s无法读取或创建", path);
        return msg;
    }
    case APP_ERR_FAIL:
        return "卡内数据错误,密码运算失败";
    case APP_ERR_NO_DATA:
        return "卡内没有该数据";
    case APP_ERR_PARAM:
        return "参数错误";
    case APP_ERR_NO_KEY:
        return "密钥不存在";
    case APP_ERR_BUFFER:
        return "输出缓冲区太小";
    case APP_ERR_PIN:
        snprintf(msg, sizeof msg, "口令错误,还可重试%d次", vc_tries() < 0 ? 0 : vc_tries());
        return msg;
    case APP_ERR_LOCKED:
        return "口令被锁死";
    case APP_ERR_UNLOCK:
        return "解锁口令错误";
    case APP_ERR_NOT_VERIFIED:
        return "未验证口令,不能使用卡上的私钥";
    default:
        snprintf(msg, sizeof msg, "未知的错误码:%u", errCode);
        return msg;
    }
}
