namespace ZenvaLio.model
{
    /// <summary>
    /// 配置文件 config.txt
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 业务服务器地址，空则使用默认服务器
        /// </summary>
        public string ApplicationServerUrl { get; set; }
        /// <summary>
        /// 定制版代码
        /// </summary>
        public string drametixcode { get; set; }
        /// <summary>
        /// 配音文件存放目录
        /// </summary>
        public string FileStorePath { get; set; }
        /// <summary>
        /// 配音文件服务器地址
        /// </summary>
        public string FileServerUrl { get; set; }
    }
}
