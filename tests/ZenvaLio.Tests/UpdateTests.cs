/*
 * The extern alias gives access to CommonTools in the updater assembly. The test builds a new
 * folder and an app folder under temp, copies top-level files, then copies child folders, and
 * checks the result after each step.
 */
extern alias updater;
using System.IO;
using Xunit;
using UpdateTools = updater::elteNia.util.CommonTools;

namespace ZenvaLio.Tests
{
    /// <summary>
    /// 更新程序的复制规则：新文件覆盖旧文件，只复制一级子目录
    /// </summary>
    public class UpdateTests
    {
        [Fact]
        public void UpdateCopiesFilesOverOldOnesAndFirstLevelFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string from = Path.Combine(root, "new"), to = Path.Combine(root, "app");
            Directory.CreateDirectory(Path.Combine(from, "bin", "deep"));
            Directory.CreateDirectory(to);
            File.WriteAllText(Path.Combine(from, "ZenvaLio.exe"), "new");
            File.WriteAllText(Path.Combine(from, "bin", "ffmpeg.exe"), "ffmpeg");
            File.WriteAllText(Path.Combine(from, "bin", "deep", "x.dll"), "x");
            File.WriteAllText(Path.Combine(to, "ZenvaLio.exe"), "old");

            // The old ZenvaLio.exe is overwritten. This call copies files only, so bin must not
            // exist yet.
            UpdateTools.CopyDirFiles(from, to, "*.*");
            Assert.Equal("new", File.ReadAllText(Path.Combine(to, "ZenvaLio.exe")));
            Assert.False(Directory.Exists(Path.Combine(to, "bin")));

            // This copies just one level of folders: bin/ffmpeg.exe arrives, but bin/deep does
            // not.
            UpdateTools.CopyChildDir(from, to);
            Assert.Equal("ffmpeg", File.ReadAllText(Path.Combine(to, "bin", "ffmpeg.exe")));
            Assert.False(Directory.Exists(Path.Combine(to, "bin", "deep")));
            Directory.Delete(root, true);
        }
    }
}
