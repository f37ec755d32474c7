/*
 * Posts one log line to an Alibaba Cloud Log Service logstore through its web-tracking path. The
 * constants are the logstore names that callers pass in.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace elteNia.log
{
    /// <summary>
    /// 阿里云日志服务（WebTracking）：把一条日志写入对应的 logstore，失败不影响业务
    /// </summary>
    class AlibabaLog
    {
        public const string Login = "login";
        public const string Baidu = "baidu";
        public const string Pyg = "pyg";
        public const string X = "x";
        public const string Speech = "speech";
        public const string Ali = "ali";
        public const string T = "tencent";
        public const string Base = "base";
        public const string My = "my";
        public const string Sogou = "sogou";
        public const string HW = "huawei";
        public const string IFly = "ifly";

        private static string project = "YOUR_LOG_PROJECT";
        private static string endpoint = "cn-shanghai.log.aliyuncs.com";

        public static void PutData(string logStore, string data, string topic)
        {
            try
            {
                // Builds {"__topic__":topic,"__logs__":[{"data":data}]}, so the data string is the
                // only field of a single log entry.
                string body = new JObject {
                    { "__topic__", topic },
                    { "__logs__", new JArray { new JObject { { "data", data } } } }
                }.ToString();
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("Content-Type", "application/json");
                    client.Headers.Add("x-log-apiversion", "0.6.0");
                    // This is a byte count, not a character count: each Chinese character in the
                    // body counts as three UTF-8 bytes.
                    client.Headers.Add("x-log-bodyrawsize", Encoding.UTF8.GetByteCount(body).ToString());
                    // The host is the project name put in front of the endpoint, and the logstore
                    // name goes in the path.
                    client.UploadString($"http://{project}.{endpoint}/logstores/{logStore}/track", body);
                }
            }
            catch (Exception e)
            {
                // Every failure ends here, so logging never throws into the caller.
                Console.WriteLine(e.Message);
            }
        }
    }
}
