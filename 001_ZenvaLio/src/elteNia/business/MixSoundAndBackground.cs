/*
 * Mixes a list of speech parts, played back to back, with a background track into out.wav under
 * Config.commonApplicationData. doMix does this in process with NAudio: transform2Same first
 * converts the inputs to .wav, each part becomes a mixer input offset by the summed length of the
 * parts before it, and AddOneBgSound lays pieces of the looping background under each part.
 * doMix4XP builds a similar result from intermediate files through FFmpegUtil. The isWbjy flag
 * leaves out the background, and isNTimes repeats the speech to fill the background's length.
 * transform2Mp3 encodes a file to MP3 at a location picked in a save dialog.
 */
using Aliyun.OSS.Samples;
using NAudio.MediaFoundation;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using elteNia.api;
using elteNia.model;
using elteNia.util;

namespace elteNia.business
{
    class MixSoundAndBackground
    {
        /// <summary>
        /// sound supplies the speech volume; bgSound supplies the background file and its two
        /// volumes. bgSound.FileName is rewritten during a mix, so an instance's background file
        /// changes after use.
        /// </summary>
        private MixProperties sound;
        private MixProperties bgSound;
        /// <summary>
        /// Every input is converted to this format (16 kHz, 16-bit, stereo) before it enters the
        /// mixer, so all mixer inputs share one format.
        /// </summary>
        private WaveFormat baseWaveFormat = new WaveFormat(16000, 16, 2);

        /// <summary>
        /// Leaves sound and bgSound null, while doMix reads sound for every speech part.
        /// </summary>
        public MixSoundAndBackground() { }

        public MixSoundAndBackground(MixProperties sound, MixProperties bgSound)
        {
            this.sound = sound;
            this.bgSound = bgSound;
        }
        /// <summary>
        /// Rewrites part.FileName and bgSound.FileName to resampled .wav files when their format
        /// differs from baseWaveFormat, and to .wav copies when they are ".mp3" in that format.
        /// Parts not ending in ".mp3" are left untouched. The
        /// background always goes to the same fixed file, so each run overwrites it.
        /// </summary>
        private Boolean transform2Same(List<Part> parts, bool isWbjy = false)
        {
            Boolean transToWav = false;
            try
            {
                foreach (Part part in parts)
                {
                    // Only parts whose name ends in ".mp3" are converted, and the check is
                    // case-sensitive; doMix4XP ignores case.
                    if (part.FileName != null && part.FileName.EndsWith(".mp3"))
                    {
                        using (var mediaReader = new MediaFoundationReader(part.FileName))
                        {
                            if (!baseWaveFormat.Equals(mediaReader.WaveFormat))
                            {
                                // Replace swaps every ".mp3" in the path, so a.mp3 becomes a.wav.
                                string wavFile = part.FileName.Replace(".mp3", ".wav");
                                using (var resampler = new MediaFoundationResampler(mediaReader, baseWaveFormat))
                                {
                                    WaveFileWriter.CreateWaveFile(wavFile, resampler);
                                }
                                part.FileName = wavFile;
                            }
                            else
                            {
                                // The same format is still written as .wav, because the mix reads wave files.
                                string wavFile = part.FileName.Replace(".mp3", ".wav");
                                WaveFileWriter.CreateWaveFile(wavFile, mediaReader);
                                part.FileName = wavFile;
                            }
                            transToWav = true;
                        }
                    }
                }
                // With isWbjy the background is neither read nor converted.
                if (!isWbjy)
                {
                    using (var mediaReader = new MediaFoundationReader(bgSound.FileName))
                    {
                        // An .mp3 background is always resampled to the fixed file, even when its
                        // format already matches.
                        if (!baseWaveFormat.Equals(mediaReader.WaveFormat) || bgSound.FileName.EndsWith(".mp3"))
                        {
                            var wavFilebg = System.IO.Path.Combine(Config.commonApplicationData, "baseWaveFormatbg.wav");
                            using (var resampler = new MediaFoundationResampler(mediaReader, baseWaveFormat))
                            {
                                WaveFileWriter.CreateWaveFile(wavFilebg, resampler);
                            }
                            bgSound.FileName = wavFilebg;
                        }
                        transToWav = true;
                    }
                }
            }
            catch (Exception ee)
            {
                throw ee;
            }
            return transToWav;
        }

