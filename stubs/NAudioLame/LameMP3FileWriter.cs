// 替代 NAudio.Lame（LAME MP3 编码，Windows 原生库，本地源不提供）：只含程序调用的成员（CommonTools、DubPage、TimerListPage、WorksPage）。
// 写入的 PCM 数据交给程序自带的 bin//ffmpeg.exe（与 FFmpegUtil 同一个程序）编码成 MP3。
using System;
using System.Diagnostics;
using System.IO;
using NAudio.Wave;

namespace NAudio.Lame
{
    /// <summary>
    /// 编码预设（ABR_xxx 为平均比特率 kbps）
    /// </summary>
    public enum LAMEPreset
    {
        ABR_128 = 128,
    }

    public class LameMP3FileWriter : Stream
    {
        private Process p;

        /// <param name="quality">编码预设</param>
        public LameMP3FileWriter(string outFileName, WaveFormat format, LAMEPreset quality)
            : this(outFileName, format, (int)quality)
        {
        }

        /// <param name="outFileName">MP3 文件</param>
        /// <param name="format">写入数据的格式（PCM 或 IEEE float）</param>
        /// <param name="bitRate">比特率 kbps</param>
        /// <param name="id3">ID3 标签（不写）</param>
        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate, object id3 = null)
        {
            string fmt = format.Encoding == WaveFormatEncoding.IeeeFloat ? "f32le" : (format.BitsPerSample == 8 ? "u8" : "s" + format.BitsPerSample + "le");
            p = new Process();
            p.StartInfo.FileName = "bin//ffmpeg.exe";
            p.StartInfo.Arguments = "-y -loglevel error -f " + fmt + " -ar " + format.SampleRate + " -ac " + format.Channels + " -i - -b:a " + bitRate + "k -f mp3 \"" + outFileName + "\"";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardInput = true;
            p.Start();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            p.StandardInput.BaseStream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && p != null)
            {
                // NAudio.Lame encodes in-process. Here the MP3 is complete only once ffmpeg has
                // read end of input and exited, so Dispose blocks on WaitForExit. The exit code is
                // never read, so a failed encode raises no error.
                p.StandardInput.Close();
                p.WaitForExit();
                p.Dispose();
                p = null;
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { p.StandardInput.BaseStream.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
