using System;

namespace ZenvaLio.model
{
    /// <summary>
    /// 调休：from 当天按 to 当天的星期执行
    /// </summary>
    public class Tiaoxiu
    {
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime from { get; set; }
        /// <summary>
        /// 调休为，DateTime.MinValue 为未设置
        /// </summary>
        public DateTime to { get; set; }
    }
}
