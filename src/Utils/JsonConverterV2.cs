/*
 * Passes the json straight to Json.NET, so its exceptions on bad input reach the caller.
 */
using Newtonsoft.Json;

namespace SoftRepairTool.Utils {
    /// <summary>
    /// json转换帮助类
    /// </summary>
    public class JsonConverterV2 {
        /// <summary>
        /// 将json字符串反序列化为对象
        /// </summary>
        public static T DeserializeObject<T>(string strJson) {
            return JsonConvert.DeserializeObject<T>(strJson);
        }
    }
}
