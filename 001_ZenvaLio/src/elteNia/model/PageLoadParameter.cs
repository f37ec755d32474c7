namespace elteNia.model
{
    /// <summary>
    /// 页面跳转时传递的参数
    /// </summary>
    public static class PageLoadParameter
    {
        /// <summary>
        /// 作品页加载时选中的类型，用后清空
        /// </summary>
        public static string WorksPageParameter { get; set; }
    }
}
