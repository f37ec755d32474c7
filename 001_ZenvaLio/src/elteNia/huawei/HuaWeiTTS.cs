/*
 * Sends one text-to-speech request to Huawei Cloud SIS and writes the audio to disk. Server-issued
 * keys, when given, replace the default project id and token. Synthesis posts the serialized body
 * with the token header, reads the base64 result and decodes it into the file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using elteNia.model;

namespace elteNia.huawei
{
    /// <summary>
    /// 华为云语音合成（SIS）：appId 为项目 id，token 为服务器下发的 X-Auth-Token；返回 base64 音频
    /// </summary>
    class HuaWeiTTS
    {
        private string endpoint = "https://sis-ext.cn-north-4.myhuaweicloud.com";
        private string projectId = "YOUR_HW_PROJECT_ID";
        private string token = string.Empty;

        public HuaWeiTTS(ServerKeyAndSecret serverKeyAndSecret)
        {
            // A null argument keeps the default project id and an empty token.
            if (serverKeyAndSecret != null)
            {
                projectId = serverKeyAndSecret.appId;
                token = serverKeyAndSecret.token;
            }
        }

        public void Synthesis(RequestBodyHW body, string savePath)
        {
            HttpClient httpClient = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint + "/v1/" + projectId + "/tts");
            request.Headers.Add("X-Auth-Token", token);
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // Blocks the calling thread until the whole response body has arrived.
            string result = httpClient.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            // 成功：{"trace_id":"..","result":{"data":"base64音频"}}，失败：{"error_code":"..","error_msg":".."}
            string data = (string)JObject.Parse(result)["result"]?["data"];
            // An error reply has no result.data. In that case nothing is written and the caller
            // gets no exception.
            if (data == null)
            {
                Console.WriteLine("The POST request failed: " + result);
                return;
            }
            // Overwrites any file already at savePath.
            File.WriteAllBytes(savePath, Convert.FromBase64String(data));
        }
    }
}
