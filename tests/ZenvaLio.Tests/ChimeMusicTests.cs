/*
 * Tests how a music job picks its next file by calling its private getNext through reflection.
 * NewJob builds the job, and each test sets its folder and play order through a TimePlayMusic.
 * Calls to Next on the same job are repeated, so the job has to keep its position between calls.
 * Each test creates a temp folder holding empty files and deletes it at the end.
 */
using System.IO;
using System.Reflection;
using Xunit;
using ZenvaLio.model;

namespace ZenvaLio.Tests
{
    /// <summary>
    /// 定时背景音乐任务选曲：顺序播放先 mp3 后 wav 循环；文件夹不存在时取数据目录 bg 下的同名文件夹
    /// </summary>
    public class ChimeMusicTests
    {
        /// <summary>
        /// The test compares only the file name of the returned path, so absolute and relative
        /// paths both pass.
        /// </summary>
        private static string Next(object job)
        {
            return (string)job.GetType().GetMethod("getNext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(job, null);
        }

        private static object NewJob(TimePlayMusic music)
        {
            // The true argument lets CreateInstance use a non-public parameterless constructor.
            // The private TimePlayMusic_ field is then set directly, so the job never sees a real
            // schedule.
            object job = System.Activator.CreateInstance(typeof(TimePlayMusic).Assembly.GetType("ZenvaLio.Quartz.PlayOrStopMusicJob"), true);
            job.GetType().GetField("TimePlayMusic_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(job, music);
            return job;
        }

        [Fact]
        public void SequentialOrderCyclesMp3ThenWav()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.mp3"), "");
            File.WriteAllText(Path.Combine(dir, "b.wav"), "");
            object job = NewJob(new TimePlayMusic { musicFullDir = dir, playOrder = "顺序" });

            // The third call must wrap back to the first file: a.mp3, b.wav, a.mp3.
            Assert.Equal("a.mp3", Path.GetFileName(Next(job)));
            Assert.Equal("b.wav", Path.GetFileName(Next(job)));
            Assert.Equal("a.mp3", Path.GetFileName(Next(job)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MissingFolderFallsBackToDataBgFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // This sets a static value, so the data folder stays changed for anything else that
            // reads Config later in the same run.
            Aliyun.OSS.Samples.Config.commonApplicationData = Path.Combine(root, "cad");
            Directory.CreateDirectory(Path.Combine(root, "cad", "bg", "商超"));
            File.WriteAllText(Path.Combine(root, "cad", "bg", "商超", "c.mp3"), "");
            // Only the last folder name, 商超, has to match. The missing parent folder is replaced
            // by cad/bg, where c.mp3 is found.
            object job = NewJob(new TimePlayMusic { musicFullDir = Path.Combine(root, "missing", "商超") });

            Assert.Equal("c.mp3", Path.GetFileName(Next(job)));
            Directory.Delete(root, true);
        }
    }
}
