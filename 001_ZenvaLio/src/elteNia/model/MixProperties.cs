/*
 * One mixing track. Volume is a float and Volume2 an int, and neither has a range check here.
 */
namespace elteNia.model
{
    /// <summary>
    /// 混音的一路：文件和音量（0-100）；Volume2 为背景在有人声处的音量
    /// </summary>
    class MixProperties
    {
        public string FileName { get; set; }
        public float Volume { get; set; }
        public int Volume2 { get; set; }
    }
}
