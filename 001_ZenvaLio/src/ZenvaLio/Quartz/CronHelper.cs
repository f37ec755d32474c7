/*
 * Converts a DateTime into a DateTimeOffset for scheduling calls.
 */
using System;

namespace ZenvaLio.Quartz
{
    /// <summary>
    /// Cron时间帮助
    /// </summary>
    public class CronHelper
    {
        /// <summary>
        /// 本地时间转DateTimeOffset
        /// </summary>
        public static DateTimeOffset DateTime2DateTimeOffset(DateTime dateTime)
        {
            // The offset follows the value's Kind: Local and Unspecified take the machine's local
            // offset, Utc takes zero.
            return new DateTimeOffset(dateTime);
        }
    }
}
