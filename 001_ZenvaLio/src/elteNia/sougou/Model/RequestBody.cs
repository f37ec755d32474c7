/*
 * Nested classes mirror the JSON the Sogou speech service expects. Json.NET writes the property
 * names as declared, so renaming one changes the request.
 */
namespace elteNia.sougou.Model
{
    /// <summary>
    /// 搜狗语音合成请求体：{"input":{"text"},"config":{"audio_config":{..},"voice_config":{..}}}
    /// </summary>
    class RequestBody
    {
        public RequestBodyInput input { get; set; }
        public RequestBodyConfig config { get; set; }
    }

    class RequestBodyInput
    {
        public string text { get; set; }
    }

    class RequestBodyConfig
    {
        public RequestBodyConfigAudio audio_config { get; set; }
        public RequestBodyConfigVoice voice_config { get; set; }
    }

    /// <summary>
    /// Pitch, speaking rate and volume are doubles and are sent as given, with no clamping here.
    /// </summary>
    class RequestBodyConfigAudio
    {
        public string audio_encoding { get; set; }
        public double pitch { get; set; }
        public double speaking_rate { get; set; }
        public double volume { get; set; }
    }

    class RequestBodyConfigVoice
    {
        public string language_code { get; set; }
        public string speaker { get; set; }
    }
}
