/*
 * Plain row model with no logic. Keys and times are strings, and Volume, Speed, Pitch and both
 * background volumes are ints with no range checks here.
 */
namespace elteNia.model
{
    /// <summary>
    /// 作品（works 表一行；批量合成时为一个文件）
    /// </summary>
    public class Works
    {
        /// <summary>
        /// 音频文件（works.id）；批量合成时为源文件
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 类型：机器合成、真人合成；批量合成时为扩展名
        /// </summary>
        public string Type { get; set; }
        public string Status { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Kept as text, so its format is whatever the writer stored.
        /// </summary>
        public string Create_time { get; set; }
        public string OssKey { get; set; }
        /// <summary>
        /// 发音人
        /// </summary>
        public string Voice_name { get; set; }
        public int Volume { get; set; }
        public int Speed { get; set; }
        public int Pitch { get; set; }
        /// <summary>
        /// 背景音乐
        /// </summary>
        public string Bg_music { get; set; }
        public string Ptext { get; set; }
        public int BgVolume1 { get; set; }
        public int BgVolume2 { get; set; }
        public string Detail { get; set; }
    }
}
