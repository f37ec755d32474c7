// 替代 Aliyun.Acs.Core（aliyun-net-sdk-core，本地源不提供）：只含 dub/ali/SpeechSynthesizerRESTFull 调用的成员。
// 按阿里云 RPC 签名（HMAC-SHA1，SignatureVersion 1.0）组装并发送请求，返回应答正文。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }
        string AccessKeyId { get; }
        string AccessKeySecret { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        public string RegionId { get; private set; }
        public string AccessKeyId { get; private set; }
        public string AccessKeySecret { get; private set; }

        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            return new DefaultProfile { RegionId = regionId, AccessKeyId = accessKeyId, AccessKeySecret = secret };
        }
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
        public ClientException(string errorCode, string errorMessage) : base(errorCode + " : " + errorMessage)
        {
        }
    }
}

namespace Aliyun.Acs.Core
{
    /// <summary>
    /// RPC 风格的通用请求。
    /// </summary>
    public class CommonRequest
    {
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }
    }

    public class CommonResponse
    {
        public string Data { get; set; }
    }

    public class DefaultAcsClient
    {
        private readonly IClientProfile profile;

        public DefaultAcsClient(IClientProfile profile)
        {
            this.profile = profile;
        }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            // Only these fixed parameters are signed and sent. The SDK's CommonRequest can also
            // carry query and body parameters added by the caller, which this request type cannot
            // hold.
            var query = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["Format"] = "JSON",
                ["Version"] = request.Version,
                ["Action"] = request.Action,
                ["RegionId"] = profile.RegionId,
                ["AccessKeyId"] = profile.AccessKeyId,
                ["SignatureMethod"] = "HMAC-SHA1",
                ["SignatureVersion"] = "1.0",
                ["SignatureNonce"] = Guid.NewGuid().ToString(),
                ["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")
            };
            string canonical = string.Join("&", query.Select(kv => Encode(kv.Key) + "=" + Encode(kv.Value)));
            string stringToSign = "GET&" + Encode("/") + "&" + Encode(canonical);
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(profile.AccessKeySecret + "&")))
            {
                canonical += "&Signature=" + Encode(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign))));
            }

            string body;
            try
            {
                using (WebResponse response = WebRequest.Create("https://" + request.Domain + "/?" + canonical).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
            }
            catch (WebException e)
            {
                // 错误应答（正文是带 Code、Message 的 JSON）和连不上服务器都以 ClientException 交给调用方
                string message = e.Message;
                if (e.Response != null)
                {
                    using (var reader = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        message = reader.ReadToEnd();
                    }
                }
                // The error code given here is the WebException status, such as ProtocolError, and
                // the body's own Code stays inside the message text. The SDK's client instead
                // throws a ServerException that carries that Code.
                throw new ClientException(e.Status.ToString(), message);
            }
            return new CommonResponse { Data = body };
        }

        /// <summary>
        /// RFC 3986 百分号编码（大写十六进制），阿里云签名所要求的形式。
        /// </summary>
        private static string Encode(string value)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
