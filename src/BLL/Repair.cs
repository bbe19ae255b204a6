/*
 * Each public method repairs one Windows problem by building a single shell command line. It hands
 * that command, with the program directory, the cmd.exe path from GlobalConfig and
 * downLoadFile.SaveLog, to ProcessHelper.StartCommand under the tag "bat_repair", and returns
 * whatever string that call returns. The methods share no state and can be called in any order.
 */
namespace SoftRepairTool.BLL {
    /// <summary>
    /// 修复业务处理类
    /// </summary>
    public class Repair {
        /// <summary>
        /// 控件加载失败时重新注册comdlg32.ocx
        /// </summary>
        /// <returns></returns>
        public static string Repair_FailedToLoadControl() {
            var lstCommands = new System.Collections.Generic.List<string>();
            // The path is quoted so that an install directory containing spaces still reaches
            // regsvr32 as one argument.
            lstCommands.Add(
                string.Format(
                    " regsvr32  \"{0}\\comdlg32.ocx\" ", Configs.GlobalConfig.CurrPath));

            return Utils.ProcessHelper.StartCommand(
                false, Configs.GlobalConfig.CurrPath,
                Configs.GlobalConfig.CurrCmdExeFullFileName, lstCommands.ToArray(),
                downLoadFile.SaveLog, false, "bat_repair");
        }
        /// <summary>
        /// 计算机管理无法连接ClientRequestexception
        /// </summary>
        /// <returns></returns>
        public static string Repair_ClientRequestException() {
            var lstCommands = new System.Collections.Generic.List<string>();

            // Resets the Winsock catalog. Only the command text differs from the other repairs;
            // the StartCommand arguments are identical.
            lstCommands.Add(" netsh winsock reset ");

            return Utils.ProcessHelper.StartCommand(
                false, Configs.GlobalConfig.CurrPath,
                Configs.GlobalConfig.CurrCmdExeFullFileName, lstCommands.ToArray(),
                downLoadFile.SaveLog, false, "bat_repair");
        }
        /// <summary>
        /// 腾讯应用宝更新时提示无法联网
        /// </summary>
        /// <returns></returns>
        public static string Repair_UnableUpdate() {
            var lstCommands = new System.Collections.Generic.List<string>();

            lstCommands.Add(" ipconfig/flushdns ");

            return Utils.ProcessHelper.StartCommand(
                false, Configs.GlobalConfig.CurrPath,
                Configs.GlobalConfig.CurrCmdExeFullFileName, lstCommands.ToArray(),
                downLoadFile.SaveLog, false, "bat_repair");
        }
    }
}
