/*
 * Json.NET serializes these properties under their names exactly as written. The lowercase and
 * underscore names must therefore match the JSON fields the service reads.
 */
namespace elteNia.huawei
{
    /// <summary>
    /// 华为云语音合成请求体
    /// </summary>
    class RequestBodyHW
    {
        public string text { get; set; }
        public ConfigHW config { get; set; }
    }

    /// <summary>
    /// speed、pitch 取值 -500~500，volume 取值 0~100
    /// </summary>
    class ConfigHW
    {
        public string audio_format { get; set; }
        public string sample_rate { get; set; }
        public string property { get; set; }
        public int speed { get; set; }
        public int pitch { get; set; }
        public int volume { get; set; }
    }
}
