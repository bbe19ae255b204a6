// 产品更新服务器（update.example 与 api.update.example）的替身：
// 按 downLoadFile 的请求，从本机目录提供版本号、文件列表和文件内容。
// <目录>/<skey>/ 为该产品的文件，<目录>/router/ 为路由文件；每次请求都重新读取目录。
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UpdateServer {
    public class Program {
        private static string strRoot;

        /// <summary>
        /// 在80端口监听两个域名的请求
        /// </summary>
        public static void Main(string[] args) {
            strRoot = Path.GetFullPath(args[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://+:80/");
            listener.Start();
            Console.WriteLine("更新服务器替身已启动，目录：" + strRoot);
            while (true) {
                var context = listener.GetContext();
                try {
                    Answer(context.Request, context.Response);
                } catch (Exception ex) {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// 应答一个请求：版本号、文件列表或文件内容
        /// </summary>
        private static void Answer(HttpListenerRequest request, HttpListenerResponse response) {
            string strPath = request.Url.AbsolutePath;
            if (strPath.StartsWith("/files/")) {
                string strHash = strPath.Substring("/files/".Length).Replace(".file", "");
                string strFile = Directory.GetFiles(strRoot, "*", SearchOption.AllDirectories)
                    .FirstOrDefault(f => Md5(File.ReadAllBytes(f)) == strHash);
                if (strFile == null) {
                    response.StatusCode = 404;
                    return;
                }
                Write(response, File.ReadAllBytes(strFile), "application/octet-stream");
                return;
            }
            string strSkey = request.QueryString["skey"];
            string strDir = Path.Combine(strRoot, strSkey ?? "");
            if ((strPath != "/CheckUpdate.php" && strPath != "/SoftUpdate/CheckUpdate.ashx")
                || string.IsNullOrEmpty(strSkey) || !Directory.Exists(strDir)) {
                response.StatusCode = 404;
                return;
            }
            var files = Directory.GetFiles(strDir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new { filename = Relative(strDir, f), hash = Md5(File.ReadAllBytes(f)), size = new FileInfo(f).Length })
                .ToList();
            string strVersion = Md5(Encoding.UTF8.GetBytes(string.Join("\n", files.Select(f => f.filename + " " + f.hash))));
            if (request.QueryString["isFull"] != "True") {
                Write(response, Encoding.UTF8.GetBytes(strVersion), "text/plain");
                return;
            }
            string strJson = JsonConvert.SerializeObject(new {
                version = strVersion,
                versionstr = strVersion,
                log = "",
                mustrestart = "False",
                baseurl = "http://" + request.Headers["Host"] + "/files/",
                dirs = Directory.GetDirectories(strDir, "*", SearchOption.AllDirectories).Select(d => Relative(strDir, d)),
                files
            });
            Write(response, Encoding.UTF8.GetBytes(strJson), "application/json");
        }

        /// <summary>
        /// 相对于产品目录、以\分隔的路径
        /// </summary>
        private static string Relative(string strDir, string strFullPath) {
            return strFullPath.Substring(strDir.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
        }

        /// <summary>
        /// 小写十六进制的MD5
        /// </summary>
        private static string Md5(byte[] bytes) {
            using (var md5 = MD5.Create()) {
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }
        }

        private static void Write(HttpListenerResponse response, byte[] bytes, string strContentType) {
            response.ContentType = strContentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
