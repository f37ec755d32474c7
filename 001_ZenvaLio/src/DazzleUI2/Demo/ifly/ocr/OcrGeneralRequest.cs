/*
 * Sends one image to the general OCR web API as a form-encoded POST and returns the raw JSON reply
 * text. Authentication travels in headers: the app id, the current Unix time in seconds, base64
 * request parameters, and an MD5 checksum over key, time and parameters. Turning the reply into
 * text is left to IFlyOcrUtil.parse.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using ZenvaLio.util;

namespace DazzleUI2.Demo.ifly.ocr
{
    /// <summary>
    /// 讯飞通用文字识别（webapi，请求头鉴权）
    /// </summary>
    class OcrGeneralRequest
    {
        private const string URL = "https://webapi.xfyun.cn/v1/service/v1/ocr/general";
        private const string APPID = "YOUR_APPID";
        private const string API_KEY = "YOUR_API_KEY";

        /// <summary>
        /// 上传图片，返回讯飞的json应答
        /// </summary>
        /// <param name="image">jpg图片</param>
        /// <returns></returns>
        public static string Headers(byte[] image)
        {
            // Whole seconds since 1970-01-01 UTC as a decimal string; this exact string goes into
            // both X-CurTime and the checksum.
            string curTime = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            string param = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"language\":\"cn|en\",\"location\":\"false\"}"));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            request.Headers.Add("X-Appid", APPID);
            request.Headers.Add("X-CurTime", curTime);
            request.Headers.Add("X-Param", param);
            // The checksum is MD5 of key, time and base64 parameters joined in that order, so it
            // must be recomputed whenever any of those header values changes.
            request.Headers.Add("X-CheckSum", EncryptUtil.MD5(API_KEY + curTime + param));
            // The image is base64-encoded first and then URL-encoded, because base64 '+', '/' and
            // '=' have special meaning in form data.
            byte[] body = Encoding.UTF8.GetBytes("image=" + System.Web.HttpUtility.UrlEncode(Convert.ToBase64String(image)));
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            // GetResponse throws WebException on an HTTP error status, so this method returns text
            // only for successful replies.
            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
