/*
 * Converts between audio durations, second counts and hh:mm:ss text.
 */
using System;
using NAudio.Wave;

namespace elteNia.util
{
    /// <summary>
    /// 音频时长
    /// </summary>
    public class MP3TimeReader
    {
        /// <summary>
        /// 读取音频（mp3/wav/mp4）时长，读取失败为0
        /// </summary>
        public static TimeSpan GetVoiceTime(string path)
        {
            try
            {
                // Media Foundation decodes the file, so any format it supports works. A missing or
                // unreadable file yields zero.
                using (var reader = new MediaFoundationReader(path))
                {
                    return reader.TotalTime;
                }
            }
            catch
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// 秒数转 hh:mm:ss
        /// </summary>
        public static string GetLenString(string secs)
        {
            int sec;
            int.TryParse(secs, out sec);
            // A non-number parses to 0. For example, "3725" gives 3725/3600 = 1, 3725/60%60 = 2
            // and 3725%60 = 5, so the result is "01:02:05".
            return string.Format("{0:00}:{1:00}:{2:00}", sec / 3600, sec / 60 % 60, sec % 60);
        }

        /// <summary>
        /// hh:mm:ss 转秒数
        /// </summary>
        public static int GetIntergerLens(string time)
        {
            try
            {
                int sec = 0;
                foreach (var item in time.Split(':'))
                {
                    // Each part multiplies the running total by 60 first. So "01:02:05" gives
                    // (1*60+2)*60+5 = 3725 and "02:05" gives 125; null or non-numeric input gives
                    // 0.
                    sec = sec * 60 + int.Parse(item);
                }
                return sec;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// hh:mm:ss 转 TimeSpan
        /// </summary>
        public static TimeSpan getTimeSpan(string time)
        {
            return TimeSpan.FromSeconds(GetIntergerLens(time));
        }
    }
}
