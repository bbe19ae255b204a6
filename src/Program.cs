/*
 * Starts the repair window with the product key from the first command-line argument, or "0" when
 * none is given.
 */
using System;
using System.Windows.Forms;

namespace SoftRepairTool {
    /// <summary>
    /// 程序入口
    /// </summary>
    static class Program {
        /// <summary>
        /// 产品程序以产品key为第一个参数启动本工具
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            string strProductsKey = args.Length > 0 ? args[0] : "0";
            Application.EnableVisualStyles();
            Application.Run(new MainForm(strProductsKey));
        }
    }
}
