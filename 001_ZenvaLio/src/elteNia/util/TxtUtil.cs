/*
 * Text file helpers for reading with a guessed encoding and for overwriting a file. They also
 * treat a file as a list of lines, where an entry is appended at most once, can be removed, and is
 * read back without blank lines. Entries are compared by exact line text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace elteNia.util
{
    class TxtUtil
    {
        /// <summary>
        /// 读取txt
        /// </summary>
        /// <returns></returns>
        public static string TxtRead(string path)
        {
            // The encoding is guessed from the full file content. Returns null on any error.
            try
            {
                string txtString = null;
                // GetType reads the whole file once to guess the encoding, and the file is then
                // read a second time. StreamReader still honours a byte order mark it finds.
                Encoding encodingTemp = util.EncodingType.GetType(path);
                StreamReader sr = new StreamReader(path, encodingTemp);
                txtString = sr.ReadToEnd();
                sr.Close();

                return txtString;
            }
            catch { }
            return null;
        }


        /// <summary>
        /// 写文件
        /// </summary>
        public static void Write(string filePathFull, String jsonStringContent)
        {
            try
            {
                // The folder is everything before the last backslash, so the path must contain
                // one. Without one, Substring(0, -1) throws and the catch wraps the error.
                String fileDir = filePathFull.Substring(0, filePathFull.LastIndexOf(@"\"));
                if (!Directory.Exists(fileDir))
                {
                    Directory.CreateDirectory(fileDir);
                }
                //先删除
                if (File.Exists(filePathFull))
                {
                    File.Delete(filePathFull);
                }
                //再写但不追加
                File.WriteAllText(filePathFull, jsonStringContent);
            }
            catch (Exception e)
            {
                // Every failure becomes a plain Exception whose message carries the path and the
                // original message.
                throw new Exception("Write File " + filePathFull + " error!" + e.Message);
            }

        }
        /// <param name="filePathFull"></param>
        /// <param name="directory"></param>
        internal static void AppendDirectory(string filePathFull, string directory)
        {
            try
            {
                String fileDir = filePathFull.Substring(0, filePathFull.LastIndexOf(@"\"));
                if (!Directory.Exists(fileDir))
                {
                    Directory.CreateDirectory(fileDir);
                }
                // directory is appended as a new line only when no line equals it exactly;
                // AppendAllLines creates the file if it is missing.
                Boolean fileHasContains = false;
                if (File.Exists(filePathFull))
                {
                    string[] lines = File.ReadAllLines(filePathFull);
                    foreach (string line in lines)
                    {
                        if (line.Equals(directory))
                        {
                            fileHasContains = true;
                            break;
                        }
                    }
                }
                if (!fileHasContains)
                {
                    var list = new List<string>();
                    list.Add(directory);
                    File.AppendAllLines(filePathFull, list);
                }
            }
            catch
            {
                // The original exception's message is not carried into this one.
                throw new Exception("Write File " + filePathFull + " error!");
            }
        }
        /// <summary>
        /// 逐行删除
        /// </summary>
        /// <param name="filePathFull"></param>
        /// <returns>该行是否已经存在</returns>
        internal static Boolean RemoveDirectory(string filePathFull, string bgType_)
        {
            try
            {
                String fileDir = filePathFull.Substring(0, filePathFull.LastIndexOf(@"\"));
                Boolean rs = false;
                if (!Directory.Exists(fileDir))
                {
                    // Returns false when the folder, the file or the line is missing, and true
                    // only after the file has been rewritten.
                    return rs;
                }
                //先删除
                if (File.Exists(filePathFull))
                {
                    string[] lines = File.ReadAllLines(filePathFull);

                    // Only the first exact match is removed. Array.Clear sets it to null, and the
                    // filter below drops it along with every other blank line. Example: lines a,
                    // b, a, (blank) with bgType_ a are rewritten as b, a.
                    int arrayIndex = Array.IndexOf(lines, bgType_);
                    if (arrayIndex >= 0)
                    {
                        Array.Clear(lines, arrayIndex, 1);

                        List<string> li = new List<string>();
                        foreach (string line in lines)
                        {
                            if (!String.IsNullOrWhiteSpace(line))
                            {
                                li.Add(line);
                            }
                        }
                        File.WriteAllLines(filePathFull, li);
                        return true;
                    }
                }
                return rs;
            }
            catch
            {
                throw new Exception("Write File " + filePathFull + " error!");
            }
        }

        internal static string[] ReadAllLines(string toPath)
        {
            try
            {
                // Returns the non-blank lines in file order, or null on any error such as a
                // missing file.
                string[] lines = File.ReadAllLines(toPath);
                var pathArray = new List<string>();
                foreach (string line in lines)
                {
                    if (!String.IsNullOrWhiteSpace(line))
                    {
                        pathArray.Add(line);

                    }
                }
                lines = pathArray.ToArray();
                return lines;
            }
            catch { }
            return null;
        }
    }

}
