/* 替身：sdtapi.dll，身份证阅读器(IDCardReader)的厂商库。卡是 idcard.txt(见 device.h) */
#include "device.h"

int InitComm(int port) { (void)port; return 1; }

int CloseComm(void) { return 1; }

/* 卡认证：有新放上的卡时返回1 */
int Authenticate(void)
{
    struct stat st;
    return idcard_present(&st);
}

/* 缓冲区是程序 StringBuilder 的容量加1个字节 */
int ReadBaseInfos(char *name, char *gender, char *folk, char *birthDay, char *code,
                  char *address, char *agency, char *expireStart, char *expireEnd)
{
    char fields[ID_FIELDS][256];
    if (!idcard_read(fields))
        return 0;
    copy_text(name, fields[ID_NAME], 32);
    copy_text(gender, fields[ID_GENDER], 4);
    copy_text(folk, fields[ID_FOLK], 11);
    copy_text(birthDay, fields[ID_BIRTHDAY], 10);
    copy_text(code, fields[ID_CODE], 20);
    copy_text(address, fields[ID_ADDRESS], 72);
    copy_text(agency, fields[ID_AGENCY], 32);
    copy_text(expireStart, fields[ID_START], 10);
    copy_text(expireEnd, fields[ID_END], 10);
    return 1;
}
