/*
 * Sends one HTTP request with HttpWebRequest and wraps the outcome in a ResponseResult instead of
 * throwing. The body is read only for status 200. Any exception becomes ErrorMsg, and the status
 * code is also set when the server answered. The response is closed on both paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SoftRepairTool.Utils {
    /// <summary>
    /// http请求工具类
    /// </summary>
    public class HttpRequestToolV2 {
        /// <summary>
        /// 发送http请求，失败时不抛出异常
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="nTimeout">超时秒数</param>
        /// <param name="nMethod">请求方法</param>
        /// <param name="strOverrideCharset">覆盖的编码（GET请求无用）</param>
        /// <param name="strResponseCharset">读取返回内容的编码</param>
        /// <param name="strRequestCharset">请求内容的编码（GET请求无用）</param>
        /// <param name="bIgnoreCertificateErrors">是否忽略证书错误（http请求无用）</param>
        /// <param name="dictHeaders">请求头</param>
        /// <param name="strAccept">Accept请求头</param>
        /// <param name="strReferrer">Referer请求头</param>
        /// <param name="bAllowAutoRedirect">是否自动跳转</param>
        /// <param name="bDecodeResult">是否解码返回内容（未使用）</param>
        /// <param name="bNormalOperation">是否常规操作（未使用）</param>
        /// <returns>请求结果，成功时ResponseData为返回内容</returns>
        public ResponseResult SendRequest(string url, int nTimeout, string nMethod, string strOverrideCharset,
            Encoding strResponseCharset, Encoding strRequestCharset, bool bIgnoreCertificateErrors,
            Dictionary<HttpRequestHeader, string> dictHeaders, string strAccept, string strReferrer,
            bool bAllowAutoRedirect, bool bDecodeResult, bool bNormalOperation) {
            var result = new ResponseResult();
            HttpWebResponse response = null;
            try {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // The timeout is given in seconds, so 30 becomes 30000 milliseconds.
                request.Timeout = nTimeout * 1000;
                request.Method = nMethod;
                // dictHeaders must not be null. A null dictionary throws here and ends as
                // ErrorMsg. User-Agent is a restricted header on HttpWebRequest and must go
                // through its property. Any other restricted key in the dictionary makes the
                // indexer throw, which is caught below.
                foreach (var header in dictHeaders) {
                    if (header.Key == HttpRequestHeader.UserAgent)
                        request.UserAgent = header.Value;
                    else
                        request.Headers[header.Key] = header.Value;
                }
                request.Accept = strAccept;
                request.Referer = strReferrer;
                request.AllowAutoRedirect = bAllowAutoRedirect;
                response = (HttpWebResponse)request.GetResponse();
                result.CurrHttpStatusCode = response.StatusCode;
                // Any other status that GetResponse returns without throwing leaves ResponseData
                // null but still sets the status code.
                if (response.StatusCode == HttpStatusCode.OK) {
                    using (var reader = new StreamReader(response.GetResponseStream(), strResponseCharset)) {
                        result.ResponseData = reader.ReadToEnd();
                    }
                }
            } catch (Exception ex) {
                // HttpWebRequest throws WebException for error statuses and carries the server's
                // answer in Response. Copying its status lets callers tell a 404 from no
                // connection, where the status stays 0.
                response = ex is WebException ? ((WebException)ex).Response as HttpWebResponse : null;
                if (response != null)
                    result.CurrHttpStatusCode = response.StatusCode;
                result.ErrorMsg = ex.Message;
            } finally {
                if (response != null)
                    response.Close();
            }
            return result;
        }
    }
}
