/* 替身共用：设备的替身用文件表示放到设备上的卡或码，文件在 $DLYJFP_DEVICES 目录下(默认当前目录下的 devices) */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static inline void device_path(char *path, size_t size, const char *name)
{
    const char *dir = getenv("DLYJFP_DEVICES");
    snprintf(path, size, "%s/%s", dir && *dir ? dir : "devices", name);
}

/* 身份证：idcard.txt 每行一项(UTF-8)：姓名 性别 民族 出生日期 身份证号 住址 签发机关 有效期起 有效期止 */
enum { ID_NAME, ID_GENDER, ID_FOLK, ID_BIRTHDAY, ID_CODE, ID_ADDRESS, ID_AGENCY, ID_START, ID_END, ID_FIELDS };

static struct stat idcard_last;

/* 放上了还没读过的身份证时返回1：同一张卡(同一次写入的文件)只读一次 */
static inline int idcard_present(struct stat *st)
{
    char path[4096];
    device_path(path, sizeof path, "idcard.txt");
    if (stat(path, st) != 0)
        return 0;
    return st->st_ino != idcard_last.st_ino || st->st_size != idcard_last.st_size
        || st->st_mtim.tv_sec != idcard_last.st_mtim.tv_sec || st->st_mtim.tv_nsec != idcard_last.st_mtim.tv_nsec;
}

/* 读身份证的各项到 fields，成功返回1，这张卡以后不再读 */
static inline int idcard_read(char fields[ID_FIELDS][256])
{
    char path[4096];
    struct stat st;
    FILE *f;
    int i;
    if (!idcard_present(&st))
        return 0;
    device_path(path, sizeof path, "idcard.txt");
    if ((f = fopen(path, "r")) == NULL)
        return 0;
    for (i = 0; i < ID_FIELDS; i++) {
        if (fgets(fields[i], 256, f) == NULL)
            fields[i][0] = 0;
        fields[i][strcspn(fields[i], "\r\n")] = 0;
    }
    fclose(f);
    idcard_last = st;
    return 1;
}

/* 复制到长为 size 的缓冲区，截断时不截断UTF-8字符 */
static inline void copy_text(char *dest, const char *src, size_t size)
{
    size_t n = strlen(src);
    if (n >= size) {
        n = size - 1;
        while (n > 0 && ((unsigned char)src[n] & 0xC0) == 0x80)
            n--;
    }
    memcpy(dest, src, n);
    dest[n] = 0;
}
