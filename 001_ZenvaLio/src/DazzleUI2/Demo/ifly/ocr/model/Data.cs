namespace DazzleUI2.Demo.ifly.ocr.model
{
    /// <summary>
    /// 识别结果
    /// </summary>
    class Data
    {
        /// <summary>
        /// 识别出的文字
        /// </summary>
        public string dataStr { get; set; }
    }
}
