/*
 * Obtains an NLS access token from Alibaba Cloud and uses it to turn text into speech over REST,
 * saving the audio to a local file. The constructor takes appKey and token from a
 * ServerKeyAndSecret when one is given. When no usable token is supplied, it asks AcsUtil, which
 * signs a CreateToken request and reads the token Id out of the JSON response. Synthesis fixes the
 * format and sample rate and passes everything to processPOSTRequest. That method posts a JSON
 * body and writes the file only when the response is audio; otherwise it logs the status and body
 * to the console.
 */
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using elteNia.model;

namespace dub.ali
{
    class AcsUtil
    {
        /// <summary>
        /// Returns the token Id, or an empty string when either caught exception type is thrown;
        /// those are only printed, and any other exception reaches the caller.
        /// </summary>
        public static string GenerateToken(ServerKeyAndSecret serverKeyAndSecret)
        {
            string token = string.Empty;
            // The profile starts from placeholder credentials and is rebuilt from appId and
            // secretKey whenever an argument is given.
            IClientProfile profile = DefaultProfile.GetProfile("cn-shanghai", "YOUR_ACCESS_KEY_ID", "YOUR_ACCESS_KEY_SECRET");
            if (serverKeyAndSecret != null) {
                profile = DefaultProfile.GetProfile("cn-shanghai", serverKeyAndSecret.appId, serverKeyAndSecret.secretKey);
            }
            DefaultAcsClient client = new DefaultAcsClient(profile);
            
            try
            {
                CommonRequest request = new CommonRequest();
                request.Domain = "nls-meta.cn-shanghai.aliyuncs.com";
                request.Version = "2019-02-28";
                request.Action = "CreateToken";
                CommonResponse response = client.GetCommonResponse(request);
                // response.Data is deserialized into CommonResponseData, whose property names must
                // match the JSON keys, and the Id is read from its nested Token.
                token = JsonConvert.DeserializeObject<CommonResponseData>(response.Data).Token.Id;
            }
            catch (System.Runtime.Remoting.ServerException e)
            {
                System.Console.WriteLine(e.ToString());
            }
            catch (ClientException e)
            {
                System.Console.WriteLine(e.ToString());
            }
            return token;
        }
    }

    /// <summary>
    /// Mirrors the JSON shape of the CreateToken response for Json.NET deserialization.
    /// </summary>
    class CommonResponseData {
        public string NlsRequestId { get; set; }
        public string RequestId { get; set; }
        public CommonResponseDataToken Token { get; set; }
    }
    class CommonResponseDataToken
    {
        public long ExpireTime { get; set; }
        public String Id { get; set; }
        public String UserId { get; set; }
    }

    class SpeechSynthesizerRESTFull
    {
        private String appKey = "YOUR_NLS_APP_KEY";
        private String token = string.Empty;

        /// <summary>
        /// A non-null argument always replaces appKey, while its token is used only when non-blank.
        /// For example, an argument with token "" triggers a token request during construction, so
        /// constructing can block on a network call.
        /// </summary>
        public SpeechSynthesizerRESTFull(ServerKeyAndSecret serverKeyAndSecret)
        {
            if (serverKeyAndSecret != null)
            {
                appKey = serverKeyAndSecret.appKey;
            }

            if (serverKeyAndSecret == null || string.IsNullOrWhiteSpace(serverKeyAndSecret.token))
            {
                GenerateToken(serverKeyAndSecret);
            }
            else
            {
                this.token = serverKeyAndSecret.token;
            }
        }

        private void GenerateToken(ServerKeyAndSecret serverKeyAndSecret)
        {
            this.token = AcsUtil.GenerateToken(serverKeyAndSecret);
        }

        // 发送POST请求
        public void processPOSTRequest(String text, String audioSaveFile, String format, int sampleRate, 
            string voice, int volume, int speech_rate, int pitch_rate)
        {
            String url = "https://nls-gateway.cn-shanghai.aliyuncs.com/stream/v1/tts";
            // The JSON body carries appkey and token on every request, so both must be set before
            // this runs.
            var contentJson = new JObject {
                { "appkey", appKey },
                { "token", token },
                { "text", text },
                { "format", format },
                { "sample_rate", sampleRate },
                { "voice", voice },
                { "volume", volume },
                { "speech_rate", speech_rate },
                { "pitch_rate", pitch_rate },
            };

            var content = new StringContent(contentJson.ToString(), Encoding.UTF8, "application/json");

            // The call blocks on .Result, so the calling thread waits for the whole HTTP round
            // trip.
            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
            
            // Stays null when the status is not a success, which sends the response to the failure
            // branch.
            string responseContentType = null;
            // 当服务成功返回数据时Post方法的返回值
            if (response.IsSuccessStatusCode)
            {
                string[] values; // 通过response.Headers.GetValues(xxx)方法可获取每个Response header
                // Only the first Content-Type value is kept; success later requires it to equal
                // "audio/mpeg" exactly.
                values = response.Content.Headers.GetValues("Content-Type").ToArray();
                if (values.Length != 0)
                {
                    responseContentType = values.First();

                }
            }

            // 判断Content-Type以分别处理成功和失败场景的返回数据
            if ("audio/mpeg".Equals(responseContentType))
            {
                // 成功响应
                byte[] responsembody = response.Content.ReadAsByteArrayAsync().Result;
                // 将二进制音频保存为本地文件
                FileStream fs = new FileStream(audioSaveFile, FileMode.Create);
                // The whole body is written in one call; FileMode.Create above creates the file or
                // overwrites an existing one.
                fs.Write(responsembody, 0, responsembody.Length);
                fs.Flush();
                fs.Close();
                Console.WriteLine("The POST request succeed!");
            }
            else
            {
                // 失败响应
                string statusCode = response.StatusCode.ToString();
                // On failure nothing is thrown and no file is written, so the caller sees only
                // console output and no new audio.
                string statusText = response.ReasonPhrase;
                Console.WriteLine("Response status code and reason phrase: " + statusCode + " " + statusText);
                string responseContent = response.Content.ReadAsStringAsync().Result;
                Console.WriteLine("The POST request failed: " + responseContent);
            }
        }

        /// <summary>
        /// Fixes the output at mp3 and 16000 Hz and passes the other arguments through unchanged.
        /// </summary>
        public void Synthesis(String text, String audioSaveFile, string voice, int volume, 
            int speech_rate, int pitch_rate)
        {
            String format = "mp3";
            int sampleRate = 16000;

            processPOSTRequest(text, audioSaveFile, format, sampleRate, voice, volume, speech_rate, pitch_rate);
        }
    }
}
