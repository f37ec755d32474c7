/*
 * xUnit tests for the low-level helpers: text encoding detection, line-list files, SRT round
 * trips, file handles after a failed Word read or download, WAV headers, AES, JSON files, SQLite
 * and the messenger. Each instance makes a random temp folder in its constructor and deletes it
 * recursively in Dispose. xUnit builds one instance per test, so tests that write under root do
 * not share files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;
using Xunit;
using ZenvaLio.util;

namespace ZenvaLio.Tests
{
    /// <summary>
    /// 底层工具：文本编码、字幕、wav 头、AES、Json 文件、SQLite、消息
    /// </summary>
    public class BaseTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public BaseTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void TxtReadGuessesUtf8AndLeavesGbkToSystemCodePage()
        {
            string utf8 = Path.Combine(root, "utf8.txt"), gbk = Path.Combine(root, "gbk.txt"), utf16 = Path.Combine(root, "utf16.txt"), utf16be = Path.Combine(root, "utf16be.txt");
            File.WriteAllBytes(utf8, new UTF8Encoding(false).GetBytes("欢迎光临"));
            File.WriteAllBytes(gbk, Encoding.GetEncoding(936).GetBytes("欢迎光临"));
            // Little-endian BOM FF FE and one UTF-16 code unit; the next file holds the same unit
            // with the big-endian BOM FE FF, so only the BOM tells the two apart.
            File.WriteAllBytes(utf16, new byte[] { 0xFF, 0xFE, 0x22, 0x6B });
            File.WriteAllBytes(utf16be, new byte[] { 0xFE, 0xFF, 0x6B, 0x22 });

            Assert.Equal("欢迎光临", TxtUtil.TxtRead(utf8));
            // Mono 的 Encoding.Default 就是 UTF-8，所以直接看 UTF-8 的判断
            var isUtf8 = typeof(EncodingType).GetMethod("IsUTF8Bytes", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.True((bool)isUtf8.Invoke(null, new object[] { File.ReadAllBytes(utf8) }));
            Assert.False((bool)isUtf8.Invoke(null, new object[] { File.ReadAllBytes(gbk) }));
            // 末字节像多字节的首字节（如 1252 编码的 "café"）：不是 UTF-8，不抛异常
            Assert.False((bool)isUtf8.Invoke(null, new object[] { Encoding.GetEncoding(1252).GetBytes("café") }));
            // A file with no BOM that fails the UTF-8 check falls back to Encoding.Default,
            // whatever the system code page is.
            Assert.Equal(Encoding.Default, EncodingType.GetType(gbk));
            Assert.Equal(Encoding.Unicode, EncodingType.GetType(utf16));
            Assert.Equal(Encoding.BigEndianUnicode, EncodingType.GetType(utf16be));
            // A missing file yields null rather than an exception.
            Assert.Null(TxtUtil.TxtRead(Path.Combine(root, "missing.txt")));
        }

        [Fact]
        public void TxtLinesAreAddedOnceRemovedOnceAndBlanksSkipped()
        {
            string file = root + "\\txt\\bg.txt";
            TxtUtil.AppendDirectory(file, "商超");
            // Adding the same line twice keeps one copy, and lines stay in the order they were
            // first added.
            TxtUtil.AppendDirectory(file, "商超");
            TxtUtil.AppendDirectory(file, "节日祝福");

            Assert.Equal(new[] { "商超", "节日祝福" }, TxtUtil.ReadAllLines(file));
            // RemoveDirectory reports whether a line was actually removed: true the first time,
            // false once it is gone.
            Assert.True(TxtUtil.RemoveDirectory(file, "商超"));
            Assert.False(TxtUtil.RemoveDirectory(file, "商超"));
            Assert.Equal(new[] { "节日祝福" }, TxtUtil.ReadAllLines(file));
        }

        [Fact]
        public void SrtWrittenIsReadBack()
        {
            string file = Path.Combine(root, "a.srt");
            // WriteSrtFile returns true on success; the Index 7 given here reads back as 1, so cue
            // numbers come from position, not from the Srt objects.
            Assert.True(SrtUtil.WriteSrtFile(new ObservableCollection<Srt> {
                new Srt { Index = 7, StartTime = "00:00:00,000", EndTime = "00:00:02,500", Content = "第一句\r\n下半句" },
                new Srt { StartTime = "00:00:02,500", EndTime = "00:00:05,270", Content = "第二句" } }, file));
            // 末尾多余的空行和没有时间的一条不影响前面的字幕
            File.AppendAllText(file, "\r\n\r\n3\r\n第三句\r\n");

            List<Srt> li;
            // 别的程序只读打开着也能读取
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                li = SrtUtil.ReadSrtFile(file);
            // Only the two timed cues are read; the trailing numbered line with no time line adds
            // no cue.
            Assert.Equal(2, li.Count);
            Assert.Equal(1, li[0].Index);
            Assert.Equal("第一句\r\n下半句", li[0].Content);
            Assert.Equal("00:00:05,270", li[1].EndTime);
            Assert.Equal("第二句", li[1].Content);
            // Writing into a folder that does not exist returns false instead of throwing.
            Assert.False(SrtUtil.WriteSrtFile(new ObservableCollection<Srt>(li), Path.Combine(root, "none", "a.srt")));
        }

        [Fact]
        public void WordReadLeavesTheFileFree()
        {
            // 批量页把 .doc 也交给它：读不了时抛异常，文件也不再被占用
            string file = Path.Combine(root, "a.doc");
            File.WriteAllText(file, "旧版 Word 文件");
            Assert.ThrowsAny<Exception>(() => WordUtil.WordRead(file));
            // Opening with FileShare.None throws if WordRead left a handle open, which is what
            // this line checks.
            File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        }

        [Fact]
        public void FailedDownloadLeavesTheTempFileFree()
        {
            // Nothing listens on port 1 of the loopback address, so the download fails and returns
            // false.
            Assert.False(OperateHttpWeb.HttpDownload("http://127.0.0.1:1/a.mp3", Path.Combine(root, "a.mp3")));
            // The download goes to temp/<name>.temp under the target folder; after the failure
            // that file must still exist and open exclusively, so no stream was left open.
            File.Open(Path.Combine(root, "temp", "a.mp3.temp"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        }

        [Fact]
        public void WaveHeaderMakesAFileNAudioReads()
        {
            string file = Path.Combine(root, "a.wav");
            byte[] header = WaveHeaderUtil.getWaveFileHeader(16000, 1, 16, 32000, 32044);
            using (var fs = File.Create(file))
            {
                fs.Write(header, 0, header.Length);
                fs.Write(new byte[32000], 0, 32000);
            }

            // The RIFF size at byte 4 is the file length minus the 8-byte RIFF header: 32000 data
            // bytes + 44-byte header = 32044, minus 8 = 32036.
            Assert.Equal(32036, BitConverter.ToInt32(header, 4));
            using (var reader = new NAudio.Wave.WaveFileReader(file))
            {
                Assert.Equal(16000, reader.WaveFormat.SampleRate);
                // Block align for mono 16-bit is 1 × 16 / 8 = 2 bytes; Length is the 32000 data
                // bytes written after the header.
                Assert.Equal(2, reader.WaveFormat.BlockAlign);
                Assert.Equal(32000, reader.Length);
            }
        }

        [Fact]
        public void AesDecryptsWhatItEncrypts()
        {
            string secret = AESUtil.AesEncrypt("今日特价：苹果5元一斤", AESUtil.AESPW);

            Assert.NotEqual("今日特价：苹果5元一斤", secret);
            Assert.Equal("今日特价：苹果5元一斤", AESUtil.AesDecrypt(secret, AESUtil.AESPW));
            // Empty input gives null rather than an encrypted empty string.
            Assert.Null(AESUtil.AesEncrypt("", AESUtil.AESPW));
        }

        [Fact]
        public void JsonFileIsReplacedAndMissingReadsEmpty()
        {
            string file = root + "\\timer\\task.txt";
            JsonFileHelper.Write(file, "[1]");
            // The second write replaces the file content instead of appending to it.
            JsonFileHelper.Write(file, "[]");

            Assert.Equal("[]", JsonFileHelper.Read(file));
            // A missing file reads as an empty string, not null.
            Assert.Equal(string.Empty, JsonFileHelper.Read(root + "\\timer\\none.txt"));
        }

        [Fact]
        public void SqLiteInsertsReadsUpdatesAndDeletes()
        {
            var db = new SqLiteHelper(Path.Combine(root, "mydb.db"));
            // 每次启动都建表：表已存在时不出错
            for (int i = 0; i < 2; i++)
                db.CreateTable("cache_table", new[] { "id", "voice_name", "speed", "volume", "pitch", "rdn", "ptext" },
                    new[] { "TEXT", "TEXT", "INTEGER", "INTEGER", "INTEGER", "INTEGER", "TEXT" });
            // InsertValues takes plain values and quotes them itself, so the apostrophe here is
            // stored as is; ReadTable below instead takes SQL literals with their own quotes and
            // doubled apostrophes.
            db.InsertValues("cache_table", new[] { "a.mp3", "my_xiaoyan", "50", "50", "50", "0", "店长's 特价" });
            // null 写为空串，读取时 GetString 不出错
            db.InsertValues("cache_table", new[] { "dub001", null, "50", "50", "50", "0", "" });
            string[] where = { "voice_name", "speed", "ptext" }, ops = { "=", "=", "=" };
            // Values are literal SQL text: strings carry their quotes and a single quote is
            // doubled, numbers go bare.
            string[] values = { "'my_xiaoyan'", "50", "'店长''s 特价'" };

            var r = db.ReadTable("cache_table", new[] { "id" }, where, ops, values);
            Assert.True(r.Read());
            Assert.Equal("a.mp3", r.GetString(r.GetOrdinal("id")));
            r.Close();

            // UpdateValues takes the key value unquoted, unlike the read and delete calls, which
            // pass quoted literals.
            db.UpdateValues("cache_table", new[] { "ptext" }, new[] { "新文本" }, "id", "dub001", "=");
            // Deletes every row whose id is not dub001, so only the dub001 row remains.
            db.DeleteValuesAND("cache_table", new[] { "id" }, new[] { "'dub001'" }, new[] { "!=" });
            // The conditions are joined with OR and the last argument orders the rows; since only
            // dub001 remains, exactly one row comes back.
            r = db.ReadTableOr("cache_table", new[] { "id", "ptext", "voice_name" }, new[] { "id", "id" }, new[] { "=", "=" }, new[] { "'a.mp3'", "'dub001'" }, "order by id");
            Assert.True(r.Read());
            Assert.Equal("dub001", r.GetString(0));
            Assert.Equal("新文本", r.GetString(1));
            Assert.Equal("", r.GetString(2));
            Assert.False(r.Read());
            r.Close();
        }

        [Fact]
        public void MessengerDeliversByTokenAndType()
        {
            int got = 0, other = 0;
            // Messenger.Default is shared across the process, so the tokens carry the test name to
            // keep other tests' handlers from receiving these messages.
            sing_broadcast.Messenger.Default.Register<int>(1, x => got += x, "BaseTests.token");
            sing_broadcast.Messenger.Default.Register<int>(1, x => other++, "BaseTests.other");
            sing_broadcast.Messenger.Default.Register<string>(this, x => other++, "BaseTests.token");

            // Only the int handler with the same token runs; the int handler on the other token
            // and the string handler on the same token are skipped, so got is 5 and other stays 0.
            sing_broadcast.Messenger.Default.Send(5, "BaseTests.token");
            Assert.Equal(5, got);
            Assert.Equal(0, other);
        }
    }
}
