/*
 * Builds the repair window: a log box, a progress bar and a row of buttons, where one button
 * downloads the product files through downLoadFile and the others run fixed repair commands from
 * Repair and log their output. Downloads and version checks run on background threads, so every
 * event handler goes through BeginInvoke before it touches a control. When the window is shown, a
 * background thread checks whether a first install or an update is needed. During a repair, the
 * file button stays disabled until StartDownload returns.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using SoftRepairTool.BLL;

namespace SoftRepairTool {
    /// <summary>
    /// 修复工具主窗口
    /// </summary>
    public class MainForm : Form {
        private downLoadFile downLoad;
        private TextBox txtLog = new TextBox();
        private ProgressBar progressBar = new ProgressBar();
        private Button btnRepairFile = new Button();
        private FlowLayoutPanel panelButtons = new FlowLayoutPanel();

        public MainForm(string strProductsKey) {
            Text = "修复工具";
            Width = 640;
            Height = 420;
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Dock = DockStyle.Fill;
            progressBar.Dock = DockStyle.Bottom;
            panelButtons.Dock = DockStyle.Top;
            panelButtons.AutoSize = true;
            btnRepairFile.Text = "修复文件";
            btnRepairFile.AutoSize = true;
            btnRepairFile.Click += delegate { RepairFile(); };
            panelButtons.Controls.Add(btnRepairFile);
            AddRepairButton("控件加载失败", Repair.Repair_FailedToLoadControl);
            AddRepairButton("计算机管理无法连接", Repair.Repair_ClientRequestException);
            AddRepairButton("应用宝无法联网", Repair.Repair_UnableUpdate);
            // WinForms docks controls in reverse order of adding, so the Fill box added first is
            // laid out last and takes only the space left by the top panel and the bottom bar.
            Controls.Add(txtLog);
            Controls.Add(progressBar);
            Controls.Add(panelButtons);

            // The form is the sender that DownloadComplete hands back to its handlers.
            downLoad = new downLoadFile(this, strProductsKey);
            downLoad.OutInfo += strInfo => BeginInvoke((Action)(() => AppendLog(strInfo)));
            downLoad.ShowPercent += nPercent => BeginInvoke((Action)(() => progressBar.Value = nPercent));
            downLoad.DownloadComplete += sender => BeginInvoke((Action)(() => AppendLog("文件修复完成")));
            // The check starts on Shown rather than in the constructor, so the window handle
            // exists by the time CheckVersion calls BeginInvoke.
            Shown += delegate { new Thread(CheckVersion) { IsBackground = true }.Start(); };
        }

        /// <summary>
        /// 添加一个修复按钮，点击后把命令的输出写入日志
        /// </summary>
        private void AddRepairButton(string strText, Func<string> repairMethod) {
            var button = new Button { Text = strText, AutoSize = true };
            // The repair command runs on the UI thread, so the window does not respond until the
            // command ends.
            button.Click += delegate { AppendLog(repairMethod()); };
            panelButtons.Controls.Add(button);
        }

        /// <summary>
        /// 检查是否需要首次安装或更新
        /// </summary>
        private void CheckVersion() {
            string strMsg;
            if (downLoad.CheckSetUp())
                strMsg = "需要进行首次安装，请点击“修复文件”";
            else if (downLoad.CheckUpdate())
                strMsg = "服务器上有新版本，请点击“修复文件”";
            else
                strMsg = "文件已是最新版本";
            BeginInvoke((Action)(() => AppendLog(strMsg)));
        }

        /// <summary>
        /// 在后台线程修复文件，修复期间禁用按钮
        /// </summary>
        private void RepairFile() {
            btnRepairFile.Enabled = false;
            new Thread(() => {
                downLoad.StartDownload();
                BeginInvoke((Action)(() => btnRepairFile.Enabled = true));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 向日志框追加一行
        /// </summary>
        private void AppendLog(string strMsg) {
            txtLog.AppendText(strMsg + Environment.NewLine);
        }
    }
}
