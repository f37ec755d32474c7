/*
 * Segment data with no logic. Nothing here stops more than one of Text, Time and FileName from
 * being filled.
 */
using System;

namespace elteNia.model
{
    /// <summary>
    /// 一段配音：文本、静音时长或插入的文件；param 为空时用整段的参数
    /// </summary>
    public class Part
    {
        public string Text { get; set; }
        public KDXFText2SoundParamter param { get; set; }
        public string FileName { get; set; }
        public TimeSpan Time { get; set; }
        public string Md5Text { get; set; }
    }
}
