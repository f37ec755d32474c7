// 替代 Aliyun.OSS（aliyun-oss-csharp-sdk，本地源不提供）：只含 Aliyun.OSS.Samples 的 GetObjectSample、PutObjectSample 调用的成员。
// 按 OSS 的 V1 签名（HMAC-SHA1）组装并发送 HEAD/GET/PUT 请求。
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Aliyun.OSS.Common;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public string ErrorCode { get; private set; }
        public string RequestId { get; private set; }

        public OssException(string errorCode, string message, string requestId) : base(message)
        {
            ErrorCode = errorCode;
            RequestId = requestId;
        }
    }
}

namespace Aliyun.OSS
{
    public class PutObjectResult
    {
        public string ETag { get; set; }
    }

    public class OssObject : IDisposable
    {
        internal WebResponse Response { get; set; }

        public Stream Content { get; internal set; }

        public void Dispose()
        {
            Response.Dispose();
        }
    }

    public class OssClient
    {
        private readonly Uri endpoint;
        private readonly string accessKeyId;
        private readonly string accessKeySecret;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            this.endpoint = new Uri(endpoint.Contains("://") ? endpoint : "https://" + endpoint);
            this.accessKeyId = accessKeyId;
            this.accessKeySecret = accessKeySecret;
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            using (HttpWebResponse response = Send("HEAD", bucketName, key, null))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }
                ThrowIfError(response);
                return true;
            }
        }

        public OssObject GetObject(string bucketName, string key)
        {
            HttpWebResponse response = Send("GET", bucketName, key, null);
            ThrowIfError(response);
            return new OssObject { Response = response, Content = response.GetResponseStream() };
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            using (HttpWebResponse response = Send("PUT", bucketName, key, fileToUpload))
            {
                ThrowIfError(response);
                return new PutObjectResult { ETag = response.Headers["ETag"] };
            }
        }

        private HttpWebResponse Send(string method, string bucketName, string key, string fileToUpload)
        {
            string contentType = "";
            if (fileToUpload != null)
            {
                contentType = Path.GetExtension(fileToUpload).ToLower() == ".mp3" ? "audio/mpeg" : "application/octet-stream";
            }
            DateTime now = DateTime.UtcNow;
            string stringToSign = method + "\n\n" + contentType + "\n" + now.ToString("r") + "\n/" + bucketName + "/" + key;
            string signature;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(accessKeySecret)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }
            string path = string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
            var request = (HttpWebRequest)WebRequest.Create(endpoint.Scheme + "://" + bucketName + "." + endpoint.Authority + "/" + path);
            request.Method = method;
            request.Date = now;
            request.Headers["Authorization"] = "OSS " + accessKeyId + ":" + signature;
            try
            {
                if (fileToUpload != null)
                {
                    request.ContentType = contentType;
                    using (FileStream file = File.OpenRead(fileToUpload))
                    {
                        request.ContentLength = file.Length;
                        using (Stream body = request.GetRequestStream())
                        {
                            file.CopyTo(body);
                        }
                    }
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        /// <summary>
        /// 非 2xx 应答按 OSS 的 XML 错误正文抛出 OssException。
        /// </summary>
        private static void ThrowIfError(HttpWebResponse response)
        {
            if ((int)response.StatusCode < 300)
            {
                return;
            }
            string code = ((int)response.StatusCode).ToString(), message = response.StatusDescription, requestId = response.Headers["x-oss-request-id"];
            try
            {
                XElement error = XDocument.Load(response.GetResponseStream()).Root;
                code = (string)error.Element("Code") ?? code;
                message = (string)error.Element("Message") ?? message;
            }
            catch (Exception)
            {
                // HEAD 等应答没有正文
            }
            response.Dispose();
            throw new OssException(code, message, requestId);
        }
    }
}
