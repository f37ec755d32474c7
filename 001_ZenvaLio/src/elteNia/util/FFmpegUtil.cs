/*
 * Wraps the ffmpeg executable for audio work. Each method quotes its file paths, fills an argument
 * template, starts ffmpeg without a window and waits for it to exit. The probing methods read
 * standard error, where ffmpeg prints stream details, and parse the duration or format from that
 * text. Most editing methods delete the target first and drain standard error before waiting.
 * Every call is synchronous, and the methods share only the executable path and the templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace elteNia.util
{
    class FFmpegUtil
    {


        /// <summary>
        /// Relative path, resolved against the current working directory when ffmpeg is started.
        /// </summary>
        private static string ffmpegfile = "bin//ffmpeg.exe";

        /// <summary>
        /// {1} is the start time and {2} is a length, not an end time. Both are given as hh:mm:ss.fff.
        /// </summary>
        private static string _getSegment = "-i {0} -ss {1} -t {2} -acodec copy {3}";

        /// <summary>
        /// {0} is the input, {1} the sample rate for -ar, {2} the channel count for -ac and {3} the
        /// output; the output format follows the target's extension.
        /// </summary>
        private static string _convert = "-i {0} -ar {1} -ac {2} {3}";

        /// <summary>
        /// Concat demuxer over a list file. -safe 0 lets the list hold absolute paths, and -c copy
        /// joins without re-encoding, so the inputs need matching codecs.
        /// </summary>
        private static string _join = "-f concat -safe 0 -i {0} -c copy {1}";

        /// <summary>
        /// duration=first makes the mix as long as the first input; dropout_transition=2 is the
        /// transition length in seconds when an input ends.
        /// </summary>
        private static string _mix = "-i {0} -i {1} -filter_complex amix=inputs=2:duration=first:dropout_transition=2 {2}";

        /// <summary>
        /// {1} is a gain factor such as 0.5.
        /// </summary>
        private static string _volume = "-i {0} -af volume={1} {2}";

        private static string _increaseVolume = "-i {0} -filter:a \"volume={1}\" {2}";

        /// <summary>
        /// Runs ffmpeg with only -i, which prints the input's details to standard error and exits;
        /// the Duration field is then read from that text.
        /// </summary>
        public static TimeSpan GetVideoDuration(string sourceFile)
        {
            sourceFile = "\"" + sourceFile + "\"";
            TimeSpan ts = new TimeSpan(0, 0, 0);
            using (Process p = new Process())
            {
                string strOutput = string.Empty;
                string strError = string.Empty;

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ffmpegfile;
                p.StartInfo.Arguments = "-i " + sourceFile;


                p.Start();

                StreamReader reader = p.StandardError;//截取输出流

                string error = reader.ReadToEnd();
                p.WaitForExit();//等待程序执行完退出进程

                // Takes the eight characters after "Duration: ", so "Duration: 00:14:37.12" gives
                // "00:14:37" and the hundredths are dropped. When that text does not parse,
                // TryParse sets ts to zero.
                TimeSpan.TryParse(error.Substring(error.IndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length), out ts);
            }
            //Duration: 00:14:37.12, start: 0.000000, bitrate: 722 kb/s
            //Duration: 00:00:02.26, start: 0.074000, bitrate: 380 kb/s


            return ts;
        }


        /// <summary>
        /// Re-encodes sourceFile to targetFile at the given sample rate and channel count. With
        /// isMp2 the output is forced to mp2 whatever the extension.
        /// </summary>
        public static bool Convert(string sourceFile, string targetFile, int rate = 16000, int bits = 16, int channels = 1, Boolean isMp2 = false)
        {
            try
            {
                string convert = _convert;
                if (isMp2)
                {
                    convert = "-i {0} -f mp2 -ar {1} -ac {2} {3}";
                }
                sourceFile = "\"" + sourceFile + "\"";
                // Existence is checked before quoting, because the quoted string is not a usable
                // file name. The old target is removed so ffmpeg does not meet an existing output
                // file.
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }
                targetFile = "\"" + targetFile + "\"";
                using (Process p = new Process())
                {

                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.FileName = ffmpegfile;
                    p.StartInfo.Arguments = string.Format(convert, sourceFile, rate, channels, targetFile);
                    // Output is not redirected here, so there is no pipe to drain before
                    // WaitForExit.
                    p.Start();

                    p.WaitForExit();//等待程序执行完退出进程
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
            // Errors are only written to the console; the method returns true in every case.
            return true;
        }
        /// <summary>
        /// Probes the file the same way as GetVideoDuration. Returns true only when the text from
        /// the first "Audio:" onward contains the expected rate, sample format and layout. Example:
        /// 16000, 16, 1 looks for "16000 Hz", "s16p" and "mono"; any channel count above 1 looks
        /// for "stereo".
        /// </summary>
        internal static bool IsWaveFormat(string sourceFile, int rate, int bits, int channels)
        {
            sourceFile = "\"" + sourceFile + "\"";
            String channelsStr = "mono";
            if (channels > 1)
            {
                channelsStr = "stereo";
            }
            String rateStr = string.Format("{0} Hz", rate);
            String bitsStr = string.Format("s{0}p", bits);
            Boolean rs = false;
            using (Process p = new Process())
            {
                string strOutput = string.Empty;
                string error = string.Empty;

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ffmpegfile;
                p.StartInfo.Arguments = "-i " + sourceFile;


                p.Start();
                StreamReader reader = p.StandardError;//截取输出流

                string result = reader.ReadToEnd();
                p.WaitForExit();//等待程序执行完退出进程

                // Output without "Audio:" (no audio stream, or an unreadable file) is not the format.
                error = result.IndexOf("Audio:") < 0 ? string.Empty : result.Substring(result.IndexOf("Audio:"));
                if (error.Contains(rateStr) && error.Contains(bitsStr) && error.Contains(channelsStr))
                {
                    rs = true;
                }
            }
            return rs;
        }

        /// <summary>
        /// Cuts the span from start to end out of sourceFile with stream copy, so the audio is not
        /// re-encoded.
        /// </summary>
        internal static void GetSegment(string sourceFile, string targetFile, TimeSpan start, TimeSpan end, Boolean isMp2 = false)
        {
            string getSegment = _getSegment;
            if (isMp2)
            {
                getSegment = "-i {0} -ss {1} -t {2} -f mp2 -acodec copy {3}";
            }
            sourceFile = "\"" + sourceFile + "\"";
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            targetFile = "\"" + targetFile + "\"";

            // -t expects a length, so start is subtracted from end.
            TimeSpan timeSpansubtract = end.Subtract(start);
            using (Process p = new Process())
            {

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ffmpegfile;
                // The custom format prints hours, minutes, seconds and milliseconds only, so whole
                // days of a TimeSpan are not printed. Example: start 00:01:05 and end 00:01:30
                // give -ss 00:01:05.000 -t 00:00:25.000.
                p.StartInfo.Arguments = string.Format(getSegment, sourceFile, start.ToString("hh\\:mm\\:ss\\.fff"), timeSpansubtract.ToString("hh\\:mm\\:ss\\.fff"), targetFile);


                p.Start();

                StreamReader reader = p.StandardError;//截取输出流
                // 先读完输出，否则输出写满管道时 ffmpeg 会停住
                reader.ReadToEnd();
                p.WaitForExit();//等待程序执行完退出进程


            }
        }

        /// <summary>
        /// Writes a concat list named fileName plus ".txt", with one file '&lt;path&gt;' line per
        /// entry in list order. It then joins the entries into fileName.
        /// </summary>
        internal static void join(List<string> soundList, string fileName)
        {
            string txt = fileName + ".txt";
            FileStream fs = new FileStream(txt, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);

            foreach (string sound in soundList)
            {
                sw.WriteLine(string.Format("file '{0}'", sound));
            }
            sw.Flush();
            sw.Close();
            fs.Close();

            // The output is deleted only after the list is written. The list file stays on disk
            // afterwards.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            fileName = "\"" + fileName + "\"";
            using (Process p = new Process())
            {

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ffmpegfile;
                p.StartInfo.Arguments = string.Format(_join, "\"" + txt + "\"", fileName);


                p.Start();

                StreamReader reader = p.StandardError;//截取输出流
                reader.ReadToEnd();
                p.WaitForExit();//等待程序执行完退出进程


            }
        }

        /// <summary>
        /// Applies ffmpeg's volume filter with volume as a multiplier, for example 1.5 for 150
        /// percent.
        /// </summary>
        internal static void increaseVolume(string sourceFile, string targetFile, Single volume)
        {
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            sourceFile = "\"" + sourceFile + "\"";
            targetFile = "\"" + targetFile + "\"";


            using (Process p = new Process())
            {

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ffmpegfile;
                p.StartInfo.Arguments = string.Format(_increaseVolume, sourceFile, volume, targetFile);


                p.Start();

                StreamReader reader = p.StandardError;//截取输出流
                reader.ReadToEnd();
                p.WaitForExit();//等待程序执行完退出进程


            }
        }

        internal static void volume(string sourceFile, string targetFile, int volume)
        {
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            sourceFile = "\"" + sourceFile + "\"";
            targetFile = "\"" + targetFile + "\"";
            // volume 为 0-100 的百分比
            String vol = (volume / 100.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            using (Process p = new Process())
            {

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ffmpegfile;
                p.StartInfo.Arguments = string.Format(_volume, sourceFile, vol, targetFile);


                p.Start();

                StreamReader reader = p.StandardError;//截取输出流
                reader.ReadToEnd();
                p.WaitForExit();//等待程序执行完退出进程


            }
        }

        /// <summary>
        /// sound is the first input, so the mixed result takes its length, with bg underneath.
        /// </summary>
        internal static void Mix(string sound, string bg, string outFile)
        {
            if (File.Exists(outFile))
            {
                File.Delete(outFile);
            }
            sound = "\"" + sound + "\"";
            bg = "\"" + bg + "\"";
            outFile = "\"" + outFile + "\"";

            using (Process p = new Process())
            {

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = ffmpegfile;
                p.StartInfo.Arguments = string.Format(_mix, sound, bg, outFile);


                p.Start();

                StreamReader reader = p.StandardError;//截取输出流
                reader.ReadToEnd();
                p.WaitForExit();//等待程序执行完退出进程


            }
        }
    }
}
