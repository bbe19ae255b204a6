#!/bin/sh
# Windows cmd.exe 的替身：逐行回显标准输入中的命令，读到 exit 结束。
while IFS= read -r strLine; do
    printf '%s\n' "$strLine"
    [ "$strLine" = "exit" ] && break
done
exit 0
