#!/usr/bin/env bash
# 安装构建、测试与运行所需的 Debian 包和本机设置；以 root 运行，可重复运行。
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y --no-install-recommends mono-devel libmono-system-windows-forms4.0-cil xvfb xauth fonts-wqy-microhei
# cmd.exe 的替身：Mono 在 PATH 上按原名查找，再以斜杠路径启动
mkdir -p '/usr/local/bin/C:/Windows/System32'
install -m 755 "$here/cmd.sh" '/usr/local/bin/C:/Windows/System32/cmd.exe'
ln -sf '/usr/local/bin/C:/Windows/System32/cmd.exe' '/usr/local/bin/C:\Windows\System32\cmd.exe'
# 更新服务器的域名指向本机（更新服务器替身）
grep -q ' update.example api.update.example' /etc/hosts || echo '127.0.0.1 update.example api.update.example' >> /etc/hosts
