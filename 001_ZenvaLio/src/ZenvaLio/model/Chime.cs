namespace ZenvaLio.model
{
    /// <summary>
    /// 整点/半点报时设置（chime.json）
    /// </summary>
    public class Chime
    {
        /// <summary>
        /// 整点报时
        /// </summary>
        public bool isHour { get; set; }
        /// <summary>
        /// 半点报时
        /// </summary>
        public bool isHalf { get; set; }
        /// <summary>
        /// 整点报时内容
        /// </summary>
        public string hourStr { get; set; }
        /// <summary>
        /// 半点报时内容
        /// </summary>
        public string halfStr { get; set; }
        /// <summary>
        /// 发音人（显示名称）
        /// </summary>
        public string person { get; set; }
        /// <summary>
        /// 选中的报时时间，如"08:00;08:30;"，空为全部
        /// </summary>
        public string time { get; set; }
    }
}
