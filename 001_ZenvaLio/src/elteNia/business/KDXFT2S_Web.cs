/*
 * Turns one text part into an audio file by one of two routes: a WebSocket text-to-speech session
 * whose streamed PCM frames are written into a 16 kHz mono WAV, or HTTP calls through ApiUtil
 * chosen by the voice name's prefix. WebTTSWS puts its parameters, text, target file, socket,
 * writer and semaphore in static fields, starts the connection and then blocks until a handler
 * releases the semaphore. The Opened handler sends the request, MessageReceived appends audio, and
 * Closed or Error tears down the writer and unblocks the caller. Because all of that state is
 * static, one WebTTSWS call has to finish before the next one begins. T2S posts to one server path
 * per voice family, and the x_/x2_ family is fetched later by request id with polling.
 */
using Aliyun.OSS.Samples;
using ZenvaLio.util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NAudio.Wave;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using ValueType = System.ValueType;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;
using WebSocket4Net;
using elteNia.api;
using elteNia.model;
using elteNia.util;

namespace elteNia.business
{
    class KDXFT2S_Web
    {
        /// <summary>
        /// Shared between WebTTSWS and the socket event handlers; the handlers read these fields
        /// because their event arguments carry only the socket message.
        /// </summary>
        private static WebSocket websocket;
        /// <summary>
        /// Created with count 0 and maximum 1, so WaitOne in WebTTSWS blocks until a handler calls
        /// Release.
        /// </summary>
        private static Semaphore semaphore;
        private static KDXFText2SoundParamter kDXFText2SoundParamter;
        private static string fileName_;
        private static string ptext_;
        /// <summary>
        /// Created on the first audio frame and set back to null on close or error, so the next
        /// synthesis opens a new file.
        /// </summary>
        private static WaveFileWriter writer;
        public static void WebTTSWS(KDXFText2SoundParamter paramter, Part part, string fileName)
        {
            try
            {
                // A new semaphore is made for each call; Closed and Error release it and then null
                // it, so only the first of those two events unblocks the caller.
                semaphore = new Semaphore(0, 1);
                string url = "wss://tts-api.xfyun.cn/v2/tts";
                if (part.param != null)
                {
                    // Per-part parameters take precedence over the shared ones.
                    kDXFText2SoundParamter = part.param;
                }
                else
                {
                    kDXFText2SoundParamter = paramter;
                }
                ptext_ = part.Text;
                fileName_ = fileName;
                string APISecret = Config.iFly_tts_APISecret;
                string APIKey = Config.iFly_tts_APIKey;
                // Key and secret from the chosen parameters override the configured ones, the same
                // parameters whose app id goes into the request frame.
                if (kDXFText2SoundParamter.ServerKeyAndSecret != null)
                {
                    APISecret = kDXFText2SoundParamter.ServerKeyAndSecret.secretKey;
                    APIKey = kDXFText2SoundParamter.ServerKeyAndSecret.appKey;
                }
                string host = "tts-api.xfyun.cn";
                // The socket connects to this signed URL, which is built from the key pair chosen
                // above.
                string URL = IFlyAuth.getAuthUrl(url, APISecret, APIKey, host);
                websocket = new WebSocket(URL,subProtocol: "");
                websocket.Opened += new EventHandler(Websocket_Opened);
                websocket.Error += new EventHandler<ErrorEventArgs>(Websocket_Error);
                websocket.Closed += new EventHandler(Websocket_Closed);
                websocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(Websocket_MessageReceived);
                // The request frame is not sent here but from Websocket_Opened, once the
                // connection is up.
                websocket.Open();

                // Blocks the calling thread until a non-zero result code, Closed or Error releases
                // the semaphore. By then the WAV file is either complete or was never written, so
                // callers learn the outcome only from the file, for example with IsRightFile.
                semaphore.WaitOne();
            }
            catch (Exception e)
            {
            }
        }

