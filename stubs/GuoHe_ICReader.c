/* 替身：国和IC卡读写器(UCICReader)的厂商库。读写器上的 Mifare 1K 卡是 iccard.txt(见 device.h)：
   第一行卡号，其后64行，每行一块16字节的十六进制。卡上的文字是GBK，交给程序时转成UTF-8 */
#include "device.h"
#include <iconv.h>

#define BLOCKS 64

struct card {
    char number[64];
    unsigned char blocks[BLOCKS][16];
};

static int load_card(struct card *card)
{
    char path[4096], hex[64];
    int i, j;
    unsigned int b;
    FILE *f;
    device_path(path, sizeof path, "iccard.txt");
    if ((f = fopen(path, "r")) == NULL)
        return -1;
    if (fscanf(f, "%63s", card->number) != 1) {
        fclose(f);
        return -1;
    }
    for (i = 0; i < BLOCKS; i++) {
        if (fscanf(f, "%63s", hex) != 1 || strlen(hex) != 32) {
            fclose(f);
            return -1;
        }
        for (j = 0; j < 16; j++) {
            sscanf(hex + j * 2, "%2x", &b);
            card->blocks[i][j] = (unsigned char)b;
        }
    }
    fclose(f);
    return 0;
}

static int save_card(const struct card *card)
{
    char path[4096];
    int i, j;
    FILE *f;
    device_path(path, sizeof path, "iccard.txt");
    if ((f = fopen(path, "w")) == NULL)
        return -1;
    fprintf(f, "%s\n", card->number);
    for (i = 0; i < BLOCKS; i++) {
        for (j = 0; j < 16; j++)
            fprintf(f, "%02X", card->blocks[i][j]);
        fprintf(f, "\n");
    }
    return fclose(f);
}

/* 读卡并用扇区控制块里的密码(0:密码A 1:密码B)认证，成功返回0 */
static int open_block(struct card *card, int block, unsigned char keyType, const unsigned char *key)
{
    const unsigned char *trailer;
    if (load_card(card) != 0)
        return 1;
    if (block < 0 || block >= BLOCKS)
        return 2;
    trailer = card->blocks[block / 4 * 4 + 3];
    if (memcmp(keyType ? trailer + 10 : trailer, key, 6) != 0)
        return 3;
    return 0;
}

int GuoHe_ICReader_Open(void) { return 0; }

/* 寻卡，cardNo 返回卡号，无卡返回1 */
int GuoHe_ICReader_Request(char *cardNo)
{
    struct card card;
    if (load_card(&card) != 0)
        return 1;
    copy_text(cardNo, card.number, 32);
    return 0;
}

int GuoHe_ICReader_Beep(int times, int onTime, int offTime) { (void)times; (void)onTime; (void)offTime; return 0; }

/* 读块：data 返回块里到第一个0字节为止的文字 */
int GuoHe_ICReader_ReadBlock(int block, unsigned char keyType, const unsigned char *key, char *data)
{
    struct card card;
    char *in, *out;
    size_t inLeft, outLeft = 16 * 3;
    iconv_t cd;
    int rc = open_block(&card, block, keyType, key);
    if (rc != 0)
        return rc;
    in = (char *)card.blocks[block];
    inLeft = strnlen(in, 16);
    out = data;
    cd = iconv_open("UTF-8", "GBK");
    if (cd == (iconv_t)-1)
        return 4;
    rc = iconv(cd, &in, &inLeft, &out, &outLeft) == (size_t)-1 ? 4 : 0;
    iconv_close(cd);
    *out = 0;
    return rc;
}

/* 写块：写入16字节，0块(厂商块)只读 */
int GuoHe_ICReader_WriteBlock(int block, unsigned char keyType, const unsigned char *key, const unsigned char *data)
{
    struct card card;
    int rc = open_block(&card, block, keyType, key);
    if (rc != 0)
        return rc;
    if (block == 0)
        return 5;
    memcpy(card.blocks[block], data, 16);
    return save_card(&card) == 0 ? 0 : 6;
}
