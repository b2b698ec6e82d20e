/*
 * Stand-in for UserCpuCardApi.dll, the RA card API (RA_* functions), which can't be had. It works on
 * the virtual card of VirtualCard.c (file UserCpuCardApi.card in the program folder), shared with the
 * CertUpdateApi (APP_*) and Check903Reader stand-ins. The RA functions open the card themselves;
 * RA_InitCpuCard / RA_CloseCpuCard start and end a session, and a PIN verified with RA_verifyPassWD
 * holds for signing until the session ends. A wrong PIN returns 5230N (N = tries left before it);
 * the last wrong try locks the card (51560). RA_GetErrMsg gives the text of every code returned here
 * (UTF-8, owned by the library). Buffer lengths are in/out: buffer size in, data length out.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "VirtualCard.h"

#define RA_ERR_DECODE 30100u
#define RA_ERR_CONNECT 50040u
#define RA_ERR_NOT_VERIFIED 51540u
#define RA_ERR_UNLOCK 51550u
#define RA_ERR_LOCKED 51560u
#define RA_ERR_OPEN 51590u
#define RA_ERR_DATA 51600u
#define RA_ERR_BUFFER 51610u
#define RA_ERR_PARAM 51620u
#define RA_ERR_NO_DATA 51630u
#define RA_ERR_PIN 52300u
#define RA_ERR_NO_KEY 167772187u

static const vc_codes_t codes = {
    .connect = RA_ERR_CONNECT, .open = RA_ERR_OPEN, .decode = RA_ERR_DECODE, .locked = RA_ERR_LOCKED,
    .pin = RA_ERR_PIN, .pinPlusTries = 1, .unlock = RA_ERR_UNLOCK, .notVerified = RA_ERR_NOT_VERIFIED,
    .param = RA_ERR_PARAM, .buffer = RA_ERR_BUFFER, .noKey = RA_ERR_NO_KEY, .noData = RA_ERR_NO_DATA,
    .data = RA_ERR_DATA,
};

static vc_session_t session = { PTHREAD_MUTEX_INITIALIZER, "" };

/* The string is owned by the library; the caller only reads it. */
const char *RA_GetVersion(void)
{
    return "UserCpuCardApi 1.0.0 (stand-in)";
}

UINT RA_GetCardIDFromCard(int lReader, unsigned char *szCardID, UINT *nCardIDLen)
{
    return lReader != 0 ? RA_ERR_PARAM : vc_op_text(&codes, "cardid", 0, szCardID, nCardIDLen);
}

UINT RA_getUserCertID(unsigned char *szCertID, UINT *nCertIDLen)
{
    return vc_op_text(&codes, "certid", 0, szCertID, nCertIDLen);
}

UINT RA_GetICCType(int lReader, UINT *nICCType)
{
    return lReader != 0 ? RA_ERR_PARAM : vc_op_number(&codes, "icctype", nICCType);
}

UINT RA_GetCryptAlgo(int lReader, UINT *nCryptAlgo)
{
    return lReader != 0 ? RA_ERR_PARAM : vc_op_crypt_algo(&codes, nCryptAlgo);
}

UINT RA_InitCpuCard(void)
{
    return vc_op_init(&codes, &session);
}

UINT RA_CloseCpuCard(void)
{
    return vc_op_close(&session);
}

UINT RA_FormatCpuCard(void)
{
    return vc_op_format(&codes, &session);
}

/* Issues the card with an RSA key pair. */
UINT RA_InitMakeCard(const unsigned char *szClearPin, UINT nClearLen, unsigned char *szPubKey, UINT *nPubKeyLen)
{
    return vc_op_issue(&codes, &session, szClearPin, nClearLen, 0, szPubKey, nPubKeyLen);
}

/* Issues the card with an SM2 (国密) key pair. */
UINT RA_InitCard(const unsigned char *szClearPin, UINT nClearLen, unsigned char *szPubKey, UINT *nPubKeyLen)
{
    return vc_op_issue(&codes, &session, szClearPin, nClearLen, 1, szPubKey, nPubKeyLen);
}

UINT RA_verifyPassWD(const unsigned char *szPin, UINT nPinLen)
{
    return vc_op_verify(&codes, &session, szPin, nPinLen);
}

UINT RA_changePasswd(const unsigned char *szOldPin, UINT nOldPinLen, const unsigned char *szNewPin, UINT nNewPinLen)
{
    return vc_op_change(&codes, &session, szOldPin, nOldPinLen, szNewPin, nNewPinLen);
}

UINT RA_unlockPasswd(const unsigned char *szUnlockPin, UINT nUnlockPinLen, const unsigned char *szNewPin, UINT nNewPinLen)
{
    return vc_op_unlock(&codes, &session, szUnlockPin, nUnlockPinLen, szNewPin, nNewPinLen);
}

/* The length (DER) of the RA server certificate of that name. */
UINT RA_getServerCert(const char *szCertName, UINT *nCertLen)
{
    return vc_op_server_cert(&codes, szCertName, nCertLen);
}

UINT RA_GetCard2UserInfo(unsigned char *szCardUserInfo, UINT *nCardUserInfoLen)
{
    return vc_op_text(&codes, "userinfo", 1, szCardUserInfo, nCardUserInfoLen);
}

