// 替代 TencentCloudSDK（腾讯云 API 3.0 .NET SDK 的 Common 部分，本地源不提供）：只含程序调用的成员。
// 按 TC3-HMAC-SHA256 签名组装并发送 POST 请求，把应答的 Response 部分解析成调用方读取的类型。
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TencentCloud.Common.Profile;

namespace TencentCloud.Common
{
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
        public string Token { get; set; }
    }

    public abstract class AbstractClient
    {
        private readonly Credential credential;
        private readonly string region;
        private readonly string endpoint;
        private readonly string version;

        protected AbstractClient(string endpoint, string version, Credential credential, string region, ClientProfile profile)
        {
            this.credential = credential;
            this.region = region;
            this.version = version;
            this.endpoint = profile.HttpProfile?.Endpoint ?? endpoint;
        }

        /// <summary>
        /// 签名并发送一次调用，返回应答中 Response 部分解析成的对象；应答带 Error 时以其 Code、Message 抛出异常。
        /// </summary>
        protected T InternalRequestSync<T>(object request, string action)
        {
            const string contentType = "application/json; charset=utf-8";
            string payload = JsonConvert.SerializeObject(request, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string date = DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime.ToString("yyyy-MM-dd");
            string service = endpoint.Split('.')[0];
            string canonicalRequest = "POST\n/\n\ncontent-type:" + contentType + "\nhost:" + endpoint + "\n\ncontent-type;host\n" + Sha256Hex(payload);
            string scope = date + "/" + service + "/tc3_request";
            string stringToSign = "TC3-HMAC-SHA256\n" + timestamp + "\n" + scope + "\n" + Sha256Hex(canonicalRequest);
            byte[] key = Hmac(Encoding.UTF8.GetBytes("TC3" + credential.SecretKey), date);
            key = Hmac(Hmac(key, service), "tc3_request");
            string signature = BitConverter.ToString(Hmac(key, stringToSign)).Replace("-", "").ToLower();

            var http = (HttpWebRequest)WebRequest.Create("https://" + endpoint + "/");
            http.Method = "POST";
            http.ContentType = contentType;
            http.Headers["Authorization"] = "TC3-HMAC-SHA256 Credential=" + credential.SecretId + "/" + scope + ", SignedHeaders=content-type;host, Signature=" + signature;
            http.Headers["X-TC-Action"] = action;
            http.Headers["X-TC-Timestamp"] = timestamp.ToString();
            http.Headers["X-TC-Version"] = version;
            http.Headers["X-TC-Region"] = region;
            if (!string.IsNullOrEmpty(credential.Token))
            {
                http.Headers["X-TC-Token"] = credential.Token;
            }
            byte[] body = Encoding.UTF8.GetBytes(payload);
            using (Stream s = http.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            string answer;
            using (var response = http.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                answer = reader.ReadToEnd();
            }
            JObject result = (JObject)JObject.Parse(answer)["Response"];
            // A plain Exception joining Code and Message is thrown here, and HTTP or network
            // failures escape from GetResponse as WebException. The SDK wraps both in
            // TencentCloudSDKException, which also carries the RequestId, so handlers that catch
            // only that type miss these errors.
            if (result["Error"] != null)
            {
                throw new Exception(result["Error"]["Code"] + " : " + result["Error"]["Message"]);
            }
            return result.ToObject<T>();
        }

        private static string Sha256Hex(string s)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
            }
        }

        private static byte[] Hmac(byte[] key, string msg)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(msg));
            }
        }
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        public string Endpoint { get; set; }
    }

    public class ClientProfile
    {
        public HttpProfile HttpProfile { get; set; }
    }
}
