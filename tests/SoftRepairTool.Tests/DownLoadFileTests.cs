/*
 * Tests downLoadFile against the update server stub, which runs on a background thread over a
 * temporary folder. Each test creates a product folder holding one file in a subfolder, plus a
 * router folder, both with random contents. Downloaded files, the log folder and VersionConfig.cfg
 * are removed from the application folder before and after each test. The stub listens on port 80
 * and the tests call it by host name, so that name must reach this machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SoftRepairTool.Tests {
    /// <summary>
    /// 在临时目录上启动更新服务器替身（整个测试进程一次）
    /// </summary>
    public class UpdateServerFixture : IDisposable {
        public readonly string ServerDir = Path.Combine(Path.GetTempPath(), "SoftRepairToolServer" + Guid.NewGuid().ToString("N"));

        public UpdateServerFixture() {
            Directory.CreateDirectory(ServerDir);
            new Thread(() => UpdateServer.Program.Main(new[] { ServerDir })) { IsBackground = true }.Start();
            // Main blocks in its accept loop and gives no readiness signal, so a fixed one-second
            // wait lets the listener start before the first request.
            Thread.Sleep(1000);
        }

        public void Dispose() {
            Directory.Delete(ServerDir, true);
        }
    }

    public class DownLoadFileTests : IClassFixture<UpdateServerFixture>, IDisposable {
        private readonly string strServerDir;
        private readonly object sender = new object();
        private readonly List<string> lstInfo = new List<string>();
        private readonly List<int> lstPercent = new List<int>();
        private object completeSender;

        public DownLoadFileTests(UpdateServerFixture fixture) {
            strServerDir = fixture.ServerDir;
            // Dispose runs first to clear files left by an earlier test, since all tests share the
            // application folder and the server folder.
            Dispose();
            Directory.CreateDirectory(Path.Combine(strServerDir, "taobao", "sub"));
            Directory.CreateDirectory(Path.Combine(strServerDir, "router"));
            ServerFile("taobao/sub/a.dat", 2000);
            ServerFile("router/r.dat", 700);
        }

        public void Dispose() {
            foreach (string strName in new[] { "sub", "save", "SyncLog" })
                if (Directory.Exists(Path.Combine(Application.StartupPath, strName)))
                    Directory.Delete(Path.Combine(Application.StartupPath, strName), true);
            File.Delete(Path.Combine(Application.StartupPath, "VersionConfig.cfg"));
            foreach (string strDir in Directory.GetDirectories(strServerDir))
                Directory.Delete(strDir, true);
        }

        private void ServerFile(string strName, int nSize) {
            var bytes = new byte[nSize];
            // Every call writes fresh random bytes, so rewriting a file changes its hash and
            // therefore the server version.
            new Random().NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(strServerDir, strName), bytes);
        }

        private downLoadFile NewDownLoadFile(string strProductsKey) {
            var downLoad = new downLoadFile(sender, strProductsKey);
            downLoad.OutInfo += lstInfo.Add;
            downLoad.ShowPercent += lstPercent.Add;
            downLoad.DownloadComplete += o => completeSender = o;
            return downLoad;
        }

        private void AssertSameFile(string strServerName, string strLocalName) {
            Assert.Equal(File.ReadAllBytes(Path.Combine(strServerDir, strServerName)),
                File.ReadAllBytes(Path.Combine(Application.StartupPath, strLocalName)));
        }

        [Fact]
        public void StartDownloadFetchesWhatDiffersAndWritesTheVersion() {
            var downLoad = NewDownLoadFile("1");
            downLoad.StartDownload();

            AssertSameFile("taobao/sub/a.dat", "sub/a.dat");
            AssertSameFile("router/r.dat", "save/Routers/r.dat");
            // The short answer, without isFull, is the version the client must have stored after a
            // full download.
            string strVersion = new WebClient().DownloadString("http://update.example/CheckUpdate.php?skey=taobao");
            Assert.Equal(strVersion, File.ReadAllText(Path.Combine(Application.StartupPath, "VersionConfig.cfg")).TrimStart('\uFEFF'));
            Assert.Equal(100, lstPercent[lstPercent.Count - 1]);
            Assert.Same(sender, completeSender);

            ServerFile("taobao/sub/a.dat", 2000);
            lstInfo.Clear();
            lstPercent.Clear();
            //本地文件正被其他程序只读打开时也要检查出差异
            using (new FileStream(Path.Combine(Application.StartupPath, "sub", "a.dat"), FileMode.Open, FileAccess.Read, FileShare.Read))
                downLoad.StartDownload();
            AssertSameFile("taobao/sub/a.dat", "sub/a.dat");
            // Only a.dat was rewritten and r.dat is unchanged, so the count is 1 and the size is
            // a.dat's 2000 bytes.
            Assert.Contains("检测出需要修复的文件数量：1个，总大小：2000B", lstInfo);
            Assert.Equal(100, lstPercent[lstPercent.Count - 1]);
        }

        [Fact]
        public void CheckSetUpAndCheckUpdateFollowTheServer() {
            var downLoad = NewDownLoadFile("1");
            Assert.True(downLoad.CheckSetUp());
            downLoad.StartDownload();
            Assert.False(downLoad.CheckSetUp());
            Assert.False(downLoad.CheckUpdate());
            // A change in the router folder alone must also count as an update.
            ServerFile("router/r.dat", 700);
            Assert.True(downLoad.CheckUpdate());
        }

        [Fact]
        public void AFailedDownloadKeepsTheOldFileAndTheOldVersion() {
            var downLoad = NewDownLoadFile("1");
            downLoad.StartDownload();
            string strServerFile = Path.Combine(strServerDir, "taobao", "sub", "a.dat");
            byte[] oldBytes = File.ReadAllBytes(strServerFile);
            ServerFile("taobao/sub/a.dat", 2000);
            byte[] newBytes = File.ReadAllBytes(strServerFile);
            //修复开始后服务器上的文件又变了，按旧hash下载返回404
            downLoad.OutInfo += strInfo => { if (strInfo.StartsWith("正在修复")) ServerFile("taobao/sub/a.dat", 2000); };
            downLoad.StartDownload();
            // Putting newBytes back makes the server match the list again, so the check below
            // compares only against the local state.
            File.WriteAllBytes(strServerFile, newBytes);

            Assert.Equal(oldBytes, File.ReadAllBytes(Path.Combine(Application.StartupPath, "sub", "a.dat")));
            // VersionConfig.cfg still holds the old version, so an update is still reported.
            Assert.True(downLoad.CheckUpdate());
        }

        [Fact]
        public void AProductWithoutFilesReportsTheHttpErrorAndStillFetchesTheRouters() {
            NewDownLoadFile("3").StartDownload();
            Assert.Contains(lstInfo, strInfo => strInfo.StartsWith("获取基础数据失败") && strInfo.Contains("NotFound"));
            AssertSameFile("router/r.dat", "save/Routers/r.dat");
        }
    }
}
