/*
 * Audio entry. len holds seconds as text and timeSpan a separate duration; nothing here keeps the
 * two in step.
 */
using System;

namespace sing_broadcast.Model
{
    /// <summary>
    /// 音频：type "0" 本地文件（path），"1" 网络音频（url）
    /// </summary>
    public class AudioModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string path { get; set; }
        public string url { get; set; }
        /// <summary>
        /// 时长（秒）
        /// </summary>
        public string len { get; set; }
        public TimeSpan timeSpan { get; set; }
    }
}
