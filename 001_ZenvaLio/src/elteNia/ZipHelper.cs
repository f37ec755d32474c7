/*
 * Unpacks the entries of zipFile into destDir through SharpZipLib's FastZip, with no file filter.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace elteNia
{
    /// <summary>
    /// zip解压
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 解压zipFile到目录destDir
        /// </summary>
        public void UnZip(string zipFile, string destDir)
        {
            new FastZip().ExtractZip(zipFile, destDir, null);
        }
    }
}
