/*
 * Stand-in for Check903Reader.dll, which can't be had: tells whether the white 903 reader holds the
 * RA card, from the virtual card the UserCpuCardApi stand-in keeps (VirtualCard.c, file
 * UserCpuCardApi.card in the program folder; its line inserted=1 or 0).
 * Is903Reader: 0 inserted, 1 checked but not inserted, 2 not checked (the card file can't be read).
 */
#include "../UserCpuCardApi/VirtualCard.h"

int Is903Reader(void)
{
    vcard_t c;
    int r = vc_open(&c, 1);
    if (r == VC_OK)
        vc_close(&c, 0);
    return r == VC_OK ? 0 : r == VC_ABSENT ? 1 : 2;
}
