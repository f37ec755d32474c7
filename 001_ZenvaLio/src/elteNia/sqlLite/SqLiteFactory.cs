/*
 * Lazily opens one shared SqLiteHelper on db\mydb.db under Config.commonApplicationData. The lock
 * ensures that concurrent first calls create only one instance, and every caller then shares its
 * connection.
 */
using System.IO;
using Aliyun.OSS.Samples;

namespace elteNia.sqlLite
{
    /// <summary>
    /// 程序数据库 db\mydb.db 的唯一实例
    /// </summary>
    public class SqLiteFactory
    {
        private static SqLiteHelper instance = null;
        private static readonly object locker = new object();

        public static SqLiteHelper GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new SqLiteHelper(Path.Combine(Config.commonApplicationData, "db\\mydb.db"));
                }
            }
            return instance;
        }
    }
}
