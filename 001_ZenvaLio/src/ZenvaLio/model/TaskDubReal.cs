namespace ZenvaLio.model
{
    /// <summary>
    /// 后台多店任务（/dubTask/syn 返回）
    /// </summary>
    public class TaskDubReal
    {
        public string id { get; set; }
        /// <summary>
        /// 1:已删除
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 文案（base64）
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 音频文件名
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 定时任务json（base64）
        /// </summary>
        public string bgMusicAudioFile { get; set; }
    }
}