UINT RA_getItemUserInfo(unsigned char *szItemUserInfo, UINT *nItemUserInfoLen)
{
    return vc_op_text(&codes, "userinfo", 1, szItemUserInfo, nItemUserInfoLen);
}

UINT RA_identifyFirstStep(const unsigned char *szServerRand, UINT nServerRandLen, unsigned char *szServerRandSign, UINT *nServerRandSignLen,
    unsigned char *szClientRand, UINT *nClientRandLen, unsigned char *szCertID, UINT *nCertIDLen)
{
    return vc_op_identify(&codes, &session, szServerRand, nServerRandLen, szServerRandSign, nServerRandSignLen,
        szClientRand, nClientRandLen, szCertID, nCertIDLen);
}

UINT RA_DeclareData(const unsigned char *szInputData, UINT nInputDataLen, unsigned char *szSignData, UINT *nSignDataLen,
    unsigned char *szCertID, UINT *nCertIDLen)
{
    return vc_op_sign(&codes, &session, szInputData, nInputDataLen, szSignData, nSignDataLen, szCertID, nCertIDLen);
}

UINT RA_GetDevType(UINT *nDevType)
{
    return vc_op_number(&codes, "devtype", nDevType);
}

UINT RA_GetDevAsymAlgoFlag(uint64_t *algoFlag)
{
    return vc_op_asym_flag(&codes, algoFlag);
}

UINT RA_GetSymAlgoFlag(UINT *algoFlag)
{
    return vc_op_number(&codes, "symalgo", algoFlag);
}

UINT RA_GetPublicKey(unsigned char *szPublicKey, UINT *nPublicKeyLen, uint64_t aSymAlgoID)
{
    return vc_op_public_key(&codes, szPublicKey, nPublicKeyLen);
}

UINT RA_GenKeyPair(unsigned char *szPublicKey, UINT *nPublicKeyLen, uint64_t aSymAlgoID)
{
    return vc_op_gen_key(&codes, aSymAlgoID, szPublicKey, nPublicKeyLen);
}

/* The certificates come as char* without lengths (see vc_pem_len). */
UINT RA_WriteCpuCard(const unsigned char *szSignCert, const unsigned char *szEnvCert, const unsigned char *szCaSignKey,
    const unsigned char *szCaEnvKey, const unsigned char *szKmsKey, const unsigned char *szEnvData, UINT nEnvDataLen,
    const unsigned char *szCardInfo, UINT nCardInfoLen, const char *szAdminPin, UINT nAdminPinLen)
{
    const unsigned char *items[7] = { szSignCert, szEnvCert, szCaSignKey, szCaEnvKey, szKmsKey, szEnvData, szCardInfo };
    const UINT lens[7] = { vc_pem_len(szSignCert), vc_pem_len(szEnvCert), vc_pem_len(szCaSignKey), vc_pem_len(szCaEnvKey),
        vc_pem_len(szKmsKey), nEnvDataLen, nCardInfoLen };
    return vc_op_write(&codes, items, lens, (const unsigned char *)szAdminPin, nAdminPinLen);
}

UINT RA_WriteCard(const unsigned char *szSignCert, UINT nSignCertLen, const unsigned char *szEnvCert, UINT nEnvCertLen,
    const unsigned char *szEnvData, UINT nEnvDataLen, const char *szAdminPin, UINT nAdminPinLen)
{
    const unsigned char *items[7] = { szSignCert, szEnvCert, NULL, NULL, NULL, szEnvData, NULL };
    const UINT lens[7] = { nSignCertLen, nEnvCertLen, 0, 0, 0, nEnvDataLen, 0 };
    return vc_op_write(&codes, items, lens, (const unsigned char *)szAdminPin, nAdminPinLen);
}

const char *RA_GetErrMsg(UINT errCode)
{
    static __thread char msg[4400];
    switch (errCode) {
    case 0:
        return "成功";
    case RA_ERR_DECODE:
        return "Base64/PEM解码失败";
    case RA_ERR_CONNECT:
        return "连接卡介质失败:读卡器中没有卡";
    case RA_ERR_NOT_VERIFIED:
        return "未验证口令,不能使用卡上的私钥";
    case RA_ERR_UNLOCK:
        return "解锁口令错误";
    case RA_ERR_LOCKED:
        return "口令被锁死";
    case RA_ERR_OPEN: {
        char path[4200];
        vc_path(path, sizeof path);
        snprintf(msg, sizeof msg, "打开卡介质失败:虚拟卡文件%s无法读取或创建", path);
        return msg;
    }
    case RA_ERR_DATA:
        return "卡内数据错误,密码运算失败";
    case RA_ERR_BUFFER:
        return "输出缓冲区太小";
    case RA_ERR_PARAM:
        return "参数错误";
    case RA_ERR_NO_DATA:
        return "卡内没有该数据";
    case RA_ERR_NO_KEY:
        return "密钥不存在";
    default:
        if (errCode == RA_ERR_PIN)
            return "口令错误";
        if (errCode > RA_ERR_PIN && errCode <= RA_ERR_PIN + 9) {
            snprintf(msg, sizeof msg, "口令错误,还可重试%u次", errCode - RA_ERR_PIN - 1);
            return msg;
        }
        snprintf(msg, sizeof msg, "未知的错误码:%u", errCode);
        return msg;
    }
}
