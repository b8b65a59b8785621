/* 替身：DCS20.dll，DCS20扫码器(ScanDcs20)的厂商库。放到扫码器上的码是 scan.txt(见 device.h)，读到后取走 */
#include "device.h"
#include <unistd.h>

static volatile int stopped;

/* 等 seconds 秒扫码，扫到返回0，超时返回-1，被 DCS20_Stop 停止返回-2 */
int DCS20_Scan(int seconds, char *code, int size)
{
    char path[4096], line[1024];
    int i;
    FILE *f;
    stopped = 0;
    device_path(path, sizeof path, "scan.txt");
    for (i = 0; i < seconds * 10; i++) {
        if (stopped)
            return -2;
        if ((f = fopen(path, "r")) != NULL) {
            if (fgets(line, sizeof line, f) == NULL)
                line[0] = 0;
            fclose(f);
            unlink(path);
            line[strcspn(line, "\r\n")] = 0;
            copy_text(code, line, size);
            return line[0] ? 0 : -1;
        }
        usleep(100000);
    }
    return -1;
}

int DCS20_Stop(void)
{
    stopped = 1;
    return 0;
}
