namespace ZenvaLio.model
{
    /// <summary>
    /// 定时任务（timer\task.txt 中的一项，属性名即存储和多店同步的格式）
    /// </summary>
    public class TimerTask
    {
        public string id { get; set; }
        /// <summary>
        /// 配音文件（wav路径）
        /// </summary>
        public string workId { get; set; }
        public string title { get; set; }
        /// <summary>
        /// 文案
        /// </summary>
        public string detail { get; set; }
        /// <summary>
        /// 播放方式说明
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 0:间隔 1:每天定时 2:时间段内间隔
        /// </summary>
        public string type { get; set; }
        public int hour { get; set; }
        public int minute { get; set; }
        public int hour2 { get; set; }
        public int minute2 { get; set; }
        public int times { get; set; }
        /// <summary>
        /// 时长（毫秒）
        /// </summary>
        public int duration { get; set; }
        /// <summary>
        /// 间隔（分钟）
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 周一、三 或 每天
        /// </summary>
        public string days { get; set; }
        public string indexRButton { get; set; }
        /// <summary>
        /// true:停止
        /// </summary>
        public bool status { get; set; }
        /// <summary>
        /// 1:总部任务
        /// </summary>
        public int isMulti { get; set; }
        public int isDelete { get; set; }
        public string groups { get; set; }
    }
}
