/*
 * Plain settings holder for a mix: voice start time, loop counts and interval, voice and
 * background lengths, background end time and voice file name.
 */
namespace elteNia.model
{
    internal class MixPageModel
    {
        public int nSoundStartTime { get; set; }
        public int nSoundLoopTimes { get; set; }
        public int nSoudLoopInterval { get; set; }
        public int voiceLen { get; set; }
        public int bgLen { get; set; }
        public int nBgLoopTimes { get; set; }
        public int nBgEndTime { get; set; }
        public string voiceFileName { get; set; }
    }
}
