// 替代 aliyun_api_gateway_sdk.Util（阿里云 API 网关签名示例代码，NuGet 不提供）：只含 ApiUtil 调用的成员。
using System;
using System.Text;

namespace aliyun_api_gateway_sdk.Util
{
    public class MessageDigestUtil
    {
        /// <summary>
        /// UTF-8 字节按 ISO-8859-1 读成字符串，使中文能放进 HTTP 头
        /// </summary>
        public static String Utf8ToIso88591(String str)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.UTF8.GetBytes(str));
        }
    }
}
