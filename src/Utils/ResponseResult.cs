using System.Net;

namespace SoftRepairTool.Utils {
    /// <summary>
    /// http请求的返回结果
    /// </summary>
    public class ResponseResult {
        /// <summary>
        /// http状态码，未收到响应时为0
        /// </summary>
        public HttpStatusCode CurrHttpStatusCode { get; set; }

        /// <summary>
        /// 返回的内容，仅在请求成功时有值
        /// </summary>
        public string ResponseData { get; set; }

        /// <summary>
        /// 请求失败的原因
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// 获取可读的错误提示
        /// </summary>
        public string GetFormatErrorTips() {
            if (string.IsNullOrEmpty(ErrorMsg))
                return string.Format("服务器返回{0}({1})", (int)CurrHttpStatusCode, CurrHttpStatusCode);
            return ErrorMsg;
        }
    }
}
