/*
 * Reads and writes SubRip subtitle files as lists of Srt entries. ReadSrtFile groups lines into
 * blocks and hands each block to SerializerSrt, which splits the times line. WriteSrtFile renders
 * a collection back to text.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using elteNia.model;

namespace elteNia.util
{
    class SrtUtil
    {
        /// <summary>
        /// 读取字幕文件
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<Srt> ReadSrtFile(string path)
        {
            // Each entry is read as index, times, and content lines up to a blank line; extra
            // blank lines are skipped, and an entry whose times line has no "-->" is dropped.
            // Returns null for a missing file or for any error during reading.
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
               
                    System.Collections.Generic.List<Srt> li = new System.Collections.Generic.List<Srt>();
                    StreamReader objread = new StreamReader(new FileStream((path), FileMode.Open, FileAccess.Read));
                 
                    string str = null;
                    str = objread.ReadLine();

                    while (str != null)
                    {
                        if (str.Trim() == "")//跳过多余的空行
                        {
                            str = objread.ReadLine();
                            continue;
                        }
                        // times is the line right after the index. content collects the following
                        // lines, joined with CRLF, up to a blank line or the end of the file.
                        string times = objread.ReadLine(), content = "", line = objread.ReadLine();
                        while (line != null && line.Trim() != "")//字幕可有多行，读到空行为止
                        {
                            content += (content == "" ? "" : "\r\n") + line;
                            line = objread.ReadLine();
                        }
                        Srt s = SerializerSrt(str, times, content, line);
                        if (s != null)
                            li.Add(s);
                        str = objread.ReadLine();
                    }
                    objread.Close();
                  
                    return li;
              
             
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns>是否写入成功</returns>
        public static bool WriteSrtFile(ObservableCollection<Srt> li,string path)
        {
            try
            {
                string str = "";
                // Entries are renumbered from 1 in collection order, and each Srt's own Index is
                // not written. Every block ends with a blank line.
                for (int i = 0; i < li.Count; i++)
                {
                    Srt item = li.ElementAt(i);
                    str += (i + 1) + "\r\n";
                    str = str + item.StartTime + " --> " + item.EndTime + "\r\n";
                    str = str + item.Content + "\r\n\r\n";


                }
                // UTF8Encoding(true) writes a byte order mark at the start of the file.
                var encoding = new System.Text.UTF8Encoding(true);
                // FileMode.Create replaces an existing file; any error gives false.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    StreamWriter sw = new StreamWriter(fs, encoding);
                    sw.Write(str);

                    sw.Flush();
                    sw.Close();
                    fs.Close();
                }
                return true;
            }
            catch { }
            return false;
        }

        private static Srt SerializerSrt(string index, string times, string content, string line)
        {
            Srt s = new Srt();
            // A times line without "-->", or none at the end of the file, gives null.
            var dateSpilt = times == null ? -1 : times.IndexOf("-->");// 00:00:00,000 --> 00:00:05,270
            if (dateSpilt < 0)
            {
                return null;
            }
            int i = 0;
            // An index line that is not a number gives 0.
            int.TryParse(index, out i);
            s.Index = i;
            // Example: in "00:00:00,000 --> 00:00:05,270" the arrow is at 13. That gives start
            // "00:00:00,000" and, after skipping the arrow's three characters, end "00:00:05,270".
            // Both times are kept as text and not parsed.
            string startTime =times.Substring(0, dateSpilt).Trim();
            string endTime = times.Substring(dateSpilt + 3).Trim();
            s.StartTime = startTime.Trim();
            s.EndTime = endTime.Trim();

            s.Content = content;
            return s;
        }
    }
}
