namespace elteNia.model
{
    /// <summary>
    /// 文本模板
    /// </summary>
    public class TextTemplate
    {
        /// <summary>
        /// 模板内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 类型（txt文件名）
        /// </summary>
        public string type { get; set; }
    }
}
