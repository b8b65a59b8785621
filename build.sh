#!/bin/bash
# 在新的 Debian 机器上(root)：安装缺的软件，启动 CUPS 并把 PDF 打印机设为默认，编译 stubs/ 的替身和程序，跑测试
set -euo pipefail
cd "$(dirname "$0")"

packages="mono-complete libgdiplus xvfb xauth cups printer-driver-cups-pdf poppler-utils fonts-droid-fallback gcc"
missing=""
for p in $packages; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

# 打印机：CUPS 的 PDF 打印机，打出的页是 ~/PDF 下的 PDF
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF

# 设备的替身(见 README)
mkdir -p stubs/bin
for f in stubs/*.c; do
    gcc -shared -fPIC -O2 -Wall -o "stubs/bin/lib$(basename "$f" .c).so" "$f"
done

dotnet build dlyjfp.slnx
LD_LIBRARY_PATH="$PWD/stubs/bin" xvfb-run -a -s "-screen 0 1024x768x24" dotnet test dlyjfp.slnx --no-build "$@"