        private static void Websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                JObject result = JObject.Parse(e.Message);
                string code = result.GetValue("code").ToString();
                string sid = result.GetValue("sid").ToString();
                string message = result.GetValue("message").ToString();
                // Any code other than "0" is a service error: the semaphore is released so
                // WebTTSWS returns, and whatever audio was already written stays in the file.
                if (!"0".Equals(code))
                {
                    semaphore.Release();
                    return;
                }
                JObject data = JObject.Parse(result.GetValue("data").ToString());
                // Each frame carries a slice of base64-encoded raw PCM (the request asks for aue
                // raw), and the slices are appended in arrival order.
                byte[] audio = Convert.FromBase64String(data.GetValue("audio").ToString());

                if (writer == null)
                {
                    // The WAV header is written from this format (16 kHz, 16-bit, mono), not read
                    // from the data, so it has to match the raw audio that arrives.
                    writer = new WaveFileWriter(fileName_, new WaveFormat(16000, 16, 1));
                }
                writer.Write(audio, 0, audio.Length);
                writer.Flush();
                string status = data.GetValue("status").ToString();
                // Status 2 marks the last frame. Closing the socket fires Websocket_Closed, which
                // disposes the writer, nulls it and releases the caller.
                if ("2".Equals(status))
                {
                    websocket.Close();
                    writer.Close();
                }
            }
            catch (Exception ee)
            {
            }
        }

        private static void Websocket_Closed(object sender, EventArgs e)
        {
            try
            {
                // Also runs after a normal close through status 2, when the writer was already
                // closed; nulling it makes the next WebTTSWS start a fresh file.
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                // Release happens at most once per call here, because the field is nulled right
                // after it.
                if (semaphore != null)
                {
                    semaphore.Release();
                    semaphore = null;
                }
            }
            catch (Exception ee)
            {
            }
        }

        /// <summary>
        /// Same cleanup as Websocket_Closed, so a failed connection also unblocks WebTTSWS.
        /// </summary>
        private static void Websocket_Error(object sender, ErrorEventArgs e)
        {
            try
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                if (semaphore != null)
                {
                    semaphore.Release();
                    semaphore = null;
                }
            }
            catch (Exception ee)
            {
            }
        }

        private static void Websocket_Opened(object sender, EventArgs e)
        {
            try
            {
                JObject frame = new JObject();
                JObject business = new JObject();
                JObject common = new JObject();
                JObject data = new JObject();
                string appId = Config.iFly_tts_APPID;

                // The app id comes from the same parameter set as the key pair used to sign the
                // URL.
                if (kDXFText2SoundParamter.ServerKeyAndSecret != null)
                {
                    appId = kDXFText2SoundParamter.ServerKeyAndSecret.appId;
                }
                // Strips the WebTTSWS_ prefix so the service receives the bare voice name; for
                // example, WebTTSWS_abc becomes abc.
                string vcn = kDXFText2SoundParamter.Voice_name.Replace("WebTTSWS_", "");
                common.Add("app_id", appId);
                // raw asks for headerless PCM, which the writer in Websocket_MessageReceived wraps
                // in a WAV header.
                business.Add("aue", "raw");
                business.Add("tte", "UTF8");
                business.Add("ent", "intp65");
                business.Add("vcn", vcn);
                business.Add("pitch", kDXFText2SoundParamter.Pitch);
                business.Add("speed", kDXFText2SoundParamter.Speed);

                string text = ptext_;
                // Pause markers are converted first; otherwise the general rule on the next line
                // would turn (p500) into [=p500]. The remaining parentheses become inline tags, so
                // a(b) becomes a[=b].
                text = text.Replace("(p1000)", "[p1000]").Replace("(p500)", "[p500]");
                text = text.Replace("(", "[=").Replace(")", "]");
                // Status 2 sends the whole text in this single frame and marks it as the final
                // one.
                data.Add("status", 2);
                try
                {
                    data.Add("text", Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
                }
                catch (Exception ee)
                {
                    Console.WriteLine(ee.Message);
                }
                frame.Add("common", common);
                frame.Add("business", business);
                frame.Add("data", data);
                websocket.Send(frame.ToString());
            }
            catch (Exception ee)
            {
            }
        }

        public static void T2S(KDXFText2SoundParamter paramter, Part part, string fileName)
        {
            // CR and LF are each replaced separately, so a CRLF pair yields two marks.
            string text = Regex.Replace(part.Text, @"[\r\n]", "。");

            string path = string.Empty;
            // The voice-name prefix selects the server path.
            if (paramter.Voice_name.StartsWith("base_"))
            {
                path = "/xfDub/ttsBase";
            }
            else if (paramter.Voice_name.StartsWith("my_"))
            {
                path = "/xfDub/ttsMy";
                // The my_ family gets [n2] at the start and [n1] after two fixed words; these
                // bracket tags reach the server inside the text.
                text = "[n2]" + text;
                text = text.Replace("电话", "电话[n1]").Replace("热线", "热线[n1]");
            }
            else if (paramter.Voice_name.StartsWith("x_")||paramter.Voice_name.StartsWith("x2_"))
            {
                // x_ and x2_ voices take a two-step route and return here, without the shared
                // request below.
                T2S_X(paramter, part, fileName);
                return;
            }
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("text", text.Trim());
            dict.Add("speed", paramter.Speed.ToString());
            dict.Add("volume", paramter.Volume.ToString());
            dict.Add("pitch", paramter.Pitch.ToString());
            dict.Add("voiceName", paramter.Voice_name);
            // Every request carries the registration code from the user settings.
            dict.Add("registerCode", Properties.Settings.Default.RegisterCode);

            ApiUtil.postAndDownload(path, dict, fileName);
        }


        private static void T2S_X(KDXFText2SoundParamter paramter, Part part, string fileName)
        {
            string path = "/xfDub/tts2.0";
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string text = Regex.Replace(part.Text, @"[\r\n]", "。");
            dict.Add("text", text.Trim());
            dict.Add("speed", paramter.Speed.ToString());
            dict.Add("volume", paramter.Volume.ToString());
            dict.Add("pitch", paramter.Pitch.ToString());
            dict.Add("voiceName", paramter.Voice_name);
            dict.Add("registerCode", Properties.Settings.Default.RegisterCode);
            // The post returns a request id rather than audio; the file is fetched by that id
            // afterwards.
            string reqId = ApiUtil.post(path, dict);
            DownLoadFile_T2S_X(reqId, fileName);
        }
        private static void DownLoadFile_T2S_X(string reqId, string fileName)
        {
            string urlDownload = "/xfDub/tts_download";
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("reqId", reqId);
            // The first download happens after 5 s. The loop then retries up to 10 more times at 5
            // s intervals while the file is missing or at most 100 bytes, so about 55 s can pass
            // before the ApiUtil fallback.
            Thread.Sleep(5000);
            string realUrl = "http://203.0.113.10:8080/xfDub/tts_download?reqId="+reqId;
            OperateHttpWeb.HttpDownload(realUrl, fileName);
            for (int i = 0; !IsRightFile(fileName) && i < 10; i++)
            {
                Thread.Sleep(5000);
                OperateHttpWeb.HttpDownload(realUrl, fileName);
            }
            if (!IsRightFile(fileName))
            {
                ApiUtil.postAndDownload(urlDownload, dict, fileName);
            }
        }
        /// <summary>
        /// A file counts as valid when it exists and is over 100 bytes; a path that FileInfo
        /// rejects gives false.
        /// </summary>
        public static Boolean IsRightFile(string fileName)
        {
            FileInfo fi = null;
            try
            {
                fi = new FileInfo(fileName);
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.Message);
            }
            return (fi != null && fi.Exists && fi.Length > 100);
        }
        private static Dictionary<string, string> getSynthParamter(KDXFText2SoundParamter paramter)
        {
            //x-slow  vslow slow medium fast vfast x-fast合成速度通过该参数选择
            string speed = "medium";
            // Speed maps to a label in bands of 20: up to 20 is x-slow, 21–40 slow, 41–60 medium,
            // 61–80 fast and above 80 x-fast; for example, 55 gives medium.
            if (paramter.Speed <= 20)
            {
                speed = "x-slow";
            }
            else if (paramter.Speed > 20 && paramter.Speed <= 40)
            {
                speed = "slow";
            }
            else if (paramter.Speed > 40 & paramter.Speed <= 60)
            {
                speed = "medium";
            }
            else if (paramter.Speed > 60 && paramter.Speed <= 80)
            {
                speed = "fast";
            }
            else if (paramter.Speed > 80)
            {
                speed = "x-fast";
            }
            // Volume is divided by 10 before it is sent as vol, and the text comes from
            // paramter.Ptext rather than from a Part.
            return new Dictionary<string, string>() { {"vcn",paramter.Voice_name},{ "vol",(paramter.Volume/10).ToString()},{ "spd",speed},{ "text_put",paramter.Ptext},{ "text_type","cn"} };
        }

        private static void downLoadMediaFile(String downUrl, String fileName)
        {
            WebClient webclient = new WebClient();
            webclient.DownloadFile(downUrl, fileName);
        }
        /// <summary>
        /// Builds a multipart form body in memory, one part per dictionary entry, so ContentLength
        /// can be set before the request stream is opened. It returns the response body, read as
        /// UTF-8.
        /// </summary>
        private static string HttpPostData(string url, int timeOut, Dictionary<string, string> stringDict)
        {
            string responseContent;
            var memStream = new MemoryStream();
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            // The boundary is built from the current tick count in hex, so it differs between
            // calls.
            var boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
            var beginBoundary = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            //最后的结束符
            var endBoundary = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");

            webRequest.Method = "POST";
            webRequest.Timeout = timeOut;
            webRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            webRequest.KeepAlive = true;
            webRequest.AllowAutoRedirect = true;
            webRequest.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/52.0.2743.116 Safari/537.36";
            webRequest.Host = "www.xfyun.cn";

            //文本
            var stringKeyHeader = "\r\n--" + boundary +
                                   "\r\nContent-Disposition: form-data; name=\"{0}\"" +
                                   "\r\n\r\n{1}\r\n";

            // Each entry becomes a CRLF, the boundary line, a Content-Disposition header naming
            // the key, a blank line and then the value.
            foreach (byte[] formitembytes in from string key in stringDict.Keys select string.Format(stringKeyHeader, key, stringDict[key]) into formitem select Encoding.UTF8.GetBytes(formitem))
            {
                memStream.Write(formitembytes, 0, formitembytes.Length);
            }

            //写入最后的结束边界符
            memStream.Write(endBoundary, 0, endBoundary.Length);

            // This has to be set before GetRequestStream, which is why the body is buffered first.
            webRequest.ContentLength = memStream.Length;

            var requestStream = webRequest.GetRequestStream();

            memStream.Position = 0;
            var tempBuffer = new byte[memStream.Length];
            memStream.Read(tempBuffer, 0, tempBuffer.Length);
            memStream.Close();

            requestStream.Write(tempBuffer, 0, tempBuffer.Length);
            requestStream.Close();

            var httpWebResponse = (HttpWebResponse)webRequest.GetResponse();

            using (var httpStreamReader = new StreamReader(httpWebResponse.GetResponseStream(),
                Encoding.GetEncoding("utf-8")))
            {
                responseContent = httpStreamReader.ReadToEnd();
            }

            httpWebResponse.Close();
            webRequest.Abort();

            return responseContent;
        }
    }
}
