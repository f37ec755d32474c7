/*
 * Turns a script into an ordered list of Part items for speech synthesis. Assigning Ptext runs
 * forPart, which splits the script at "{…}：" headers that carry per-section speed, volume, pitch
 * and voice. forPartSub then breaks each section at bracketed markers (two fixed tones, pauses in
 * seconds, audio files) and cuts long text into chunks sized by the section's voice prefix. Parts
 * accumulate in li; getAllPart returns those with readable text or a positive duration, and
 * setAllPart replaces the list. Speed, Volume, Pitch and Voice_name must be set before Ptext,
 * because forPart copies them and chunk length depends on the voice.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using elteNia.Properties;

namespace elteNia.model
{
    public class KDXFText2SoundParamter
    {
        private string voice_name;
        private string text_encoding;
        /// <summary>
        /// Defaults apply to the whole script; forPart copies speed, volume, pitch and voice into
        /// each headed section, then overrides them from the header.
        /// </summary>
        private int sample_rate = 16000;
        private int speed = 50;
        private int volume = 50;
        private int pitch = 50;
        private int rdn = 2;
        private string ptext;
        /// <summary>
        /// Shared output of forPartSub; parsing appends here and never clears it, so setAllPart is
        /// the only way to replace it.
        /// </summary>
        private List<Part> li = new List<Part>();
        private ServerKeyAndSecret serverKeyAndSecret;
        /// <summary>
        /// Builds a "key = value" list joined by commas for the synthesis engine.
        /// </summary>
        public string paramterStr()
        {
            string str = $"voice_name = {voice_name}, text_encoding = {text_encoding}, sample_rate = {sample_rate}, speed = {speed}, volume = {100}, pitch = {pitch}, rdn = {rdn}";
            // For a "local_" voice such as "local_abc", the six-character prefix is dropped,
            // giving voice_name = abc with resource paths res\tts\abc.jet and res\tts\common.jet,
            // and GB2312 replaces the text_encoding field.
            if (voice_name.StartsWith("local_"))
            {
                var v = voice_name.Substring(6);
                str = $"engine_type = local, voice_name = {v}, text_encoding = GB2312, tts_res_path = fo|res\\tts\\{v}.jet;fo|res\\tts\\common.jet, sample_rate = {sample_rate}, speed = {speed}, volume = 100, pitch = {pitch}, rdn = {rdn}";
            }
            return str;
        }

        public List<Part> getAllPart()
        {
            // A part survives if its text has a CJK ideograph or an ASCII letter or digit, or if
            // its duration is above zero. For example, "，。" with zero time is dropped, while a
            // 2-second pause with empty text is kept.
            return li.Where(p => isRightText(p.Text) || p.Time.CompareTo(TimeSpan.Zero) > 0).ToList();
        }

        private bool isRightText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            // One matching character is enough, so "ok!!" passes while "!!" alone does not.
            if (Regex.IsMatch(text, @"[\u4e00-\u9fa5]"))
            {
                return true;
            }
            if (Regex.IsMatch(text, @"[a-zA-Z0-9]"))
            {
                return true;
            }
            return false;
        }

        public void setAllPart(List<Part> li)
        {
            this.li = li;
        }

        private void forPart()
        {
            if (string.IsNullOrWhiteSpace(Ptext))
            {
                return;
            }
            // The lazy ".*?" ends each header at the first "}" followed by a full-width colon, so
            // two headers in a row stay separate.
            Regex reg = new Regex(@"\{.*?\}：", RegexOptions.IgnoreCase);
            var matchs = reg.Matches(Ptext);
            var subTexts = reg.Split(Ptext);
            // Text before the first header gets a null param, so forPartSub falls back to this
            // object's own voice and settings.
            forPartSub(subTexts[0], null);
            for (int i = 0; i < matchs.Count; i++)
            {
                KDXFText2SoundParamter param = new KDXFText2SoundParamter();
                param.Speed = this.Speed;
                param.Volume = this.Volume;
                param.Pitch = this.Pitch;
                param.Voice_name = this.Voice_name;
                try
                {
                    // A header such as "{语速60，音量80，语调50，Name}：" splits on the full-width comma
                    // into four fields, giving speed 60, volume 80, pitch 50 and the voice id
                    // looked up for "Name".
                    var paramStrs = matchs[i].Value.Replace("{", "").Replace("}：", "").Split('，');
                    int v = 50;
                    int.TryParse(paramStrs[0].Replace("语速", ""), out v);
                    param.Speed = v;

                    v = 100;
                    int.TryParse(paramStrs[1].Replace("音量", ""), out v);
                    param.Volume = v;

                    v = 50;
                    int.TryParse(paramStrs[2].Replace("语调", ""), out v);
                    param.Pitch = v;

                    // If the header has fewer than four fields, the index error is caught; fields
                    // set before it keep their parsed values, and the rest keep the values copied
                    // from this object.
                    var voice_name = paramStrs[3];
                    param.Voice_name = getVoiceId(voice_name);
                }
                catch { }

                // Regex.Split without capture groups returns one more piece than there are
                // matches, so piece i + 1 is the text that follows header i.
                forPartSub(subTexts[i + 1], param);
            }
            getAllPart();
        }

        private void forPartSub(string subText, KDXFText2SoundParamter param)
        {
            if (string.IsNullOrWhiteSpace(subText))
            {
                return;
            }

            //首先设置根据配置设置一个最长截取
            int len = 500;

            // 截取长度按本段的发音人
            string voice_name = param?.Voice_name ?? this.voice_name;
            // Prefix picks the maximum chunk length: "baidu_x" gives 256, for example, and an
            // unknown prefix gives 500. "x2_abc" does not start with "x_", so it reaches its own
            // branch.
            if (voice_name.StartsWith("baidu_"))
            {
                len = 256;
            }
            else if (voice_name.StartsWith("pyg_"))
            {
                len = 100;
            }
            else if (voice_name.StartsWith("x_"))
            {
                len = 1600;//合成最多1600字符
            }
            else if (voice_name.StartsWith("x2_"))
            {
                len = 1600;
            }
            else if (voice_name.StartsWith("speech_"))
            {
                len = 200;
            }
            else if (voice_name.StartsWith("T_"))
            {
                len = 110;
            }
            else if (voice_name.StartsWith("ali_"))
            {
                len = 90;
            }
            else if (voice_name.StartsWith("base_"))
            {
                len = 320;
            }
            else if (voice_name.StartsWith("my_"))
            {
                len = 320;
            }
            else if (voice_name.StartsWith("WebTTSWS_"))
            {
                len = 1500;
            }
            else
            {
                len = 500;
            }

            // Markers are the two fixed tone names, "[…秒]" pauses, and bracketed names ending in
            // mp3 or wav, matched without regard to case.
            Regex reg = new Regex(@"\[经典提示音\]|\[机场提示音\]|\[[^\[\]]*?秒\]|\[[^\[\]]*?mp3\]|\[[^\[\]]*?wav\]", RegexOptions.IgnoreCase);
            var matchs = reg.Matches(subText);
            var subTexts = reg.Split(subText);
            // Each marker adds the text before it and then the marker's own part, which keeps the
            // order. "Hi[2秒]there" becomes "Hi", a 2-second part, then "there".
            for (int i = 0; i < matchs.Count; i++)
            {
                Part partBefore = new Part();
                partBefore.Text = subTexts[i];
                partBefore.param = param;
                partBefore.Time = TimeSpan.Zero;
                this.li.Add(partBefore);
                this.li.Add(getSplitPart(matchs[i], param));
            }
            // Trailing text is always added, even when empty; getAllPart later removes the empty
            // pieces.
            this.li.Add(new Part() { Time = TimeSpan.Zero, Text = subTexts[subTexts.Length - 1], param = param });

            // Walks every part now in li and replaces any text longer than len with chunks from
            // bianli.
            for (int i = 0; i < this.li.Count; i++)
            {
                Part tempPart = li.ElementAt(i);
                if (string.IsNullOrWhiteSpace(tempPart.Text))
                {
                    continue;
                }
                if (tempPart.Text.Length > len)
                {
                    if (tempPart.Text.Length > len)
                    {
                        li.RemoveAt(i);
                    }
                    List<string> tempLi = new List<string>();
                    bianli(tempLi, tempPart.Text, len);
                    List<Part> partLi = new List<Part>();
                    for (int j = 0; j < tempLi.Count; j++)
                    {
                        Part part = new Part();
                        part.Text = tempLi.ElementAt(j);
                        part.param = tempPart.param;
                        part.Time = TimeSpan.Zero;
                        partLi.Add(part);
                    }
                    // The chunks go where the long part was, so their order is kept.
                    li.InsertRange(i, partLi);
                    // Moves i to the last inserted chunk so the loop's increment resumes at the
                    // next original part. A 1200-character text with len 500 becomes three chunks,
                    // and i moves forward by 2.
                    i = i + partLi.Count - 1;
                }

            }
        }

        /// <summary>
        /// Recursively cuts x into pieces of at most len characters, preferring to end each piece
        /// after the last punctuation mark or space. With len 10, "abc, defghijklm" gives "abc,"
        /// first, then " defghijkl" (a hard cut), then "m".
        /// </summary>
        private void bianli(List<string> tempLi, string x, int len)
        {
            if (x.Length < len)
            {
                tempLi.Add(x);
                return;
            }
            string one = x.Substring(0, len);
            char[] chars = { ',', '.', '?', ';', '!', '，', '。', '？', '！', '；', ' ' };
            int index = one.LastIndexOfAny(chars);
            // When no break character exists, or the only one is at position 0, it cuts at exactly
            // len characters, so each call still shortens x.
            if (index < 1)
            {
                tempLi.Add(one);
                x = x.Substring(len);
            }
            else
            {
                string temp = x.Substring(0, index + 1);
                tempLi.Add(temp);
                x = x.Substring(index + 1);
            }
            bianli(tempLi, x, len);
        }

        /// <summary>
        /// Maps one marker to a Part. Tone and audio-file parts carry no param; only the final
        /// fallback keeps the section's param.
        /// </summary>
        private Part getSplitPart(Match match, KDXFText2SoundParamter param)
        {
            string value = match.Value;
            if (value.Equals("[经典提示音]"))
            {
                return new Part() { Text = string.Empty, Time = TimeSpan.FromSeconds(3), FileName = $"bg/a.wav" };
            }
            else if (value.Equals("[机场提示音]"))
            {
                return new Part() { Text = string.Empty, Time = TimeSpan.FromSeconds(3), FileName = $"bg/b.wav" };
            }
            else if (value.EndsWith("秒]"))
            {
                double v = 0;
                // "[1.5秒]" gives a 1.5-second part; an unparsable number leaves v at 0, giving a
                // zero-length part that getAllPart drops.
                double.TryParse(value.Replace("[", "").Replace("秒]", ""), out v);
                return new Part() { Text = string.Empty, Time = TimeSpan.FromSeconds(v) };
            }
            else if (value.EndsWith(".mp3]") || value.EndsWith(".wav]"))
            {
                string fileName = value.Replace("[", "").Replace("]", "");
                // The duration is read from the file itself, so the file must exist and be
                // readable when parsing runs.
                return new Part() { Text = string.Empty, FileName = fileName, Time = getLen(fileName) };
            }
            else
            {
                return new Part() { Text = value, Time = TimeSpan.Zero, param = param };
            }

        }

        public string Voice_name
        {
            get
            {
                return this.voice_name;
            }
            set
            {
                this.voice_name = value;
            }
        }

        public string Text_encoding
        {
            get
            {
                return this.text_encoding;
            }
            set
            {
                this.text_encoding = value;
            }
        }

        public int Sample_rate
        {
            get
            {
                return this.sample_rate;
            }
            set
            {
                this.sample_rate = value;
            }
        }

        public int Speed
        {
            get
            {
                return this.speed;
            }
            set
            {
                this.speed = value;
            }
        }

        public int Volume
        {
            get
            {
                return this.volume;
            }
            set
            {
                this.volume = value;
            }
        }

        public int Pitch
        {
            get
            {
                return this.pitch;
            }
            set
            {
                this.pitch = value;
            }
        }

        public int Rdn
        {
            get
            {
                return this.rdn;
            }
            set
            {
                this.rdn = value;
            }
        }

        public string Ptext
        {
            get
            {
                return this.ptext;
            }
            set
            {
                // Each assignment parses again and appends to li.
                this.ptext = value;
                forPart();
            }
        }

        /// <summary>
        /// Finds the row whose second column equals the given name and returns its first column, or
        /// null. It scans every row only when the version setting is "高级版"; otherwise it scans the
        /// first 35 rows.
        /// </summary>
        private string getVoiceId(string voice_name)
        {
            int len = 35;
            if (elteNia.Properties.Settings.Default.Version.Equals("高级版"))
            {
                len = App.fyr.GetLength(0);
            }
            for (int i = 0; i < len; i++)
            {
                if (voice_name.Equals(App.fyr[i, 1]))
                {
                    return App.fyr[i, 0];
                }
            }
            return null;
        }


        /// <summary>
        /// Opens the file with NAudio's MediaFoundationReader only to read its total duration; the
        /// reader is disposed before returning. A relative path resolves against the current
        /// directory.
        /// </summary>
        private TimeSpan getLen(string fileName)
        {
            using (var rdr = new MediaFoundationReader(fileName))
            {
                return rdr.TotalTime;
            }
        }

        internal ServerKeyAndSecret ServerKeyAndSecret { get => serverKeyAndSecret; set => serverKeyAndSecret = value; }
    }
}
