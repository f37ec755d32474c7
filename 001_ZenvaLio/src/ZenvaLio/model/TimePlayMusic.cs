namespace ZenvaLio.model
{
    /// <summary>
    /// 定时背景音乐设置（music.json）
    /// </summary>
    public class TimePlayMusic
    {
        /// <summary>
        /// 是否开启定时播放
        /// </summary>
        public bool isOpen { get; set; }
        /// <summary>
        /// 播放器：QQ音乐、酷狗音乐、酷我音乐、网易云音乐、自带
        /// </summary>
        public string playTool { get; set; }
        /// <summary>
        /// 播放器程序路径
        /// </summary>
        public string playToolPath { get; set; }
        /// <summary>
        /// 音乐文件夹，空为内置背景音乐
        /// </summary>
        public string musicFullDir { get; set; }
        /// <summary>
        /// 播放顺序："顺序"，否则随机
        /// </summary>
        public string playOrder { get; set; }
        /// <summary>
        /// 开始时间，如"08:00"
        /// </summary>
        public string startTime { get; set; }
        /// <summary>
        /// 结束时间，如"22:00"
        /// </summary>
        public string stopTime { get; set; }
    }
}
