/*
 * Version and download address as plain strings, with no comparison logic.
 */
namespace elteNia.model
{
    /// <summary>
    /// 软件版本和下载地址
    /// </summary>
    public class SysVersion
    {
        public string version { get; set; }
        public string url { get; set; }
    }
}
