namespace ZenvaLio.model
{
    /// <summary>
    /// 日程播报任务，存于 day_task 表
    /// </summary>
    public class DailyTaskModel
    {
        public string Id { get; set; }
        /// <summary>
        /// 日期 yyyy-MM-dd，空为不限日期
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// 开始时间 HH:mm
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 结束时间 HH:mm
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 地点
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// 运行 / 停止
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 播报列表（BoardcastTaskModel 的 JSON）
        /// </summary>
        public string detail { get; set; }
        /// <summary>
        /// 选中标记
        /// </summary>
        public string Check { get; set; }
    }
}
