// 替代 Aliyun.OSS（aliyun-oss-csharp-sdk，本地源不提供）：只含 Aliyun.OSS.Samples 的 GetObjectSample、PutObjectSample 调用的成员。
// 按 OSS 的 V1 签名（HMAC-SHA1）组装并发送 HEAD/GET/PUT 请求；失败的应答以 WebException 交给调用方。
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Aliyun.OSS
{
    public class OssObject : IDisposable
    {
        public Stream Content { get; internal set; }

        public void Dispose()
        {
            Content.Dispose();
        }
    }

    public class OssClient
    {
        private readonly string endpoint;
        private readonly string accessKeyId;
        private readonly string accessKeySecret;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            this.endpoint = endpoint;
            this.accessKeyId = accessKeyId;
            this.accessKeySecret = accessKeySecret;
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            try
            {
                Send("HEAD", bucketName, key, null).Dispose();
                return true;
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public OssObject GetObject(string bucketName, string key)
        {
            return new OssObject { Content = Send("GET", bucketName, key, null).GetResponseStream() };
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            Send("PUT", bucketName, key, fileToUpload).Dispose();
        }

        private WebResponse Send(string method, string bucketName, string key, string fileToUpload)
        {
            // 程序只上传 MP3
            string contentType = fileToUpload != null ? "audio/mpeg" : "";
            DateTime now = DateTime.UtcNow;
            string stringToSign = method + "\n\n" + contentType + "\n" + now.ToString("r") + "\n/" + bucketName + "/" + key;
            string signature;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(accessKeySecret)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }
            string path = string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
            var request = (HttpWebRequest)WebRequest.Create("https://" + bucketName + "." + endpoint + "/" + path);
            request.Method = method;
            request.Date = now;
            request.Headers["Authorization"] = "OSS " + accessKeyId + ":" + signature;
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
            // Failures come out as WebException, where the SDK throws OssException.
            return request.GetResponse();
        }
    }
}
