/*
 * Exposes two read-only static paths for launching repair commands: the application's base
 * directory, read fresh from the current AppDomain on each access, and a fixed cmd.exe location.
 */
using System;

namespace SoftRepairTool.Configs {
    /// <summary>
    /// 全局配置变量
    /// </summary>
    public class GlobalConfig {

        /// <summary>
        /// 当前程序运行目录
        /// </summary>
        public static string CurrPath {
            get {
                //获取或设置包含该应用程序的目录的名称。 
                return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            }
        }

        /// <summary>
        /// 系统cmd.exe的路径
        /// </summary>
        public static string CurrCmdExeFullFileName {
            get {
                return    "C:\\Windows\\System32\\cmd.exe";
            }         
        }
    }
}
