namespace ZenvaLio.model
{
    /// <summary>
    /// 背景音乐设置（bg.json）
    /// </summary>
    public class BgMusic
    {
        /// <summary>
        /// 背景音乐文件全路径，每个后接"@&@"；null 表示无背景音乐
        /// </summary>
        public string bgName { get; set; }
        /// <summary>
        /// 背景音量1
        /// </summary>
        public double bgVolume1 { get; set; }
        /// <summary>
        /// 背景音量2
        /// </summary>
        public double bgVolume2 { get; set; }
        /// <summary>
        /// 背景音乐全程播放
        /// </summary>
        public bool isNTimes { get; set; }
    }
}
