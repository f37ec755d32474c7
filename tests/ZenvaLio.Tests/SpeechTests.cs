/*
 * xUnit tests for how dubbing script text is split into parts, for the ffmpeg-based convert, cut,
 * join, volume and mix steps, WAV concatenation, mix failure handling and the iFlytek auth URL.
 * Audio fixtures are 440 Hz sine tones that WriteTone writes with NAudio, and tests that touch
 * disk make their own random folder with NewTempDir. The ffmpeg test links /usr/bin/ffmpeg in as
 * bin/ffmpeg.exe under a temp folder, makes that folder the current directory, and restores the
 * old directory in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using elteNia.business;
using elteNia.model;
using elteNia.util;
using NAudio.Wave;
using Xunit;
using ZenvaLio.util;

namespace ZenvaLio.Tests
{
    /// <summary>
    /// 配音脚本的解析规则，混音（doMix4XP）依赖的 ffmpeg 操作，背景循环用的 wav 拼接，混音失败的上报和讯飞鉴权地址
    /// </summary>
    public class SpeechTests
    {
        [Fact]
        public void ScriptGivesPausesTonesAndDropsPunctuationOnlyParts()
        {
            var p = new KDXFText2SoundParamter { Voice_name = "baidu_0" };
            // A bracket starting with = stays in the text; a number with 秒 becomes a silent part
            // of that length; a known sound name becomes a file part; the trailing part of
            // punctuation only is dropped.
            p.Ptext = "你好[=hao3]世界[1.5秒]再见[经典提示音]。";
            var parts = p.getAllPart();
            Assert.Equal(new[] { "你好[=hao3]世界", "", "再见", "" }, parts.Select(x => x.Text));
            Assert.Equal(TimeSpan.FromSeconds(1.5), parts[1].Time);
            // The named tone maps to bg/a.wav with a fixed Time of 3 seconds.
            Assert.Equal("bg/a.wav", parts[3].FileName);
            Assert.Equal(TimeSpan.FromSeconds(3), parts[3].Time);
        }

        [Fact]
        public void LongTextIsCutAtPunctuationByTheVoiceLimit()
        {
            // Twenty groups of nine characters and a comma make 200 characters.
            string text = string.Concat(Enumerable.Repeat("一二三四五六七八九，", 20));
            var p = new KDXFText2SoundParamter { Voice_name = "ali_xiaoyun" };
            p.Ptext = text;
            var parts = p.getAllPart();
            // Cuts fall at commas: two parts of 9 groups (90 characters) and the remaining 20, and
            // joining the parts gives back the original text.
            Assert.Equal(new[] { 90, 90, 20 }, parts.Select(x => x.Text.Length));
            Assert.Equal(text, string.Concat(parts.Select(x => x.Text)));
        }

        [Fact]
        public void InsertedFileMarkerTakesOnlyItsOwnBrackets()
        {
            string dir = NewTempDir();
            string wav = Path.Combine(dir, "ding.wav");
            WriteTone(wav, 16000, 1, 1);
            var p = new KDXFText2SoundParamter { Voice_name = "baidu_0" };
            // 文件时长由 Media Foundation 读取，Mono 下没有它：此时只检查标记前的文本
            var ex = Record.Exception(() => p.Ptext = "你好[=hao3]世界[" + wav + "]");
            var parts = p.getAllPart();
            Assert.Equal("你好[=hao3]世界", parts[0].Text);
            // Only when the length could be read: part 1 is the file itself, 1 second long to one
            // decimal place.
            if (ex == null)
            {
                Assert.Equal(wav, parts[1].FileName);
                Assert.Equal(1, parts[1].Time.TotalSeconds, 1);
            }
        }

        [Fact]
        public void FFmpegConvertCutJoinVolumeAndMixAsTheXPMixUsesThem()
        {
            string dir = NewTempDir();
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            Directory.CreateDirectory(Path.Combine(dir, "temp"));
            Process.Start("ln", "-s /usr/bin/ffmpeg " + Path.Combine(dir, "bin", "ffmpeg.exe")).WaitForExit();
            string cwd = Environment.CurrentDirectory;
            // Relative paths below resolve against dir; finally restores the old directory because
            // the current directory belongs to the whole process and other tests run in it.
            Environment.CurrentDirectory = dir;
            try
            {
                string mute = Path.Combine(dir, "mute.wav");
                // The voice file is 44.1 kHz stereo for 1 s; mute.wav is 16 kHz mono for 1 s.
                WriteTone("voice.wav", 44100, 2, 1);
                WriteTone(mute, 16000, 1, 1);
                // 人声转 16k 单声道，静音段从 mute.wav 截取，wav 段以绝对路径拼接
                FFmpegUtil.Convert("voice.wav", "temp/0temp.wav", 16000, 16, 1, false);
                FFmpegUtil.GetSegment(mute, "temp/1temp.wav", TimeSpan.Zero, TimeSpan.FromSeconds(0.5), false);
                // 输出路径带空格时，列表文件的路径也要整体传给 ffmpeg
                FFmpegUtil.join(new List<string> { "temp/0temp.wav", "temp/1temp.wav", mute }, "my sound.wav");
                using (var r = new WaveFileReader("my sound.wav"))
                {
                    Assert.Equal(16000, r.WaveFormat.SampleRate);
                    Assert.Equal(1, r.WaveFormat.Channels);
                    // 1 s of converted voice + 0.5 s cut + 1 s of mute.wav = 2.5 s, allowed ±0.1.
                    Assert.InRange(r.TotalTime.TotalSeconds, 2.4, 2.6);
                }
                // 背景音量 100 即原音量
                FFmpegUtil.volume(mute, "bgSound.wav", 100);
                // At volume 100 the peak of the first channel matches to two decimal places.
                Assert.Equal(Peak(mute), Peak("bgSound.wav"), 2);
                FFmpegUtil.Mix("my sound.wav", "bgSound.wav", "out.wav");
                using (var r = new WaveFileReader("out.wav"))
                {
                    // The mix keeps the 2.5 s length of the voice file, not the 1 s length of the
                    // background.
                    Assert.InRange(r.TotalTime.TotalSeconds, 2.4, 2.6);
                }
                // 没有音频流的文件不是所要的格式
                Assert.False(FFmpegUtil.IsWaveFormat("none.wav", 16000, 16, 1));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void CombineWavLaysFilesEndToEnd()
        {
            string dir = NewTempDir();
            string a = Path.Combine(dir, "a.wav"), b = Path.Combine(dir, "b.wav"), outFile = Path.Combine(dir, "ab.wav");
            WriteTone(a, 16000, 2, 1);
            WriteTone(b, 16000, 2, 0.5);
            // a (1 s) + b (0.5 s) + a (1 s) = exactly 2.5 s, since all three are 16 kHz stereo.
            AudioUtil.CombineWav(new List<string> { a, b, a }, outFile);
            using (var r = new WaveFileReader(outFile))
            {
                Assert.Equal(TimeSpan.FromSeconds(2.5), r.TotalTime);
            }
        }

        [Fact]
        public void MixFailureIsThrownNotReturnedAsTheOutFile()
        {
            var mix = new MixSoundAndBackground(new MixProperties(), new MixProperties());
            var parts = new List<Part> { new Part { FileName = Path.Combine(NewTempDir(), "missing.wav") } };
            // doMix must throw rather than return a path, so a caller cannot take a failed mix for
            // its output.
            Assert.ThrowsAny<Exception>(() => mix.doMix(parts, true));
        }

        [Fact]
        public void IFlyAuthUrlEscapesItsQueryValues()
        {
            string url = IFlyAuth.getAuthUrl("wss://tts-api.xfyun.cn/v2/tts", "secret", "0123456789abcdef", "tts-api.xfyun.cn");
            // 日期里的空格、逗号和 base64 里的 + / 都要转义，服务端才能解出原值
            Assert.DoesNotMatch("[ ,+/]", url.Substring(url.IndexOf('?')));
            // Takes the authorization value up to the next &, unescapes it and decodes it from
            // Base64; the third argument must appear there as the username.
            string auth = url.Substring(url.IndexOf("authorization=") + "authorization=".Length).Split('&')[0];
            Assert.Contains("username=\"0123456789abcdef\"", Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(auth))));
        }

        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void WriteTone(string file, int rate, int channels, double seconds)
        {
            using (var w = new WaveFileWriter(file, new WaveFormat(rate, 16, channels)))
            {
                // Writes rate × seconds frames, e.g. 8000 for 0.5 s at 16000; each frame puts the
                // same 0.5-amplitude sample on every channel.
                for (int i = 0; i < rate * seconds; i++)
                    for (int c = 0; c < channels; c++)
                        w.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * 440 * i / rate)));
            }
        }

        private static float Peak(string file)
        {
            float peak = 0;
            float[] frame;
            using (var r = new WaveFileReader(file))
            {
                // Reads frame by frame until null and keeps the largest absolute value of channel
                // 0 only.
                while ((frame = r.ReadNextSampleFrame()) != null)
                    peak = Math.Max(peak, Math.Abs(frame[0]));
            }
            return peak;
        }
    }
}
