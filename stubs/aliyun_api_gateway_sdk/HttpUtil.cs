// 替代 aliyun_api_gateway_sdk.Util（阿里云 API 网关签名示例代码，NuGet 不提供）：只含 ApiUtil 调用的成员。
// 按 API 网关的签名规则（HmacSHA256）加上 X-Ca-* 头，真正发出 GET / POST 并返回响应；请求失败时异常交给调用方。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace aliyun_api_gateway_sdk.Util
{
    public class HttpUtil
    {
        public static HttpWebResponse HttpGet(String host, String path, String appKey, String appSecret, int timeout, Dictionary<String, String> headers, Dictionary<String, String> querys, List<String> signHeaderPrefixList)
        {
            return DoHttp("GET", host, path, appKey, appSecret, timeout, headers, querys, null, signHeaderPrefixList);
        }

        public static HttpWebResponse HttpPost(String host, String path, String appKey, String appSecret, int timeout, Dictionary<String, String> headers, Dictionary<String, String> querys, Dictionary<String, String> bodys, List<String> signHeaderPrefixList)
        {
            return DoHttp("POST", host, path, appKey, appSecret, timeout, headers, querys, bodys, signHeaderPrefixList);
        }

        private static HttpWebResponse DoHttp(String method, String host, String path, String appKey, String appSecret, int timeout, Dictionary<String, String> headers, Dictionary<String, String> querys, Dictionary<String, String> bodys, List<String> signHeaderPrefixList)
        {
            headers = new Dictionary<String, String>(headers);
            headers["X-Ca-Timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
            headers["X-Ca-Nonce"] = Guid.NewGuid().ToString();
            headers["X-Ca-Key"] = appKey;
            headers["X-Ca-Signature-Method"] = "HmacSHA256";

            // 参与签名的头：signHeaderPrefixList 里有的，按名字排序
            var signHeaders = headers.Keys.Where(k => signHeaderPrefixList.Contains(k)).OrderBy(k => k, StringComparer.Ordinal).ToList();
            // Only headers named exactly in signHeaderPrefixList are signed. The gateway SDK also
            // signs every X-Ca- header and matches the list by prefix.
            headers["X-Ca-Signature-Headers"] = String.Join(",", signHeaders);

            // 参与签名的参数：query 和表单 body，按名字排序
            var all = new SortedDictionary<String, String>(StringComparer.Ordinal);
            foreach (var kv in querys.Concat(bodys ?? new Dictionary<String, String>()))
            {
                all[kv.Key] = kv.Value;
            }
            String pathAndParams = path + "?" + String.Join("&", all.Select(kv => String.IsNullOrEmpty(kv.Value) ? kv.Key : kv.Key + "=" + kv.Value));

            StringBuilder sb = new StringBuilder();
            sb.Append(method).Append("\n");
            sb.Append(headers["Accept"]).Append("\n");
            sb.Append("\n"); // Content-MD5：调用方不发
            sb.Append(headers["Content-Type"]).Append("\n");
            sb.Append("\n"); // Date：调用方不发
            foreach (var k in signHeaders)
            {
                sb.Append(k).Append(":").Append(headers[k]).Append("\n");
            }
            sb.Append(pathAndParams);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret)))
            {
                headers["X-Ca-Signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(host + path + "?" + Encode(querys));
            request.Method = method;
            request.Timeout = timeout;
            foreach (var kv in headers)
            {
                if ("Accept".Equals(kv.Key))
                    request.Accept = kv.Value;
                else if ("Content-Type".Equals(kv.Key))
                    request.ContentType = kv.Value;
                else
                    request.Headers.Add(kv.Key, kv.Value);
            }
            if (bodys != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(Encode(bodys));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            return (HttpWebResponse)request.GetResponse();
        }

        private static String Encode(Dictionary<String, String> dic)
        {
            return String.Join("&", dic.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? "")));
        }
    }
}