        /// <summary>
        /// On failure the exception is written to the console and thrown on to the caller. In
        /// looping mode the caller's list is extended with the repeated parts.
        /// </summary>
        public String doMix(List<Part> parts, bool isWbjy = false,bool isNTimes =false)
        {

            // The return value is not used; after this call every .mp3 part and the background
            // point at .wav files that WaveFileReader can open.
            transform2Same(parts, isWbjy);
            string outFile = System.IO.Path.Combine(Config.commonApplicationData, "out.wav");
            try
            {
                WaveMixerStream32 mixer32 = new WaveMixerStream32();
                // AutoStop makes the mixer end when all its inputs run out instead of producing
                // endless silence.
                mixer32.AutoStop = true;

                // combineTime is the start time for the next part; both gaps and spoken parts
                // advance it.
                TimeSpan combineTime = new TimeSpan();
                List<WaveFileReader> readers = new List<WaveFileReader>();
                for (int i = 0; i < parts.Count; i++)
                {
                    Part p = parts.ElementAt(i);
                    // A part without a file stands for a silence of p.Time: it adds no input and
                    // only pushes later parts back. A part without a file and with zero or
                    // negative time adds nothing.
                    if (string.IsNullOrWhiteSpace(p.FileName))
                    {
                        if (p.Time.CompareTo(TimeSpan.Zero) > 0)
                        {
                            combineTime += p.Time;
                        }
                        continue;
                    }
                    WaveFileReader reader = new WaveFileReader(p.FileName);
                    // p.Time is overwritten with the file's real length, and the background
                    // placement below relies on that value.
                    p.Time = reader.TotalTime;
                    readers.Add(reader);
                    // The conversion stream brings the file to baseWaveFormat and the offset
                    // stream starts it at combineTime; for example, a part that follows a 3 s part
                    // starts at 3 s.
                    WaveChannel32 channel = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(baseWaveFormat, reader))
                    {
                        StartTime = combineTime,
                        SourceLength = p.Time
                    });
                    channel.Volume = sound.Volume / 100;
                    mixer32.AddInputStream(channel);
                    if (p.Time.CompareTo(TimeSpan.Zero) > 0)
                    {
                        combineTime += p.Time;
                    }
                }
                List<WaveFileReader> bgreaders = new List<WaveFileReader>();
                if (!isWbjy)
                {
                    MediaFoundationReader readerbg = new MediaFoundationReader(bgSound.FileName);
                    TimeSpan totolTime = readerbg.TotalTime;
                    readerbg.Dispose();
                    // If the speech is longer than the background, the background file is replaced
                    // by a joined copy long enough to cover it, and totolTime becomes the new
                    // length.
                    totolTime = CombineBgSound(combineTime, totolTime);
                    if (isNTimes)
                    {
                        // Example: with a 60 s background and 25 s of speech, n = 2 and remain =
                        // 10000, so one more copy of the parts plus a 10 s silent part fill the 60
                        // s.
                        int n = (int)(totolTime.TotalMilliseconds / combineTime.TotalMilliseconds);
                        int remain = (int)(totolTime.TotalMilliseconds % combineTime.TotalMilliseconds);
                        List<Part> vparts = new List<Part>();
                        for (int i = 0; i < n - 1; i++)
                        {
                            vparts.AddRange(parts);
                        }
                        if (n > 1 && remain > 0)
                        {
                            Part part = new Part();
                            part.Time = TimeSpan.FromMilliseconds(remain);
                            vparts.Add(part);
                        }
                        // Same placement as the first loop, continuing from where the first pass
                        // ended.
                        for (int i = 0; i < vparts.Count; i++)
                        {
                            Part p = vparts.ElementAt(i);
                            if (string.IsNullOrWhiteSpace(p.FileName))
                            {
                                if (p.Time.CompareTo(TimeSpan.Zero) > 0)
                                {
                                    combineTime += p.Time;
                                }
                                continue;
                            }
                            WaveFileReader reader = new WaveFileReader(p.FileName);
                            p.Time = reader.TotalTime;
                            readers.Add(reader);
                            WaveChannel32 channel = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(baseWaveFormat, reader))
                            {
                                StartTime = combineTime,
                                SourceLength = p.Time
                            });
                            channel.Volume = sound.Volume / 100;
                            mixer32.AddInputStream(channel);
                            if (p.Time.CompareTo(TimeSpan.Zero) > 0)
                            {
                                combineTime += p.Time;
                            }
                        }
                        // The caller's list receives the repeats too, so the background loop below
                        // covers them.
                        parts.AddRange(vparts);
                    }


