/*
 * Synthesizes speech with the Sogou Zhiyin API and saves the audio. Keys from the server replace
 * the defaults. When no token came with them, Synthesis first trades appid and appkey for a token
 * and then posts the text.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using elteNia.model;
using elteNia.sougou.Model;

namespace elteNia.sougou
{
    /// <summary>
    /// 搜狗知音语音合成：没有服务器下发的 token 时先用 appid/appkey 换 token，再合成并保存音频
    /// </summary>
    class SougouTextTooVoice
    {
        private string host = "https://api.zhiyin.sogou.com";
        private string appId = "YOUR_SOGOU_APPID";
        private string appKey = "YOUR_SOGOU_APPKEY";
        private string token = string.Empty;

        public SougouTextTooVoice(ServerKeyAndSecret serverKeyAndSecret)
        {
            // A null argument leaves the default appid and appkey and an empty token, which forces
            // a token request on the first call.
            if (serverKeyAndSecret != null)
            {
                appId = serverKeyAndSecret.appId;
                appKey = serverKeyAndSecret.appKey;
                token = serverKeyAndSecret.token;
            }
        }

        public void Synthesis(RequestBody body, string savePath)
        {
            HttpClient httpClient = new HttpClient();
            if (string.IsNullOrWhiteSpace(token))
            {
                // Asks for a 3600-second token. The result is stored in the field, so later calls
                // on this instance skip this request.
                var tokenJson = new JObject { { "appid", appId }, { "appkey", appKey }, { "exp", "3600s" } };
                var tokenResponse = httpClient.PostAsync(host + "/apis/auth/v1/create_token", new StringContent(tokenJson.ToString(), Encoding.UTF8, "application/json")).Result;
                token = (string)JObject.Parse(tokenResponse.Content.ReadAsStringAsync().Result)["token"];
            }
            var request = new HttpRequestMessage(HttpMethod.Post, host + "/apis/tts/v1/synthesize");
            // Both the bearer token and the Appid header go with the synthesis request.
            request.Headers.Add("Authorization", "Bearer " + token);
            request.Headers.Add("Appid", appId);
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            HttpResponseMessage response = httpClient.SendAsync(request).Result;
            // 成功返回音频数据，失败返回 json 错误信息
            if (response.IsSuccessStatusCode)
            {
                File.WriteAllBytes(savePath, response.Content.ReadAsByteArrayAsync().Result);
            }
            else
            {
                Console.WriteLine("The POST request failed: " + response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
