// 替代 TencentCloudSDK.Tts（腾讯云语音合成 2019-08-23，本地源不提供）：只含 elteNia.tencent.TextToVoice 所用的 TextToVoice 接口。
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Tts.V20190823.Models;

namespace TencentCloud.Tts.V20190823
{
    public class TtsClient : AbstractClient
    {
        public TtsClient(Credential credential, string region, ClientProfile profile)
            : base("tts.tencentcloudapi.com", "2019-08-23", credential, region, profile)
        {
        }

        public TextToVoiceResponse TextToVoiceSync(TextToVoiceRequest req)
        {
            return InternalRequestSync<TextToVoiceResponse>(req, "TextToVoice");
        }
    }
}

namespace TencentCloud.Tts.V20190823.Models
{
    public class TextToVoiceRequest
    {
        public string Text { get; set; }
        public string SessionId { get; set; }
        public long? ModelType { get; set; }
        public long? ProjectId { get; set; }
        public float? Volume { get; set; }
        public float? Speed { get; set; }
        public long? VoiceType { get; set; }
        public ulong? PrimaryLanguage { get; set; }
        public ulong? SampleRate { get; set; }
        public string Codec { get; set; }
    }

    /// <summary>
    /// Only Audio is mapped; the SDK response also has SessionId and RequestId.
    /// </summary>
    public class TextToVoiceResponse
    {
        /// <summary>
        /// base64 编码的音频数据。
        /// </summary>
        public string Audio { get; set; }
    }
}