                    TimeSpan tgStart = TimeSpan.Zero;
                    TimeSpan tgStop = TimeSpan.Zero;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        Part p = parts.ElementAt(i);
                        // Parts with zero time take up no room and get no background.
                        if (p.Time.CompareTo(TimeSpan.Zero) == 0)
                        {
                            continue;
                        }
                        tgStop = tgStart.Add(p.Time);
                        // Each part's background runs from tgStart to tgStop; parts of 4 s and 2 s
                        // get the slots 0–4 s and 4–6 s.
                        AddOneBgSound(mixer32, tgStart, tgStop, p, totolTime, bgreaders);
                        tgStart = tgStop;
                    }
                }

                if (File.Exists(outFile))
                {
                    File.Delete(outFile);
                }
                // Wave32To16Stream turns the 32-bit float mix into 16-bit PCM. The readers stay
                // open until this returns because the mixer pulls from them while the file is
                // written.
                WaveFileWriter.CreateWaveFile(outFile, new Wave32To16Stream(mixer32));
                for (int i = 0; i < readers.Count(); i++)
                {
                    if (readers[i] != null)
                    {
                        readers[i].Close();
                        readers[i].Dispose();
                    }
                }
                for (int i = 0; i < bgreaders.Count(); i++)
                {
                    if (bgreaders[i] != null)
                    {
                        bgreaders[i].Close();
                        bgreaders[i].Dispose();
                    }
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.Message);
                throw;
            }
            return outFile;
        }

        private TimeSpan CombineBgSound(TimeSpan totolTime, TimeSpan bgLen)
        {
            // When the speech is longer, n copies, rounded up, are joined. For example, 25 s of
            // speech over a 10 s background gives n = 2 and remain 5000, so n = 3 and 30 s is
            // returned; otherwise the background length is returned and the file is left alone.
            if (totolTime.CompareTo(bgLen) > 0)
            {
                int n = (int)totolTime.TotalMilliseconds / (int)bgLen.TotalMilliseconds;
                int remain = (int)totolTime.TotalMilliseconds % (int)bgLen.TotalMilliseconds;
                if (remain > 0)
                {
                    n = n + 1;
                }
                List<string> wavs = new List<string>();
                for (int i = 0; i < n; i++)
                {
                    wavs.Add(bgSound.FileName);
                }
                // When bgSound.FileName is a rooted path, Path.Combine returns it unchanged, so
                // the joined file sits beside the source with combine.wav appended to its name.
                string wav = System.IO.Path.Combine(Config.commonApplicationData, bgSound.FileName + "combine.wav");
                AudioUtil.CombineWav(wavs, wav);
                // From here on, the readers opened in AddOneBgSound use this joined file.
                bgSound.FileName = wav;
                return TimeSpan.FromMilliseconds(bgLen.TotalMilliseconds * n);
            }
            return bgLen;
        }

        private void AddOneBgSound(WaveMixerStream32 mixer32, TimeSpan start, TimeSpan end, Part p, TimeSpan bgLen, List<WaveFileReader> readers)
        {
            // A gap part uses bgSound.Volume and a spoken part uses bgSound.Volume2; each is
            // divided by 100 to give the channel gain.
            float volume = 1;
            if (string.IsNullOrWhiteSpace(p.FileName))
            {
                volume = bgSound.Volume / 100;
            }
            else
            {
                volume = bgSound.Volume2 / 100f;
            }
            // seek is where in the looping background this part's slot falls, and sourceLength is
            // the part's time cut at the background's end. For example, bgLen 10 s, start 25 s and
            // p.Time 8 s give seek 5 s and sourceLength 5 s.
            TimeSpan seek = TimeSpan.FromMilliseconds(start.TotalMilliseconds % bgLen.TotalMilliseconds);
            TimeSpan sourceLength = p.Time.CompareTo(bgLen.Subtract(seek)) <= 0 ? p.Time : bgLen.Subtract(seek);
            WaveFileReader reader = new WaveFileReader(bgSound.FileName);
            WaveChannel32 channel = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(baseWaveFormat, reader))
            {
                SourceOffset = seek,
                StartTime = seek,
                SourceLength = sourceLength
            });
            channel.Volume = volume;
            mixer32.AddInputStream(channel);
            readers.Add(reader);

            // n counts the whole background lengths in p.Time; a part of at least two lengths gets
            // n − 1 further full-length channels.
            int n = (int)(p.Time.TotalMilliseconds / bgLen.TotalMilliseconds);
            for (int i = 1; i < n; i++)
            {
                WaveFileReader reader2 = new WaveFileReader(bgSound.FileName);
                WaveChannel32 channel2 = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(baseWaveFormat, reader2))
                {
                    StartTime = TimeSpan.Zero,
                    SourceLength = bgLen
                });
                channel2.Volume = volume;
                mixer32.AddInputStream(channel2);
                readers.Add(reader2);
            }
            // Adds one more channel for the part of p.Time not yet covered; in the example above n
            // = 0 and 8 s > 5 s, so a 3 s channel is added.
            if (p.Time.CompareTo(sourceLength.Add(TimeSpan.FromMilliseconds(bgLen.TotalMilliseconds * n))) > 0)
            {
                WaveFileReader reader2 = new WaveFileReader(bgSound.FileName);
                WaveChannel32 channel2 = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(baseWaveFormat, reader2))
                {
                    StartTime = TimeSpan.Zero,
                    SourceLength = p.Time.Subtract(sourceLength.Add(TimeSpan.FromMilliseconds(bgLen.TotalMilliseconds * n)))
                });
                channel2.Volume = volume;
                mixer32.AddInputStream(channel2);
                readers.Add(reader2);
            }
        }

        /// <summary>
        /// Returns false when the dialog is cancelled, and then nothing is written; the input is
        /// opened before the dialog is shown.
        /// </summary>
        public Boolean transform2Mp3(String sound)
        {
            MediaType mediaType = TryGetSupportedMediaTypes();
            using (var rdr = new MediaFoundationReader(sound))
            {

                String outFile = SelectSaveFile("MP3", ".mp3");
                if (outFile == null)
                {
                    return false;
                }
                using (var encoder = new MediaFoundationEncoder(mediaType))
                {
                    encoder.Encode(outFile, rdr);

                }
            }
            return true;
        }

        private String SelectSaveFile(String formatName, String extension)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = formatName + "|*" + extension;
            bool? result = dlg.ShowDialog();
            if (result != true)
                return null;
            return dlg.FileName;
        }


        private MediaType TryGetSupportedMediaTypes()
        {
            // Uses the first MP3 output type that Media Foundation offers.
            return MediaFoundationEncoder.GetOutputMediaTypes(AudioSubtypes.MFAudioFormat_MP3).ElementAt(0);

        }

        internal void doMix4XP(List<Part> list, bool isWbjy, bool isNTimes = false)
        {
            // Works on files through FFmpegUtil, several of them relative to the working
            // directory: bg\mute.wav, temp\, sound.wav, concatBg.wav, bgSoundPre.wav and
            // bgSound.wav. Errors are shown in a message box and are not passed to the caller.
            try
            {
                string outfile = System.IO.Path.Combine(Config.commonApplicationData, "out.wav");
                string mute = "bg\\mute.wav";
                List<string> partListTemp = new List<string>();
                List<string> partList = new List<string>();
                TimeSpan combineTime = TimeSpan.Zero;
                for (int i = 0; i < list.Count; i++)
                {
                    Part p = list.ElementAt(i);
                    // Each index gets its own temp file, so the join list keeps the parts in
                    // order.
                    string tempFile = string.Format("temp\\{0}temp.wav", i);
                    if (string.IsNullOrWhiteSpace(p.FileName))
                    {
                        if (p.Time.CompareTo(TimeSpan.Zero) > 0)
                        {
                            // A gap part becomes a silent segment of length p.Time cut from
                            // bg\mute.wav.
                            FFmpegUtil.GetSegment(mute, tempFile, TimeSpan.Zero, p.Time, false);
                        }
                        else
                        {
                            continue;//合成失败的段没有文件，跳过
                        }
                    }
                    else
                    {
                        if (p.FileName.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // .mp3 parts are converted to 16 kHz 16-bit mono; other files go into
                            // the list as they are.
                            FFmpegUtil.Convert(p.FileName, tempFile, 16000, 16, 1, false);
                        }
                        else
                        {
                            tempFile = p.FileName;
                        }
                        // The duration is read from the source file, not from the converted one.
                        p.Time = FFmpegUtil.GetVideoDuration(p.FileName);
                    }
                    combineTime = combineTime.Add(p.Time);
                    partListTemp.Add(tempFile.Replace("\\", "/"));
                }
                partList.AddRange(partListTemp);
                //list 结尾处循环
                if (!isWbjy & isNTimes)
                {
                    TimeSpan bgLen = FFmpegUtil.GetVideoDuration(bgSound.FileName);
                    // Unlike doMix, no silent remainder is added: a 60 s background with 25 s of
                    // speech gives n = 2, one extra copy and 50 s of speech.
                    int n = (int)(bgLen.TotalMilliseconds / combineTime.TotalMilliseconds);
                    int remain = (int)(bgLen.TotalMilliseconds % combineTime.TotalMilliseconds);
                    List<string> vparts = new List<string>();
                    for (int i = 0; i < n - 1; i++)
                    {
                        vparts.AddRange(partListTemp);
                    }
                    if (n > 0)
                    {
                        // Setting combineTime to bgLen makes the joined background cover its full
                        // length rather than only the speech.
                        combineTime = bgLen;
                        partList.AddRange(vparts);
                    }
                }
                //合成声音背景
                FFmpegUtil.join(partList, "sound.wav");
                if (isWbjy)
                {
                    if (File.Exists(outfile))
                    {
                        File.Delete(outfile);
                    }
                    File.Move("sound.wav", outfile);
                }
                else
                {
                    // The background is copied to a fixed local name, which the repeat list below
                    // points at.
                    File.Copy(bgSound.FileName, "concatBg.wav", true);

                    FFmpegUtil.join(getBgList(combineTime, "concatBg.wav"), "bgSoundPre.wav");
                    // Volume2 is applied to the whole background, since this route does not tell
                    // gaps from speech.
                    FFmpegUtil.volume("bgSoundPre.wav", "bgSound.wav", bgSound.Volume2);
                    FFmpegUtil.Mix("sound.wav", "bgSound.wav", outfile);
                }
            }
            catch (Exception ee)
            {
                System.Windows.MessageBox.Show(ee.Message);
            }
        }

        private List<string> getBgList(TimeSpan ts, string fileName)
        {
            TimeSpan bgLen = FFmpegUtil.GetVideoDuration(fileName);
            // One more copy than fits whole is added, so the joined background is always longer
            // than ts; for example, ts 25 s over a 10 s background gives 3 copies and 30 s.
            int n = (int)(ts.TotalMilliseconds / bgLen.TotalMilliseconds + 1);
            List<string> lists = new List<string>();
            for (int i = 0; i < n; i++)
            {
                lists.Add(fileName);
            }
            return lists;
        }
    }

}
