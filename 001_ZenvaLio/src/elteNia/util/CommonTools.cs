/*
 * Helpers for an audio tool: folder and file pickers, folder creation and copying, MP3 to WAV
 * conversion, and splitting. IntelligenceSplit and SplitBig reshape a list of times into split
 * points, and splitFile cuts one audio file at such a list into numbered MP3 parts.
 */
using Microsoft.Win32;
using NAudio.Lame;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace elteNia.util
{
    class CommonTools
    {
        /// <summary>
        /// 选择目录
        /// </summary>
        /// <returns></returns>
        public static string chooseDirectory()
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return fd.SelectedPath;
            }
            else
                return null;
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        public static void CreateDir(string path)
        {
            System.IO.DirectoryInfo dir_Info = new System.IO.DirectoryInfo(path);
            if (!dir_Info.Exists)
            {
                System.IO.Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// 复制目录下的文件到其他目录下
        /// </summary>
        /// <param name="path">原目录</param>
        /// <param name="toPath">目标目录</param>
        /// <param name="fileType">文件类型</param>
        internal static void CopyDirFiles(string path, string toPath, string fileType = "*.txt")
        {
            System.IO.DirectoryInfo dir_Info = new System.IO.DirectoryInfo(path);
            System.IO.FileInfo[] fileInfos = dir_Info.GetFiles(fileType);
            foreach (System.IO.FileInfo file in fileInfos)
            {
                string newfilepath = System.IO.Path.Combine(toPath, file.Name);
                if (!System.IO.File.Exists(newfilepath))
                {
                    System.IO.File.Copy(file.FullName, newfilepath);
                }
            }
        }
        /// <summary>
        /// 在其他目录下建立与目录下的child目录同名的目录（文件不复制）
        /// </summary>
        /// <param name="path">原目录</param>
        /// <param name="toPath">目标目录</param>
        internal static void CopyChildDir(string path, string toPath)
        {
            System.IO.DirectoryInfo dir_Info = new System.IO.DirectoryInfo(path);
            System.IO.DirectoryInfo[] dirInfos = dir_Info.GetDirectories();
            foreach (System.IO.DirectoryInfo ch_dir in dirInfos)
            {
                string newdirpath = System.IO.Path.Combine(toPath, ch_dir.Name);
                if (!System.IO.Directory.Exists(newdirpath))
                {
                    System.IO.Directory.CreateDirectory(newdirpath);
                }
            }
        }
        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="filter">Audio files|*.mp3;*.wav;*.wma;*.aiff;*.aac;*.m4a</param>
        /// <returns></returns>
        public static string[] chooseFile(string filter = null,bool Multiselect=false)
        {
            Microsoft.Win32.OpenFileDialog fd = new Microsoft.Win32.OpenFileDialog();
            if (filter == null)
            {
                fd.Filter = "Audio files|*.mp3;*.wav;*.wma;*.aiff;*.aac;*.m4a";
            }
            else
            {
                fd.Filter = filter;
            }
            fd.RestoreDirectory = true;
            fd.Multiselect = Multiselect;

            if (fd.ShowDialog() == true)
            {
                return fd.FileNames;
            }
            else
                return null;
        }

        /// <summary>
        /// 将mp3音频文件转换为wav
        /// </summary>
        /// <param name="path">音频文件路径</param>
        /// <returns>返回转换后的文件路径，转换过的为.wav后缀</returns>
        internal static string PrepareFormat(string path)
        {
            // The extension check ignores case, and the WAV is written beside the source with the
            // same base name. For example "C:\a\Song.MP3" becomes "C:\a\Song.wav". Any other
            // extension returns the path unchanged without conversion.
            if (path.ToLower().EndsWith(".mp3"))
            {
                string converted = path.Substring(0, path.Length - 4) + ".wav";

                using (var reader = new MediaFoundationReader(path))
                {
                    using (var resampler = new MediaFoundationResampler(reader, CreateOutputFormat(reader.WaveFormat)))
                    {
                        WaveFileWriter.CreateWaveFile(converted, resampler);
                    }
                }

                return converted;
            }
            else
                return path;
        }

        /// <summary>
        /// 创建输出格式
        /// </summary>
        /// <param name="inputFormat">inputFormat</param>
        /// <returns>WaveFormat</returns>
        private static WaveFormat CreateOutputFormat(WaveFormat inputFormat)
        {
            // A PCM format with the decoder's sample rate, bit depth and channel count, so the
            // resampler changes only the encoding.
            return new WaveFormat(inputFormat.SampleRate, inputFormat.BitsPerSample, inputFormat.Channels);
        }

        /// <summary>
        /// 拆分音频文件
        /// </summary>
        /// <param name="_splitPositions">_splitPositions</param>
        /// <param name="temp">temp</param>
        internal static void splitFile(List<TimeSpan> _splitPositions, string temp)
        {
            // The parts folder is the path minus its last four characters. For example
            // "D:\x\talk.mp3" gives "D:\x\talk", which receives 1.mp3, 2.mp3 and so on.
            string path = temp.Substring(0, temp.Length - 4);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.DirectoryInfo diR = new System.IO.DirectoryInfo(path);
                diR.Create();
            }
            // N split positions give N+1 parts, and the source is reopened for each part.
            for (int i = 0; i < _splitPositions.Count + 1; i++)
            {
                using (var reader = new MediaFoundationReader(temp))
                {
                    WaveOffsetStream stream = new WaveOffsetStream(reader);
                    // Read before SourceLength is changed below, so it holds the full source
                    // length.
                    TimeSpan totalLength = stream.SourceLength;
                    stream.StartTime = new TimeSpan(0, 0, 0);
                    if (i > 0)
                    {
                        stream.SourceOffset = _splitPositions.ElementAt(i - 1);
                    }
                    else
                    {
                        stream.SourceOffset = new TimeSpan(0, 0, 0);
                    }
                    // With positions [10s, 25s] and a 40s source, the parts are 0–10s, 10–25s and
                    // 25–40s. Positions must ascend and lie inside the source, or a length goes
                    // negative.
                    if (i > 0)
                    {
                        if (i == _splitPositions.Count)
                        {
                            stream.SourceLength = totalLength - _splitPositions.ElementAt(i - 1);
                        }
                        else
                        {
                            stream.SourceLength = _splitPositions.ElementAt(i) - _splitPositions.ElementAt(i - 1);
                        }
                    }
                    else
                    {
                        // An empty position list throws here.
                        stream.SourceLength = _splitPositions.ElementAt(0);
                    }
                    // The samples pass through the 32-bit float mixer and back to 16-bit for the
                    // LAME writer, which encodes with a bit rate argument of 32.
                    WaveChannel32 chan = new WaveChannel32(stream);
                    WaveMixerStream32 waveMixerStream = new WaveMixerStream32();
                    waveMixerStream.AddInputStream(chan);
                    Wave32To16Stream stereo2 = new Wave32To16Stream(waveMixerStream);
                    using (LameMP3FileWriter output = new LameMP3FileWriter(temp.Substring(0, temp.Length - 4) + @"//" + (i + 1) + ".mp3", stereo2.WaveFormat, 32, null))
                    {
                        stereo2.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>
        /// 智能选择拆分位置
        /// </summary>
        /// <param name="tempLi">待拆分列表</param>
        internal static List<TimeSpan> IntelligenceSplit(List<TimeSpan> tempLi)
        {
            List<TimeSpan> li = new List<TimeSpan>();
            if (tempLi.Count > 0) {
                li.Add(tempLi.ElementAt(0));
            }
            for (int i = 1; i < tempLi.Count; i++)
            {
                TimeSpan temps0 = tempLi.ElementAt(i - 1);
                TimeSpan temps1 = tempLi.ElementAt(i);
                // temps0 stays fixed while temps1 moves ahead. For example, [0, 2, 4, 8, 20] skips
                // 2 and 4 (under 5s after 0) and keeps 8, then keeps 20, giving [0, 8, 20].
                while (temps1.Subtract(temps0).CompareTo(new TimeSpan(0, 0, 5)) < 0)
                {
                    i++;
                    // Running off the end still adds the last element, so the final gap can be
                    // under 5 seconds. For example, [0, 10, 12] stays [0, 10, 12].
                    if (i >= tempLi.Count)
                    {
                        break;
                    }
                    temps1 = tempLi.ElementAt(i);
                }
                li.Add(temps1);
            }
            for (int i = 1; i < li.Count; )
            {
                TimeSpan temps0 = li.ElementAt(i - 1);
                TimeSpan temps1 = li.ElementAt(i);
                // The later point is removed and replaced by SplitBig's list, which ends with that
                // same point. i then jumps past the inserted items so they are not re-checked.
                if (temps1.Subtract(temps0).CompareTo(new TimeSpan(0, 1, 0)) > 0)
                {
                    li.RemoveAt(i);
                    List<TimeSpan> spli = SplitBig(temps0, temps1);
                    li.InsertRange(i, spli);
                    i += spli.Count;
                }
                else
                {
                    i++;
                }
            }
            return li;
        }

        /// <summary>
        ///  拆分比较大的
        /// </summary>
        /// <param name="ts0"></param>
        /// <param name="ts1"></param>
        /// <returns></returns>
        private static List<TimeSpan> SplitBig(TimeSpan ts0, TimeSpan ts1)
        {
            List<TimeSpan> li = new List<TimeSpan>();
            TimeSpan step = new TimeSpan(0, 0, 60);
            TimeSpan temp = ts0;
            while (temp.CompareTo(ts1) < 0)
            {
                temp = temp.Add(step);
                if (temp > ts1)
                {
                    li.Add(ts1);
                }
                else
                {
                    li.Add(temp);
                }
            }
            return li;
        }
    }
}
