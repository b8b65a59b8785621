/* 替身：RdCard.dll，身份证阅读器(RdCardReader)的厂商库。卡是 idcard.txt(见 device.h)，
   读卡(0x44)把文字信息写到给定路径所在目录的 wz.txt */
#include "device.h"

#define RC_OK 62171

int UCommand1(unsigned char *cmd, int *parg0, int *parg1, char *parg2)
{
    char fields[ID_FIELDS][256], path[4096];
    struct stat st;
    const char *sep;
    FILE *f;
    (void)parg0;
    if (*parg1 != 8811)
        return -5;
    switch (*cmd) {
    case 0x41: /* 连接机具 */
    case 0x42: /* 关闭机具 */
        return RC_OK;
    case 0x43: /* 寻卡 */
        return idcard_present(&st) ? RC_OK : -1;
    case 0x44: /* 读卡 */
        if (!idcard_read(fields))
            return -2;
        sep = strrchr(parg2, '\\');
        snprintf(path, sizeof path, "%.*swz.txt", sep ? (int)(sep - parg2 + 1) : 0, parg2);
        if ((f = fopen(path, "w")) == NULL)
            return -3;
        fprintf(f, "%s\n%s\n%s\n%s\n%s\n%s\n%s\n", fields[ID_NAME], fields[ID_GENDER], fields[ID_FOLK],
                fields[ID_BIRTHDAY], fields[ID_ADDRESS], fields[ID_CODE], fields[ID_AGENCY]);
        fclose(f);
        return RC_OK;
    }
    return -1;
}
