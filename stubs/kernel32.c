/* 替身：kernel32.dll 的 Beep(Mono 没有 kernel32)。这里没有蜂鸣器，只返回成功 */
int Beep(int freq, int duration) { (void)freq; (void)duration; return 1; }
