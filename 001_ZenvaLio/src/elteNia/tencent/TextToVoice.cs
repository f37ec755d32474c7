/*
 * Calls Tencent Cloud TTS synchronously with server-issued credentials.
 */
using System.Collections.Generic;
using elteNia.model;
using Newtonsoft.Json.Linq;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Tts.V20190823;
using TencentCloud.Tts.V20190823.Models;

namespace elteNia.tencent
{
    /// <summary>
    /// 腾讯云语音合成
    /// </summary>
    class TextToVoice
    {
        /// <summary>
        /// 用服务器下发的 key 和 secret 调用 TextToVoice；参数表中 Region 为地域，其余同名字段组成请求。
        /// 返回的 Audio 为 base64 音频
        /// </summary>
        public static TextToVoiceResponse TTSNew(SortedDictionary<string, object> paramters, ServerKeyAndSecret serverKeyAndSecret)
        {
            // appId serves as the SecretId, secretKey as the key and token as the session token.
            Credential cred = new Credential { SecretId = serverKeyAndSecret.appId, SecretKey = serverKeyAndSecret.secretKey, Token = serverKeyAndSecret.token };
            // Region is read from the same dictionary, and a missing key throws.
            TtsClient client = new TtsClient(cred, (string)paramters["Region"], new ClientProfile());
            // The dictionary round-trips through JSON. Keys matching request property names fill
            // them, and other keys are ignored.
            TextToVoiceRequest req = JObject.FromObject(paramters).ToObject<TextToVoiceRequest>();
            return client.TextToVoiceSync(req);
        }
    }
}
