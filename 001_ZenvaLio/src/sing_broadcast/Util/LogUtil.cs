/*
 * Appends one timestamped line to log.txt under Config.commonApplicationData, holding the message
 * followed by the exception text. Any failure while writing is swallowed, so logging never throws
 * to the caller.
 */
using System;
using System.IO;
using Aliyun.OSS.Samples;

namespace sing_broadcast.Util
{
    /// <summary>
    /// 日志
    /// </summary>
    public class LogUtil
    {
        /// <summary>
        /// 写入日志文件 log.txt
        /// </summary>
        public static void WriteLog(Exception ex, string msg)
        {
            try
            {
                File.AppendAllText(Path.Combine(Config.commonApplicationData, "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + " " + ex + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
