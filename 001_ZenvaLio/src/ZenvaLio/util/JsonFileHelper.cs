/*
 * Reads and writes a whole text file at a full path. Read swallows any error and returns an empty
 * string, so callers see a missing file and an empty file the same way. Write creates the parent
 * folder, replaces any existing file, and turns any failure into a single Exception that names the
 * path.
 */
using System;
using System.IO;

namespace ZenvaLio.util
{
    /// <summary>
    /// Json工具类
    /// </summary>
    public class JsonFileHelper
    {
        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="filePathFull"></param>
        /// <returns></returns>
        public static string Read(string filePathFull)
        {

            try
            {
                StreamReader sr = File.OpenText(filePathFull);
                var jsonString = sr.ReadToEnd();
                sr.Close();
                return jsonString;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 指定路径写Json字符串的实现
        /// </summary>
        /// <param name="filePathFull">路径与常规路径规则不同</param>
        /// <param name="jsonStringContent"></param>
        public static void Write(string filePathFull, string jsonStringContent)
        {
            try
            {
                // The folder is cut at the last backslash, so the path must contain one; with
                // none, LastIndexOf returns -1, Substring throws, and the catch below reports it
                // as a write error.
                var floderFullPath = filePathFull.Substring(0, filePathFull.LastIndexOf("\\"));
                if (!Directory.Exists(floderFullPath))
                {
                    Directory.CreateDirectory(floderFullPath);
                }
                if (File.Exists(filePathFull))
                {
                    File.Delete(filePathFull);
                }
                File.WriteAllText(filePathFull, jsonStringContent);
            }
            catch
            {
                throw new Exception(string.Format("Write File {0} error!", filePathFull));
            }
        }
    }

}
