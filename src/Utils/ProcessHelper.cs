/*
 * Runs a command interpreter as a child process. Each command is written to its redirected
 * standard input, followed by "exit". All standard output is then read, passed to msgOutput with
 * the log folder name, and returned. The commands share one process, and their output comes back
 * as a single string.
 */
using System.Diagnostics;

namespace SoftRepairTool.Utils {
    /// <summary>
    /// 进程输出消息的处理方法
    /// </summary>
    /// <param name="strMsg">输出的消息</param>
    /// <param name="strLogDirName">日志目录名</param>
    public delegate void ProcessMsgOutput(string strMsg, string strLogDirName);

    /// <summary>
    /// 进程帮助类
    /// </summary>
    public class ProcessHelper {
        /// <summary>
        /// 启动命令行程序，依次执行命令后退出
        /// </summary>
        /// <param name="bShowWindow">是否显示窗口</param>
        /// <param name="workingDirectory">工作目录</param>
        /// <param name="fileName">命令行程序的路径</param>
        /// <param name="commands">要执行的命令</param>
        /// <param name="msgOutput">处理输出的方法</param>
        /// <param name="bTrimOutput">是否去掉输出首尾的空白</param>
        /// <param name="strLogDirName">日志目录名</param>
        /// <returns>命令行程序的输出</returns>
        public static string StartCommand(bool bShowWindow, string workingDirectory, string fileName, string[] commands,
            ProcessMsgOutput msgOutput, bool bTrimOutput, string strLogDirName) {
            // Standard error is not redirected, so error text is not part of the returned output.
            var startInfo = new ProcessStartInfo(fileName) {
                WorkingDirectory = workingDirectory,
                CreateNoWindow = !bShowWindow,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo)) {
                foreach (string strCommand in commands) {
                    process.StandardInput.WriteLine(strCommand);
                }
                // Without "exit" the interpreter waits for more input, and ReadToEnd never
                // returns.
                process.StandardInput.WriteLine("exit");
                // Reading to the end before WaitForExit keeps a full output pipe from blocking the
                // child while the parent waits.
                string strOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (bTrimOutput) strOutput = strOutput.Trim();
                msgOutput(strOutput, strLogDirName);
                return strOutput;
            }
        }
    }
}
