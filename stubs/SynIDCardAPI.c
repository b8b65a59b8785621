/* 替身：xzxcard\SynIDCardAPI.dll，新中新身份证阅读器(IDXZXCardReader)的厂商库。卡是 idcard.txt(见 device.h) */
#include "device.h"

typedef struct {
    char Name[32];
    char Sex[6];
    char Nation[20];
    char Born[18];
    char Address[72];
    char IDCardNo[38];
    char GrantDept[32];
    char UserLifeBegin[18];
    char UserLifeEnd[18];
    char reserved[38];
    char PhotoFileName[255];
} IDCardData;

/* 阅读器接在USB口1001上 */
int Syn_FindReader(void) { return 1001; }

int Syn_OpenPort(int port) { return port == 1001 ? 0 : -1; }

int Syn_ClosePort(int port) { (void)port; return 0; }

int Syn_SetMaxRFByte(int port, unsigned char b, int ifOpen) { (void)b; (void)ifOpen; return port == 1001 ? 0 : -1; }

int Syn_StartFindIDCard(int port, unsigned char *iin, int ifOpen)
{
    struct stat st;
    (void)port; (void)iin; (void)ifOpen;
    return idcard_present(&st) ? 0 : -1;
}

int Syn_SelectIDCard(int port, unsigned char *sn, int ifOpen)
{
    struct stat st;
    (void)port; (void)sn; (void)ifOpen;
    return idcard_present(&st) ? 0 : -1;
}

int Syn_ReadMsg(int port, int ifOpen, IDCardData *data)
{
    char fields[ID_FIELDS][256];
    (void)port; (void)ifOpen;
    if (!idcard_read(fields))
        return -1;
    memset(data, 0, sizeof *data);
    copy_text(data->Name, fields[ID_NAME], sizeof data->Name);
    copy_text(data->Sex, fields[ID_GENDER], sizeof data->Sex);
    copy_text(data->Nation, fields[ID_FOLK], sizeof data->Nation);
    copy_text(data->Born, fields[ID_BIRTHDAY], sizeof data->Born);
    copy_text(data->Address, fields[ID_ADDRESS], sizeof data->Address);
    copy_text(data->IDCardNo, fields[ID_CODE], sizeof data->IDCardNo);
    copy_text(data->GrantDept, fields[ID_AGENCY], sizeof data->GrantDept);
    copy_text(data->UserLifeBegin, fields[ID_START], sizeof data->UserLifeBegin);
    copy_text(data->UserLifeEnd, fields[ID_END], sizeof data->UserLifeEnd);
    return 0;
}
