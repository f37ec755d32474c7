/*
 * Data models for a scheduled music or voice broadcast. The task constructor creates every nested
 * object, ExecutePlanInfo starts with all seven days on, and TimeModel converts between its three
 * ints and a TimeSpan.
 */
using System;
using System.Collections.Generic;

namespace sing_broadcast.Model
{
    /// <summary>
    /// 播报任务（音乐或语音）
    /// </summary>
    public class BoardcastTaskModel
    {
        public BoardcastTaskModel()
        {
            // Nested objects exist from the start, so callers can set plan, voice and music fields
            // without null checks. WaveOuts, the other strings and Volume keep their defaults
            // (null or 0).
            ExecutePlanInfo = new ExecutePlanInfo();
            VoiceInfo = new VoiceInfo();
            Music = new Music();
            Text = "";
            IsLocal = true;
        }

        /// <summary>
        /// 选择标记（✓）
        /// </summary>
        public string Check { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Detail { get; set; }
        /// <summary>
        /// 全天候/仅晴天/仅阴天
        /// </summary>
        public string Weather { get; set; }
        /// <summary>
        /// 音量 0-100
        /// </summary>
        public int Volume { get; set; }
        public MusicStatusEnum Status { get; set; }
        /// <summary>
        /// true 表示已停止
        /// </summary>
        public bool IsEnding { get; set; }
        /// <summary>
        /// true 表示语音任务
        /// </summary>
        public bool IsTone { get; set; }
        public bool IsLocal { get; set; }
        /// <summary>
        /// 语音文件路径
        /// </summary>
        public string TonePath { get; set; }
        /// <summary>
        /// 声卡选择
        /// </summary>
        public bool[] WaveOuts { get; set; }
        public string Priority { get; set; }
        public ExecutePlanInfo ExecutePlanInfo { get; set; }
        public VoiceInfo VoiceInfo { get; set; }
        public Music Music { get; set; }
    }

    /// <summary>
    /// 执行计划
    /// </summary>
    public class ExecutePlanInfo
    {
        public ExecutePlanInfo()
        {
            StartTime = new TimeModel();
            EndTime = new TimeModel();
            // Seven entries, index 0 Monday through index 6 Sunday, all on by default.
            Weeks = new bool[] { true, true, true, true, true, true, true };
        }

        public TimeModel StartTime { get; set; }
        public TimeModel EndTime { get; set; }
        /// <summary>
        /// 周一到周日
        /// </summary>
        public bool[] Weeks { get; set; }
        /// <summary>
        /// 间隔（分钟）
        /// </summary>
        public int Interval { get; set; }
        public bool IsPlayLoop { get; set; }
        public bool IsPlayComplete { get; set; }
    }

    /// <summary>
    /// 语音信息
    /// </summary>
    public class VoiceInfo
    {
        public string VoiceBackground { get; set; }
        public string VoicePerson { get; set; }
        public string VoicePersonId { get; set; }
        public string VoiceRepeatCount { get; set; }
        public string VoiceSpeed { get; set; }
        public string VoiceTone { get; set; }
        public string VoiceTooltip { get; set; }
    }

    /// <summary>
    /// 音乐信息
    /// </summary>
    public class Music
    {
        public Music()
        {
            // Starts empty rather than null, so tracks can be added without a check.
            musicList = new List<AudioModel>();
        }

        /// <summary>
        /// 顺序/随机
        /// </summary>
        public string playOrder { get; set; }
        public List<AudioModel> musicList { get; set; }
    }

    /// <summary>
    /// 时间（时分秒）
    /// </summary>
    public class TimeModel
    {
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int Second { get; set; }

        public TimeSpan TS
        {
            get
            {
                // TimeSpan normalizes overflow; for example, Minute 90 gives 01:30:00.
                return new TimeSpan(Hour, Minute, Second);
            }
            set
            {
                // Days are dropped, so a span of 1 day and 2 hours stores Hour 2.
                Hour = value.Hours;
                Minute = value.Minutes;
                Second = value.Seconds;
            }
        }

        public override string ToString()
        {
            // Pads each part to two digits; for example, 8, 5 and 0 print "08:05:00".
            return string.Format("{0:00}:{1:00}:{2:00}", Hour, Minute, Second);
        }
    }
}
