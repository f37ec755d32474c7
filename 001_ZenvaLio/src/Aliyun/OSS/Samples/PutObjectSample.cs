/*
 * Uploads a local file to an OSS bucket through a shared client and returns the object key it
 * used, or null when the upload throws.
 */
using System;
using System.IO;

namespace Aliyun.OSS.Samples
{
    /// <summary>
    /// 上传文件到 OSS
    /// </summary>
    public static class PutObjectSample
    {
        static OssClient client = new OssClient("oss-cn-hangzhou.aliyuncs.com", "YOUR_ACCESS_KEY_ID", "YOUR_ACCESS_KEY_SECRET");

        /// <summary>
        /// 上传文件，不给 key 时用新的 GUID 加文件扩展名；返回 key，失败返回 null
        /// </summary>
        public static string PutObjectWithHeader(string bucketName, string fileToUpload, string key = null)
        {
            try
            {
                if (key == null)
                {
                    // Example: "C:\a\b.wav" gets a key of 32 hex digits followed by ".wav"; the
                    // "N" format drops the hyphens.
                    key = Guid.NewGuid().ToString("N") + Path.GetExtension(fileToUpload);
                }
                client.PutObject(bucketName, key, fileToUpload);
                Console.WriteLine("Put object:{0} succeeded", key);
                return key;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Put object failed, {0}", ex.Message);
                // Null is the only failure signal; the exception message goes only to the console.
                return null;
            }
        }
    }
}
