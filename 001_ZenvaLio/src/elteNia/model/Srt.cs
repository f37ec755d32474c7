/*
 * One subtitle cue. Start and end times stay as text and are not parsed here.
 */
namespace elteNia.model
{
    /// <summary>
    /// 字幕
    /// </summary>
    public class Srt
    {
        public int Index { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Content { get; set; }
    }
}
