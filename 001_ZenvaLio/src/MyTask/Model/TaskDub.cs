namespace MyTask.Model
{
    /// <summary>
    /// 手机远程播报任务（PlayText:后的json）
    /// </summary>
    public class TaskDub
    {
        /// <summary>
        /// 文字内容
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 发音人
        /// </summary>
        public string fyr { get; set; }
        /// <summary>
        /// 语速
        /// </summary>
        public double fyrYusu { get; set; }
        /// <summary>
        /// 语调
        /// </summary>
        public double fyrYudiao { get; set; }
        /// <summary>
        /// 音量
        /// </summary>
        public double fyrYinliang { get; set; }
        /// <summary>
        /// 背景音乐：bg-在线音乐id 或 文件名
        /// </summary>
        public string bgmusic { get; set; }
        /// <summary>
        /// 背景音量1
        /// </summary>
        public double bgYinliang1 { get; set; }
        /// <summary>
        /// 背景音量2
        /// </summary>
        public double bgYinliang2 { get; set; }
        /// <summary>
        /// 1:背景音乐全程播放
        /// </summary>
        public int bgAll { get; set; }
    }
}
