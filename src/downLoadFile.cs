/*
 * Brings the program directory in line with server manifests: StartDownload fetches a product
 * manifest and a router manifest as JSON, merges their file lists, keeps the entries whose local
 * file is missing or has a different MD5, and downloads each through a .tmp file. Status, progress
 * and completion go out through the OutInfo, ShowPercent and DownloadComplete events, which are
 * invoked without null checks, so callers must subscribe first. CheckUpdate compares the stored
 * version files with the server's version strings, and StartDownload rewrites both files only
 * after every download succeeds. ChangeUrl switches all four manifest URLs to an alternate
 * endpoint for the rest of the instance's life.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using SoftRepairTool.Utils;
namespace SoftRepairTool {
    /// <summary>
    /// 软件版本升级方法
    /// </summary>
    public class downLoadFile : INotifyPropertyChanged {
        /// <summary>
        /// Every manifest path is combined with this directory and must resolve inside it, as
        /// checked by IsUnderBasicPath.
        /// </summary>
        String BasicPath = Application.StartupPath;//当前路径

        /// <summary>
        /// Maps the ProductsKey string to the skey query value. A key missing from the table yields
        /// null from the Hashtable, which string.Format renders as an empty skey.
        /// </summary>
        private Hashtable ProductName = new Hashtable();
        /// <summary>
        /// Builds the primary-endpoint URLs from the key and fixes both version-file paths. sender
        /// is stored only so it can be handed back through DownloadComplete.
        /// </summary>
        public downLoadFile(object sender, String ProductsKey) {
            ProductName["0"] = "box";
            ProductName["1"] = "taobao";
            ProductName["2"] = "box2";
            ProductName["3"] = "alibaba";
            ProductName["5"] = "qqqf";
            ProductName["6"] = "yjqf";
            ProductName["9"] = "qyqqqf";
            ProductName["10"] = "tqqcy";
            ProductName["13"] = "qymlss";
            ProductName["16"] = "weixin";
            ProductName["17"] = "caiji";
            ProductName["26"] = "qiyeqq2";
            ProductName["27"] = "yyqunfa";
            ProductName["29"] = "qqlbs";

            this.ProductsKey = ProductsKey;
            //更新文件列表的url get参数 skey 产品名(具体见服务器)
            GetUpdateUrl = string.Format("http://update.example/CheckUpdate.php?skey={0}&isFull=True", ProductName[ProductsKey]);
            // Without isFull the response is a bare version string, which CheckUpdate(string,
            // string) compares with the first line of the local version file.
            GetCheckString = string.Format("http://update.example/CheckUpdate.php?skey={0}", ProductName[ProductsKey]);
            CheckRouterUrl = "http://update.example/CheckUpdate.php?skey=router";
            GetRouterUrl = "http://update.example/CheckUpdate.php?skey=router&isFull=True";
            //产品版本文件

            VersionFilePath = Path.Combine(BasicPath, "VersionConfig.cfg");
            // Router files are saved under save\Routers\, so their version file lives in that same
            // subfolder.
            VersionRouterPath = BasicPath + "\\save\\Routers\\VersionConfig.cfg";
            this.sender = sender;
        }

        /// <summary>
        /// Static, so one instance is shared by every downLoadFile object through the static
        /// GetUrlText overloads.
        /// </summary>
        private static HttpRequestToolV2 httpTools = new HttpRequestToolV2();

        private object sender;
        //产品的key
        private String ProductsKey;


        public event TShowPercent ShowPercent;//声明事件 
        public event TComplete DownloadComplete;//声明事件 
        public event TOutInfo OutInfo;//声明事件 
        public event PropertyChangedEventHandler PropertyChanged;

        private String GetUpdateUrl;
        private String GetCheckString;
        private String CheckRouterUrl;
        private String GetRouterUrl;
        private String VersionFilePath;
        private String VersionRouterPath;
        private String baseurl;
        private String version;
        private String RouterVersion;
        /// <summary>
        /// FileCount and FileCurCount count files in the diff list, while FileSize and FileCurSize
        /// count bytes; the ratio FileCurSize/FileSize drives the percentage in DownloadFile.
        /// </summary>
        private int FileCount = 0;
        private int FileCurCount = 0;
        private String FileCurName;
        private double FileSize = 0;
        private double FileCurSize = 0;
        /// <summary>
        /// One manifest entry, filled by JSON deserialization. filename is relative to the program
        /// directory. hash is compared with the local file's lowercase-hex MD5 and also names the
        /// download as hash + ".file". size, in bytes, is summed for progress.
        /// </summary>
        public class UpdateFile {
            private String _filename;
            private String _hash;
            private String _remode;
            private double _size;

            public String filename {
                get { return _filename; }
                set { _filename = value; }
            }
            public String hash {
                get { return _hash; }
                set { _hash = value; }
            }
            public String remode {
                get { return _remode; }
                set { _remode = value; }
            }
            public double size {
                get { return _size; }
                set { _size = value; }
            }

        }

        /// <summary>
        /// Shape of a manifest response. StartDownload reads files, dirs, version and baseurl from
        /// it, and also reuses this type for the merged and diff lists it builds itself.
        /// </summary>
        public class UpdateFileList {
            private List<string> _dirs;
            private String _version;
            private String _versionstr;
            private String _log;
            private String _mustrestart;
            private String _baseurl;

            public List<UpdateFile> files = new List<UpdateFile>();

            public List<string> dirs {
                get { return _dirs; }
                set { _dirs = value; }
            }
            public String version {
                get { return _version; }
                set { _version = value; }
            }
            public String versionstr {
                get { return _versionstr; }
                set { _versionstr = value; }
            }
            public String log {
                get { return _log; }
                set { _log = value; }
            }
            public String mustrestart {
                get { return _mustrestart; }
                set { _mustrestart = value; }
            }
            public String baseurl {
                get { return _baseurl; }
                set { _baseurl = value; }
            }
        }
        /// <summary>
        /// 修改请求oem的url采用备用域名
        /// </summary>
        private void ChangeUrl() {
            // All four URLs are replaced, so after this call both the retry and the later router
            // request use the alternate endpoint. The switch is logged to the default SyncLog
            // folder.
            GetUpdateUrl = string.Format("http://api.update.example/SoftUpdate/CheckUpdate.ashx?skey={0}&isFull=True", ProductName[ProductsKey]);
            GetCheckString = string.Format("http://api.update.example/SoftUpdate/CheckUpdate.ashx?skey={0}", ProductName[ProductsKey]);
            CheckRouterUrl = "http://api.update.example/SoftUpdate/CheckUpdate.ashx?skey=router";
            GetRouterUrl = "http://api.update.example/SoftUpdate/CheckUpdate.ashx?skey=router&isFull=True";
            SaveLog("channel_changed", null);
        }

        //进度条的百分比,供xaml绑定数据
        private int _Precent = 0;
        /// <summary>
        /// Only this setter raises PropertyChanged. StartDownload and DownloadFile write _Precent
        /// directly and pass the getter's value to ShowPercent instead.
        /// </summary>
        public int Precent {
            get { return _Precent; }
            set {
                // Returning early on an unchanged value keeps bindings from refreshing for
                // identical values.
                if (_Precent == value) return;
                _Precent = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("Precent"));
                }
            }
        }
        /// <summary>
        /// 开始下载
        /// </summary>
        public void StartDownload() {
            try {
                // The backing field is written directly, so the reset raises no PropertyChanged.
                // The counters are cleared so that a repeated StartDownload on the same instance
                // starts from zero.
                _Precent = 0;
                FileCurCount = 0;
                FileSize = 0;
                FileCurSize = 0;
                UpdateFileList UpFileList = new UpdateFileList();
                List<string> PreCreateDirs = new List<string>();
                // If OutInfo has no handler, this throws and lands in the catch below, ending the
                // run before anything is fetched.
                OutInfo("正在从服务器获取信息...");
                //请求文件差异
                ResponseResult UrlTextResult = GetUrlText(GetUpdateUrl, System.Text.Encoding.Default);
                // Any non-OK status triggers exactly one retry against the alternate endpoint; no
                // further fallback follows.
                if (UrlTextResult.CurrHttpStatusCode != System.Net.HttpStatusCode.OK) {
                    ChangeUrl();
                    UrlTextResult = GetUrlText(GetUpdateUrl, System.Text.Encoding.Default);
                }

                // An empty body means no product manifest, but the run continues, so router files
                // can still be repaired.
                if (!string.IsNullOrEmpty(UrlTextResult.ResponseData)) {
                    UpdateFileList UpFileList2 = JsonConverterV2.DeserializeObject<UpdateFileList>(UrlTextResult.ResponseData);
                    // A manifest with no files is treated as malformed. Its dirs, version and
                    // baseurl are then ignored, and version keeps any value from an earlier run on
                    // this instance.
                    if (UpFileList2 != null && UpFileList2.files != null && UpFileList2.files.Count > 0) {
                        baseurl = UpFileList2.baseurl;
                        version = UpFileList2.version;
                        // dirs is iterated without a null check, so a manifest with files but no
                        // dirs throws here and the catch ends the whole run.
                        foreach (string s in UpFileList2.dirs) {
                            PreCreateDirs.Add(s);
                        }
                        foreach (UpdateFile UpFile in UpFileList2.files) {
                            UpFileList.files.Add(UpFile);
                        }

                    } else {
                        //下载更新配置文件失败了
                        OutInfo("获取的基础数据格式错误");
                    }
                } else {
                    //下载更新配置文件失败了
                    OutInfo(string.Format("获取基础数据失败，http错误码={0},错误消息：{1}", UrlTextResult.CurrHttpStatusCode.ToString(),
                        UrlTextResult.GetFormatErrorTips()));
                }

                // The router manifest uses whichever endpoint is current, so after ChangeUrl it
                // uses the alternate one. It is not retried on failure.
                UrlTextResult = GetUrlText(GetRouterUrl);
                if (!string.IsNullOrEmpty(UrlTextResult.ResponseData)) {
                    UpdateFileList UpFileList2 = JsonConverterV2.DeserializeObject<UpdateFileList>(UrlTextResult.ResponseData);
                    if (UpFileList2 != null && UpFileList2.files != null && UpFileList2.files.Count > 0) {
                        RouterVersion = UpFileList2.version;
                        // baseurl is overwritten here, so when the router manifest succeeds, every
                        // download, product files included, is fetched from the router manifest's
                        // baseurl.
                        baseurl = UpFileList2.baseurl;
                        PreCreateDirs.Add("save\\Routers\\");
                        foreach (UpdateFile UpFile in UpFileList2.files) {
                            // For example, a router entry a.dat becomes save\Routers\a.dat
                            // relative to the program directory.
                            UpFile.filename = "save\\Routers\\" + UpFile.filename;
                            UpFileList.files.Add(UpFile);
                        }
                    } else {
                        //下载更新配置文件失败了
                        OutInfo("获取的Router数据格式错误");
                    }
                } else {
                    //下载更新配置文件失败了
                    OutInfo(string.Format("获取Router信息失败，http错误码={0},错误消息：{1}", UrlTextResult.CurrHttpStatusCode.ToString(),
                        UrlTextResult.GetFormatErrorTips()));
                }
                //首先创建目录
                foreach (string s in PreCreateDirs) {
                    // Path.Combine returns s itself when s is rooted, so absolute entries reach
                    // the check below instead of being created.
                    string DirPath = System.IO.Path.Combine(BasicPath, s);
                    if (!IsUnderBasicPath(DirPath)) {
                        OutInfo("目录路径无效：" + s);
                        continue;
                    }
                    if (!Directory.Exists(DirPath))
                        Directory.CreateDirectory(DirPath);
                }

                OutInfo("正在扫描本地文件..");
                // Only files that are missing locally or have a different MD5 remain, with their
                // placeholders already substituted.
                UpdateFileList DiffUpFileList = CheckFileDiff(UpFileList);
                foreach (UpdateFile UpFile in DiffUpFileList.files) {
                    // The total comes from manifest sizes, not from the server responses; for
                    // example, two files of 1000 and 3000 bytes give a FileSize of 4000.
                    FileSize += UpFile.size;
                }
                FileCount = DiffUpFileList.files.Count;
                OutInfo(String.Format("检测出需要修复的文件数量：{0}个，总大小：{1}B", FileCount, FileSize));
                String str = "";
                // Only a result other than 1 clears this flag. A file skipped for an invalid path
                // leaves it unchanged.
                bool bAllDownloaded = true;
                foreach (UpdateFile UpFile in DiffUpFileList.files) {
                    FileCurCount++;
                    FileCurName = UpFile.filename;
                    String DFilePath = System.IO.Path.Combine(BasicPath, UpFile.filename);
                    if (!IsUnderBasicPath(DFilePath)) {
                        OutInfo("文件路径无效：" + UpFile.filename);
                        continue;
                    }
                    str = String.Format("正在修复第个{0}/{1}个文件：{2}", FileCurCount, DiffUpFileList.files.Count, UpFile.filename);
                    OutInfo(str);
                    SaveLog(str, "SyncLog");
                    // Path.Combine adds a backslash only when baseurl does not already end in a
                    // separator; for example, a base ending in / plus abc.file gives
                    // base/abc.file.
                    int WriteResult = DownloadFile(DFilePath, System.IO.Path.Combine(baseurl, UpFile.hash + ".file"));
                    if (WriteResult != 1)
                        bAllDownloaded = false;
                    if (WriteResult == 0) {
                        OutInfo(UpFile.filename + "下载失败！");
                    } else if (WriteResult == -1) {
                        OutInfo("请求下载api失败,请尝试修改你的dns");
                    }
                }

                //全部下载成功才替换掉版本配置文件，否则下次检查仍会提示更新
                if (bAllDownloaded) {
                    // When the router manifest failed, RouterVersion is null and, provided the
                    // folder exists, an empty router version file is written. CheckUpdate later
                    // treats that file as not matching.
                    WriteVersionFile(VersionFilePath, version);
                    //写入路由文件版本信息
                    WriteVersionFile(VersionRouterPath, RouterVersion);
                }
                //触发下载完成事件
                DownloadComplete(sender);
            } catch (Exception Msg) {
                // Any exception ends the run without raising DownloadComplete; the log records
                // FileCurName to identify the file in progress.
                OutInfo(String.Format("错误：{0}", Msg.Message));
                SaveLog(String.Format("异常消息：{0}，异常堆栈信息：{1},当前下载的文件：{2}", Msg.Message, Msg.StackTrace, FileCurName), null);
            }
        }

        /// <summary>
        /// 判断路径是否位于程序目录之内
        /// </summary>
        private bool IsUnderBasicPath(String FullPath) {
            // Both paths are normalized with GetFullPath, so .. segments are resolved before the
            // comparison. With root C:\App, C:\App\save\x passes, while C:\App\..\x becomes C:\x
            // and fails.
            string root = Path.GetFullPath(BasicPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(FullPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Appending a separator keeps a sibling such as C:\App2 from matching root C:\App.
            // Case is ignored when comparing.
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 写入版本配置文件
        /// </summary>
        /// <param name="FilePath">版本配置文件路径</param>
        /// <param name="VersionStr">版本配置文件的内容</param>
        private void WriteVersionFile(String FilePath, String VersionStr) {
            // The file ends up holding only the version string, with no newline, after a UTF-8
            // byte order mark. The StreamReader in CheckUpdate detects and skips that mark, so the
            // first line compares as the bare version.
            if (File.Exists(FilePath))
                File.Delete(FilePath);
            using (FileStream fs = new FileStream(FilePath, FileMode.Create)) {
                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
                try {
                    sw.Write(VersionStr);
                } catch {
                    OutInfo("写入版本信息出错！");
                } finally {
                    sw.Close();
                    fs.Close();
                }
            }

        }

        /// <summary>
        /// 检查是否需要进行首次安装
        /// </summary>
        /// <returns>true需要进行首次安装</returns>
        public bool CheckSetUp() {
            //没有安装符文件返回true
            if (File.Exists(VersionFilePath))
                return false;
            else
                return true;
        }
        /// <summary>
        /// 检查是否需要进行升级
        /// </summary>
        /// <returns>true需要进行更新</returns>
        public bool CheckUpdate() {
            // Both checks run, each making its own request. A missing version file, an empty
            // response or a differing first line in either one means an update is needed.
            bool MainUpCheck = CheckUpdate(GetCheckString, VersionFilePath);
            bool RouterCheck = CheckUpdate(CheckRouterUrl, VersionRouterPath);
            //如果两个版本都一致则不需要更新
            if (MainUpCheck && RouterCheck)
                return false;
            else
                return true;
        }
        /// <summary>
        /// 检查本地版本是否与服务器一致
        /// </summary>
        /// <param name="CheckUrl">检查url</param>
        /// <param name="CheckUpdateFilePath">验证文件path</param>
        /// <returns>true版本一致</returns>
        private bool CheckUpdate(String CheckUrl, String CheckUpdateFilePath) {
            //判断同目录下是否存在更新文件配置文件
            if (!File.Exists(CheckUpdateFilePath))
                return false;
            //请求最新的版本号
            string data = GetUrlText(CheckUrl).ResponseData;
            // An empty or failed response counts as a mismatch, so an unreachable server makes
            // CheckUpdate report that an update is needed.
            if (!String.IsNullOrEmpty(data)) {
                using (StreamReader sr = new StreamReader(CheckUpdateFilePath)) {
                    string line = sr.ReadLine();
                    if (line != "" && line != null) {
                        // The first line is compared exactly and case-sensitively with the whole
                        // response body; for example, a response of "1.2" plus a newline does not
                        // equal the line "1.2".
                        return line == data;
                    }
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// 对比列表
        /// </summary>
        /// <param name="ufl"></param>
        private UpdateFileList CheckFileDiff(UpdateFileList ufl) {
            String FullFilename;
            String FormatFilename;
            UpdateFileList UpdateFileList = new UpdateFileList();
            foreach (UpdateFile u in ufl.files) {
                FormatFilename = u.filename;
                // Placeholders in manifest names are replaced with the local launcher's file names
                // before the full path is built.
                if (FormatFilename.IndexOf("|MainNF|") >= 0)
                    FormatFilename = FormatFilename.Replace("|MainNF|", "启动程序.exe");
                if (FormatFilename.IndexOf("|MainNWE|") >= 0)
                    FormatFilename = FormatFilename.Replace("|MainNWE|", "启动程序");

                FullFilename = Path.Combine(BasicPath, FormatFilename);
                // The substituted name is written back into the entry, which is the same object
                // held in the caller's list, so StartDownload saves to the substituted path.
                u.filename = FormatFilename;
                // 存在文件的情况下检查MD5
                if (File.Exists(FullFilename)) {
                    String HashMD5 = GetMD5HashFromFile(FullFilename);
                    // GetMD5HashFromFile returns "" when a file can't be read, and such a file is
                    // not downloaded. The comparison is case-sensitive against lowercase hex.
                    if (HashMD5 != "" && HashMD5 != u.hash) {
                        UpdateFileList.files.Add(u);
                    }
                } else
                    UpdateFileList.files.Add(u);
            }
            return UpdateFileList;
        }
        public static string GetUrlText2(System.Uri Uri) {
            // Uses Encoding.Default and a 30-second timeout.
            return GetUrlText2(Uri, System.Text.Encoding.Default, 30);
        }

        public static ResponseResult GetUrlText(string Uri, Encoding eEncoding) {
            // A null encoding falls back to Encoding.Default; this overload always uses a
            // 30-second timeout.
            if (eEncoding == null)
                return GetUrlText(Uri, System.Text.Encoding.Default, 30);
            else
                return GetUrlText(Uri, eEncoding, 30);
        }
        public static ResponseResult GetUrlText(string Uri) {
            // Uses UTF-8; the router manifest and both version checks go through this overload.
            return GetUrlText(Uri, System.Text.Encoding.UTF8, 30);
        }

        /// <summary>
        /// 获取Uri
        /// </summary>
        /// <param name="Uri"></param>
        /// <param name="Coding"></param>
        /// <param name="TimeOut"></param>
        /// <returns></returns>
        public static string GetUrlText2(System.Uri Uri, System.Text.Encoding Coding, int TimeOut) {
            System.Net.WebResponse objResponse = null;
            System.IO.Stream StreamResponse = null;
            System.IO.StreamReader StreamReader = null;
            try {
                // TimeOut is given in seconds and multiplied by 1000 for HttpWebRequest. A
                // response whose content type neither starts with text/ nor contains javascript
                // returns null without its body being read.
                System.Net.HttpWebRequest objRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Uri);
                //Stop Wait
                objRequest.Timeout = TimeOut * 1000;
                //Get
                objResponse = objRequest.GetResponse();
                //如果不是类型text/*  不读取
                if (!objResponse.ContentType.ToLower().StartsWith("text/") && objResponse.ContentType.ToLower().IndexOf("javascript") < 0)
                    return null;
                //Stream
                StreamResponse = objResponse.GetResponseStream();
                //Read Stream
                StreamReader = new System.IO.StreamReader(StreamResponse, Coding);
                string StrString = StreamReader.ReadToEnd();
                return StrString;
            } catch (System.Net.WebException) {
                // Every exception yields null. The finally block still closes the reader, the
                // stream and the response in that order.
                return null;
            } catch (System.IO.IOException) {
                return null;
            } catch {
                return null;
            } finally {
                //release resource
                if (null != StreamReader)
                    StreamReader.Close();
                if (null != StreamResponse)
                    StreamResponse.Close();
                if (objResponse != null)
                    objResponse.Close();
            }
        }

        /// <summary>
        /// Passes fixed options to HttpRequestToolV2.SendRequest, including a browser User-Agent
        /// header and the same encoding for request and response. StartDownload reads the status
        /// code and body from the returned ResponseResult.
        /// </summary>
        public static ResponseResult GetUrlText(string Uri, Encoding Coding, int TimeOut) {
            var HttpRequestHeaderList = new Dictionary<HttpRequestHeader, string>();
            HttpRequestHeaderList[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/40.0.2214.94 Safari/537.36";

            return httpTools.SendRequest(Uri,nTimeout: TimeOut,
                nMethod: "GET",
                strOverrideCharset: null,
                strResponseCharset: Coding,
                strRequestCharset: Coding,
                bIgnoreCertificateErrors: false,
                dictHeaders: HttpRequestHeaderList,
                strAccept: "*/*",
                strReferrer: null,
                bAllowAutoRedirect: false,
                bDecodeResult: false,
                bNormalOperation: false);
        }



        #region 文件MD5 计算等功能

        /// <summary>
        /// 生成文件的hash值
        /// </summary>
        public static string GetMD5HashFromFile(string fileName) {
            try {
                // FileShare.ReadWrite allows hashing a file that another process has open for
                // writing.
                FileStream fs = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(fs);
                fs.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++) {
                    // x2 gives two lowercase hex digits per byte, so the 16-byte digest becomes
                    // the 32-character form compared with the manifest hash.
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            } catch (Exception) {
                // Any failure, such as a missing or locked file, returns an empty string instead
                // of throwing.
                return "";
            }
        }

        #endregion


        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="strFileName">保存的名称</param>
        /// <param name="file">文件url</param>
        ///
        /// <returns>1成功 0文件http异常 -1当前url异常</returns>
        public int DownloadFile(string strFileName, string file) {
            // Result codes: 1 means the file was written, -1 means the exception message contained
            // the name-resolution text, and 0 covers every other failure.
            int intResult = 0;

            long lStartPos = 0;
            //先写入临时文件，下载成功后再替换原文件
            String strTempFileName = strFileName + ".tmp";
            // This stream is created before the try, so an exception here escapes to
            // StartDownload's catch. An existing .tmp from an earlier attempt is truncated.
            FileStream fs = new FileStream(strTempFileName, FileMode.Create);

            HttpWebRequest request = null;
            Stream ns = null;
            //下载文件请求
            try {
                request = (HttpWebRequest)WebRequest.Create(file);
                //设置起始位置
                if (lStartPos > 0)
                    request.AddRange(lStartPos); //设置Range值

                // If the response stream is null, the result stays 0 and the finally block deletes
                // the .tmp.
                ns = request.GetResponse().GetResponseStream();
                //定义一个字节数据
                byte[] nbytes = new byte[512];
                int nReadSize = 0;
                if (ns != null) {
                    nReadSize = ns.Read(nbytes, 0, 512);
                    while (nReadSize > 0) {
                        fs.Write(nbytes, 0, nReadSize);
                        FileCurSize += nReadSize;
                        // Progress spans all files rather than the current one; for example, after
                        // 1000 bytes of a 4000-byte total, _Precent becomes 25.
                        _Precent = (int)Math.Round(FileCurSize / FileSize * 100);
                        // ShowPercent has no null check here.
                        ShowPercent(Precent);
                        nReadSize = ns.Read(nbytes, 0, 512);
                    }
                    fs.Close();
                    // Deleting and then moving replaces the target. File.Delete does nothing when
                    // the target is absent, so first-time files are handled too.
                    File.Delete(strFileName);
                    File.Move(strTempFileName, strFileName);
                    intResult = 1;
                }
            } catch (Exception Msg) {
                OutInfo(String.Format("异常消息：{0}，异常堆栈信息：{1}", Msg.Message, Msg.StackTrace));
                intResult = 0;
                // StartDownload reports a -1 result as a request failure and suggests changing
                // DNS.
                if (Msg.Message.IndexOf("The remote name could not be resolved") > -1) {
                    intResult = -1;
                } else {
                    intResult = 0;
                }
            } finally {
                if (ns != null) { ns.Close(); ns.Dispose(); }
                if (request != null) { request.Abort(); }
                if (fs != null) { fs.Close(); }
                // Any result other than 1 removes the partial .tmp and leaves the original file
                // untouched.
                if (intResult != 1) File.Delete(strTempFileName);

            }
            return intResult;
        }

        /// <summary>
        /// Follows the same steps and result codes as DownloadFile. lStartPos is fixed at 0, so no
        /// Range header is added.
        /// </summary>
        public int DownloadFileWithBreakPoint(string strFileName, string file) {
            int intResult = 0;

            long lStartPos = 0;
            //先写入临时文件，下载成功后再替换原文件
            String strTempFileName = strFileName + ".tmp";
            FileStream fs = new FileStream(strTempFileName, FileMode.Create);

            HttpWebRequest request = null;
            Stream ns = null;
            //下载文件请求
            try {
                request = (HttpWebRequest)WebRequest.Create(file);
                //设置起始位置
                if (lStartPos > 0)
                    request.AddRange(lStartPos); //设置Range值

                ns = request.GetResponse().GetResponseStream();
                //定义一个字节数据
                byte[] nbytes = new byte[512];
                int nReadSize = 0;
                if (ns != null) {
                    nReadSize = ns.Read(nbytes, 0, 512);
                    while (nReadSize > 0) {
                        fs.Write(nbytes, 0, nReadSize);
                        FileCurSize += nReadSize;
                        _Precent = (int)Math.Round(FileCurSize / FileSize * 100);
                        ShowPercent(Precent);
                        nReadSize = ns.Read(nbytes, 0, 512);
                    }
                    fs.Close();
                    File.Delete(strFileName);
                    File.Move(strTempFileName, strFileName);
                    intResult = 1;
                }
            } catch (Exception Msg) {
                OutInfo(String.Format("异常消息：{0}，异常堆栈信息：{1}", Msg.Message, Msg.StackTrace));
                intResult = 0;
                if (Msg.Message.IndexOf("The remote name could not be resolved") > -1) {
                    intResult = -1;
                } else {
                    intResult = 0;
                }
            } finally {
                if (ns != null) { ns.Close(); ns.Dispose(); }
                if (request != null) { request.Abort(); }
                if (fs != null) { fs.Close(); }
                if (intResult != 1) File.Delete(strTempFileName);

            }
            return intResult;
        }

        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="Msg"></param>
        internal static void SaveLog(String Msg, String sCustomDirName) {
            String sLogDirPath = String.Empty;
            // Logs go under the application base, into the folder named by sCustomDirName, or into
            // SyncLog when it is null or empty. Each day gets its own yyyyMMdd.log file.
            if (string.IsNullOrEmpty(sCustomDirName)) {
                //设置默认的目录
                sLogDirPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "SyncLog");
            } else {
                sLogDirPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, sCustomDirName);
            }

            if (!Directory.Exists(sLogDirPath)) {
                // Directory creation sits outside the try, so a failure here throws to the caller;
                // only the append below is silenced.
                Directory.CreateDirectory(sLogDirPath);
            }
            // 设置目录的 最终文件
            sLogDirPath = String.Format("{0}\\{1}", sLogDirPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
            // Each entry is one line: the local time in brackets, then the message, then CRLF.
            // Write errors are ignored.
            try {
                //记录错误日志
                File.AppendAllText(sLogDirPath, "[" + DateTime.Now.ToString() + "]" + Msg + "\r\n");
            } catch {
            }
        }

    }
}
