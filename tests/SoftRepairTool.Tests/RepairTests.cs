/*
 * Runs each repair method for real and checks that both its returned output and today's log under
 * bat_repair contain the expected command line, as echoed by cmd. The commands change this
 * machine's settings.
 */
using System;
using System.IO;
using SoftRepairTool.BLL;
using SoftRepairTool.Configs;
using Xunit;

namespace SoftRepairTool.Tests {
    public class RepairTests {
        [Fact]
        public void EachRepairRunsItsCommandInCmdAndLogsTheOutput() {
            string strLogFile = Path.Combine(GlobalConfig.CurrPath, "bat_repair", DateTime.Now.ToString("yyyyMMdd") + ".log");
            var jobs = new (Func<string> Repair, string Command)[] {
                (Repair.Repair_FailedToLoadControl, string.Format("regsvr32  \"{0}\\comdlg32.ocx\"", GlobalConfig.CurrPath)),
                (Repair.Repair_ClientRequestException, "netsh winsock reset"),
                (Repair.Repair_UnableUpdate, "ipconfig/flushdns"),
            };
            foreach (var job in jobs) {
                Assert.Contains(job.Command, job.Repair());
                Assert.Contains(job.Command, File.ReadAllText(strLogFile));
            }
        }
    }
}
