/*
 * Wraps one shared OSS client to test whether an object exists in a bucket and to download an
 * object into a local file. Both methods catch every exception and print its message to the
 * console, so callers learn of failure only through a false result or a missing success line,
 * never through an exception.
 */
using System;
using System.IO;

namespace Aliyun.OSS.Samples
{
    /// <summary>
    /// 从 OSS 查询、下载文件
    /// </summary>
    public static class GetObjectSample
    {
        /// <summary>
        /// Created once when the class is first used and shared by both methods; the endpoint and
        /// credentials are fixed here.
        /// </summary>
        static OssClient client = new OssClient("oss-cn-hangzhou.aliyuncs.com", "YOUR_ACCESS_KEY_ID", "YOUR_ACCESS_KEY_SECRET");

        /// <summary>
        /// 文件是否已在 bucket 中，查询失败时当作不存在
        /// </summary>
        public static bool CheckObjectExists(string bucketName, string key)
        {
            try
            {
                return client.DoesObjectExist(bucketName, key);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Check object failed, {0}", ex.Message);
                // A network or permission error also returns false, so callers cannot tell it
                // apart from a missing object.
                return false;
            }
        }

        /// <summary>
        /// 下载文件到 fileToDownload，请求失败时不生成文件
        /// </summary>
        public static void GetObject(string bucketName, string key, string fileToDownload)
        {
            try
            {
                using (var result = client.GetObject(bucketName, key))
                {
                    // FileMode.Create overwrites any file at that path, but it is opened only
                    // after the request returned, so a request that throws leaves an existing
                    // local file untouched.
                    using (var fs = File.Open(fileToDownload, FileMode.Create))
                    {
                        result.Content.CopyTo(fs);
                    }
                }
                Console.WriteLine("Get object:{0} succeeded", key);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Get object failed, {0}", ex.Message);
            }
        }
    }
}
