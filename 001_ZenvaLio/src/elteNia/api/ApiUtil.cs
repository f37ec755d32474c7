/*
 * Wraps signed calls through the Aliyun API gateway SDK in four static methods: POST or GET, each
 * either returning the body as text or streaming it into a file. Every method picks the host the
 * same way, using the default unless isUseLocal is true and the configured ApplicationServerUrl is
 * not blank. Each builds the same demo headers and the list of headers to sign, then hands appKey
 * and appSecret to HttpUtil for signing. The GET variants add a time query to the caller's
 * dictionary and turn every exception into an empty string, while the POST variants let exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using elteNia.model;

namespace elteNia.api
{
    public class ApiUtil
    {
        /// <summary>
        /// These two constants are passed to HttpUtil on every call to sign the request.
        /// </summary>
        const String appKey = "YOUR_APP_KEY";
        const String appSecret = "YOUR_APP_SECRET";

        /// <summary>
        /// Copies the response body into filePath, creating or overwriting the file, and returns
        /// that path; errors are not caught here.
        /// </summary>
        public static string postAndDownload(string path, Dictionary<String, String> bodys, String filePath, bool isUseLocal = false)
        {
            String host = "http://api-host.example";
            if (isUseLocal && !String.IsNullOrWhiteSpace(App.GetAppConfig().ApplicationServerUrl))
            {
                host = App.GetAppConfig().ApplicationServerUrl;
            }

            Dictionary<String, String> headers = new Dictionary<String, String>();
            Dictionary<String, String> querys = new Dictionary<String, String>();
            List<String> signHeaderPrefixList = new List<String>();

            headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=utf-8");
            headers.Add("Accept", "application/json; charset=utf-8");
            // Header values go through the SDK's Utf8ToIso88591 conversion before they are added.
            headers.Add("b-header2", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue1"));
            headers.Add("a-header1", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));
            querys.Add("b-query2", "queryvalue2");
            querys.Add("a-query1", "queryvalue1");
            // Names the headers included in the gateway signature: X-Ca-Timestamp and the two
            // custom headers.
            signHeaderPrefixList.Add("X-Ca-Timestamp");
            signHeaderPrefixList.Add("a-header1");
            signHeaderPrefixList.Add("b-header2");

            //调用服务端
            string result = string.Empty;
            // 30 * 1000 gives a timeout of 30000 ms, that is 30 seconds; the using block disposes
            // the response after the copy.
            using (HttpWebResponse response = aliyun_api_gateway_sdk.Util.HttpUtil.HttpPost(host, path, appKey, appSecret, 30 * 1000, headers, querys, bodys, signHeaderPrefixList))
            {
                Stream resStream = response.GetResponseStream();
                Stream fileStream = new FileStream(filePath, FileMode.Create);
                // Copies in 1 KB chunks, writing exactly the count each Read returns. A 2500-byte
                // body, for example, may arrive as 1024, 1024 and 452 bytes, and the loop ends
                // when Read returns 0.
                byte[] bytArr = new byte[1024];//读取大小为1KB
                int size = resStream.Read(bytArr, 0, bytArr.Length);
                while (size > 0)//循环读取流直到结束
                {
                    fileStream.Write(bytArr, 0, size);//将bytArr写入文件流
                    size = resStream.Read(bytArr, 0, bytArr.Length);
                }
                fileStream.Close();
                resStream.Close();

                return filePath;
            }
        }

            /// <summary>
            /// Sends bodys as a form-encoded POST and returns the whole response decoded as UTF-8;
            /// errors propagate.
            /// </summary>
            public static string post(string path, Dictionary<String, String> bodys, bool isUseLocal = false)
        {
            String host = "http://api-host.example";
            if (isUseLocal && !String.IsNullOrWhiteSpace(App.GetAppConfig().ApplicationServerUrl))
            {
                host = App.GetAppConfig().ApplicationServerUrl;
            }

            Dictionary<String, String> headers = new Dictionary<String, String>();
            Dictionary<String, String> querys = new Dictionary<String, String>();
            List<String> signHeaderPrefixList = new List<String>();

            headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=utf-8");
            headers.Add("Accept", "application/json; charset=utf-8");
            headers.Add("b-header2", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue1"));
            headers.Add("a-header1", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));
            querys.Add("b-query2", "queryvalue2");
            querys.Add("a-query1", "queryvalue1");
            signHeaderPrefixList.Add("X-Ca-Timestamp");
            signHeaderPrefixList.Add("a-header1");
            signHeaderPrefixList.Add("b-header2");

            //调用服务端
            string result = string.Empty;
            using (HttpWebResponse response = aliyun_api_gateway_sdk.Util.HttpUtil.HttpPost(host, path, appKey, appSecret, 30 * 1000, headers, querys, bodys, signHeaderPrefixList))
            {
                Stream resStream = response.GetResponseStream();
                //获取正文
                StreamReader reader = new StreamReader(resStream, Encoding.GetEncoding("utf-8"));
                result = reader.ReadToEnd();
                reader.Close();
                resStream.Flush();
                resStream.Close();
            }

            return result;
        }

        /// <summary>
        /// Sends a signed GET and returns the UTF-8 body, or String.Empty on any exception.
        /// </summary>
        public static string get(string path, Dictionary<String, String> querys, bool isUseLocal = false)
        {
            try
            {
                String host = "http://api-host.example";
                if (isUseLocal && !String.IsNullOrWhiteSpace(App.GetAppConfig().ApplicationServerUrl))
                {
                    host = App.GetAppConfig().ApplicationServerUrl;
                }

                Dictionary<String, String> headers = new Dictionary<String, String>();
                List<String> signHeaderPrefixList = new List<String>();

                headers.Add("Content-Type", "application/text; charset=utf-8");
                headers.Add("Accept", "application/text; charset=utf-8");
                headers.Add("b-header2", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue1"));
                headers.Add("a-header1", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));
                // Adds to the caller's dictionary. A null dictionary, or one that already holds
                // dt, such as one reused from an earlier call, throws here, and the catch below
                // turns that into an empty result. The value is the current short time, which
                // changes once a minute.
                querys.Add("dt", DateTime.Now.ToShortTimeString());
                signHeaderPrefixList.Add("X-Ca-Timestamp");
                signHeaderPrefixList.Add("a-header1");
                signHeaderPrefixList.Add("b-header2");

                //调用服务端
                string result = string.Empty;
                using (HttpWebResponse response = aliyun_api_gateway_sdk.Util.HttpUtil.HttpGet(host, path, appKey, appSecret, 30 * 1000, headers, querys, signHeaderPrefixList))
                {
                    Stream resStream = response.GetResponseStream();
                    //获取正文
                    StreamReader reader = new StreamReader(resStream, Encoding.GetEncoding("utf-8"));
                    result = reader.ReadToEnd();
                    reader.Close();
                    resStream.Flush();
                    resStream.Close();
                }

                return result;
            }
            catch (Exception)
            {
            }
            // An empty string can mean either a failure or an empty body; callers cannot tell
            // these apart.
            return String.Empty;
        }

        /// <summary>
        /// Streams a signed GET response into filePath and returns the path, or String.Empty on any
        /// exception. A failure after the file is opened can leave a partly written file behind.
        /// </summary>
        public static string getAndDownload(string path, Dictionary<String, String> querys, String filePath, bool isUseLocal = false)
        {
            try
            {
                String host = "http://api-host.example";
                if (isUseLocal && !String.IsNullOrWhiteSpace(App.GetAppConfig().ApplicationServerUrl))
                {
                    host = App.GetAppConfig().ApplicationServerUrl;
                }

                Dictionary<String, String> headers = new Dictionary<String, String>();
                List<String> signHeaderPrefixList = new List<String>();

                headers.Add("Content-Type", "application/text; charset=utf-8");
                headers.Add("Accept", "application/text; charset=utf-8");
                headers.Add("b-header2", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue1"));
                headers.Add("a-header1", aliyun_api_gateway_sdk.Util.MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));
                // Like get, this mutates querys, so reusing the same dictionary makes this Add
                // throw, and the call returns empty.
                querys.Add("dt", DateTime.Now.ToShortTimeString());
                signHeaderPrefixList.Add("X-Ca-Timestamp");
                signHeaderPrefixList.Add("a-header1");
                signHeaderPrefixList.Add("b-header2");

                //调用服务端
                string result = string.Empty;
                using (HttpWebResponse response = aliyun_api_gateway_sdk.Util.HttpUtil.HttpGet(host, path, appKey, appSecret, 30 * 1000, headers, querys, signHeaderPrefixList))
                {
                    Stream resStream = response.GetResponseStream();
                    Stream fileStream = new FileStream(filePath, FileMode.Create);
                    byte[] bytArr = new byte[1024];//读取大小为1KB
                    int size = resStream.Read(bytArr, 0, bytArr.Length);
                    while (size > 0)//循环读取流直到结束
                    {
                        fileStream.Write(bytArr, 0, size);//将bytArr写入文件流
                        size = resStream.Read(bytArr, 0, bytArr.Length);
                    }
                    fileStream.Close();
                    resStream.Close();

                    return filePath;
                }
            }
            catch (Exception)
            {
            }
            return String.Empty;
        }
    }
}
