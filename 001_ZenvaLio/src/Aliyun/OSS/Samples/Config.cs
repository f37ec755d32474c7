using System;
using System.Collections.Concurrent;
using System.IO;

namespace Aliyun.OSS.Samples
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 程序数据目录（temp、bg、txt、timer、chime、db 等）
        /// </summary>
        public static string commonApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZenvaLio");

        /// <summary>
        /// 正在播放的任务，不为空时不能再播放
        /// </summary>
        public static ConcurrentQueue<int> concurrentQueue = new ConcurrentQueue<int>();

        /// <summary>
        /// 背景音乐的 bucket
        /// </summary>
        public static string drarovioBucketName = "YOUR_MUSIC_BUCKET_NAME";

        /// <summary>
        /// 配音作品的 bucket
        /// </summary>
        public static string dubBucketName = "YOUR_DUB_BUCKET_NAME";

        /// <summary>
        /// 配音任务签名密钥
        /// </summary>
        public static string dubAppsecretKey = "YOUR_DUB_APP_SECRET_KEY";

        /// <summary>
        /// 讯飞在线语音合成
        /// </summary>
        public static string iFly_tts_APPID = "YOUR_IFLY_APPID";
        public static string iFly_tts_APIKey = "YOUR_IFLY_APIKEY";
        public static string iFly_tts_APISecret = "YOUR_IFLY_APISECRET";
    }
}
