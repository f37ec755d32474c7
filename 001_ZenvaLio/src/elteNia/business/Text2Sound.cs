/*
 * Turns a text-to-speech request into audio files, one per part, sending each part to a provider
 * chosen by its voice-name prefix. DoText2Sound first fetches per-voice credentials from the
 * server in PrepareKeyAndSecret and stores them on the parameter objects. It then runs doT2S for
 * every part in order; doT2S checks the SQLite cache, calls the matching provider method, records
 * the new file in the cache and finally applies tryUser. Each provider method writes a uniquely
 * named file under the temp folder and puts its path in part.FileName. A background task then logs
 * the request without its credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using elteNia.api;
using elteNia.huawei;
using elteNia.log;
using elteNia.model;
using elteNia.sougou;
using elteNia.sougou.Model;
using elteNia.sqlLite;
using elteNia.tencent;
using elteNia.util;

namespace elteNia.business
{
    class Text2Sound
    {
        /// <summary>
        /// The constructor builds this client from fixed strings. Baidu_T2S replaces it whenever
        /// server-issued credentials exist, so the instance keeps the last credentials it used.
        /// </summary>
        private Baidu.Aip.Speech.Tts _ttsClient;



        /// <summary>
        /// Two bindings to the same native export, one per DLL build. KDXF_T2S picks between them
        /// at run time by pointer size.
        /// </summary>
        [DllImport(@"x86\\Win32Project1.dll", EntryPoint = "text_to_speech_me", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Ansi)]
        static extern int text_to_speech_me_x86(string param, string ptext, string appid);
        [DllImport(@"x64\\Win32Project1.dll", EntryPoint = "text_to_speech_me", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Ansi)]
        static extern int text_to_speech_me_x64(string param, string ptext, string appid);

        public Text2Sound()
        {
            _ttsClient = new Baidu.Aip.Speech.Tts("YOUR_BAIDU_API_KEY", "YOUR_BAIDU_SECRET_KEY");
        }


        /// <summary>
        /// Returns true whenever it finishes. A failing part does not stop the loop; doT2S catches
        /// the error and leaves that part with FileName null and Time zero.
        /// </summary>
        public bool DoText2Sound(KDXFText2SoundParamter paramter)
        {
            //太老的系统需要先初始化
            if (Environment.OSVersion.Version.Major < 6)
            {
                // ServicePointManager settings are process-wide, so this callback stays in force
                // for every later HTTPS request. It accepts a certificate only when there are no
                // policy errors.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            }
            List<Part> li = paramter.getAllPart();

            // Must run before the loop, because the provider methods read ServerKeyAndSecret from
            // the parameter objects it fills in.
            PrepareKeyAndSecret(paramter, li);

            // Parts are synthesized one after another on the calling thread. The index i is passed
            // on as n.
            for (int i = 0; i < li.Count; i++)
            {
                doT2S(paramter, li.ElementAt(i), i);
            }

            // The task is started but never awaited, so DoText2Sound returns before the log is
            // sent. SaveLog swallows its own errors.
            Task task=new Task(()=>{
                SaveLog(paramter);
            });
            task.Start();//发起 不是阻塞 

            return true;
        }

        //win7以下的机器使用的证书校验回调
        bool CheckValidationResult(object sender,System.Security.Cryptography.X509Certificates.X509Certificate certificate,System.Security.Cryptography.X509Certificates.X509Chain chain,System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }


        /// <summary>
        /// Requests credentials from /getDubKeyAndSecret, once for the root voice and then once per
        /// distinct voice among parts that carry their own param. Results are keyed by voice name
        /// in map, so parts that share a voice reuse one response. Failures are swallowed; a
        /// failing request leaves the outer try, and every later part stays without credentials.
        /// </summary>
        private void PrepareKeyAndSecret(KDXFText2SoundParamter root_paramter, List<Part> li)
        {
            try
            {
                Dictionary<String, ServerKeyAndSecret> map = new  Dictionary<String, ServerKeyAndSecret>();

                #region 获取关键词
                string apiPath = "/getDubKeyAndSecret";
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("registerCode", Properties.Settings.Default.RegisterCode);
                parameters.Add("voiceName", root_paramter.Voice_name);
                parameters.Add("content", "elteNia");
                // For WebTTSWS_ voices the reported length is the number of parts, or 1 if
                // getAllPart throws. For other voices it is the character count of the whole
                // Ptext, so a 120-character text sends "120".
                if(root_paramter.Voice_name.StartsWith("WebTTSWS_"))
                {
                    int nn = 1;
                    try
                    {
                        nn = root_paramter.getAllPart().Count;
                    }
                    catch
                    {

                    }
                    parameters.Add("length", nn.ToString());//必须告诉服务器 本次合成字符数
                }
                else
                {
                    parameters.Add("length", root_paramter.Ptext.Length.ToString());//必须告诉服务器 本次合成字符数
                }
                
                String jsonStr = ApiUtil.post(apiPath, parameters,false);
                ServerKeyAndSecret serverKeyAndSecret = null;
                try
                {
                    // If the response fails to deserialize, nothing is assigned and the voice is
                    // not added to map. A later part using the same voice then triggers a fresh
                    // request in the loop below.
                    serverKeyAndSecret = Newtonsoft.Json.JsonConvert.DeserializeObject<ServerKeyAndSecret>(jsonStr);
                    root_paramter.ServerKeyAndSecret = serverKeyAndSecret;
                    
                    map.Add(root_paramter.Voice_name, serverKeyAndSecret);
                }
                catch
                {

                }

                foreach(var p in li)
                {
                    // Parts without their own param use the root parameters and need no extra
                    // request.
                    if(p.param == null)
                        continue;
                    if (map.ContainsKey(p.param.Voice_name))
                    {
                        p.param.ServerKeyAndSecret = map[p.param.Voice_name];
                        continue;
                    }

                    
                    // The same dictionary is reused, and Dictionary.Add throws on an existing key.
                    // So the three per-voice entries are removed before being added again, while
                    // registerCode stays in place.
                    parameters.Remove("voiceName");
                    parameters.Remove("content");
                    parameters.Remove("length");
                    parameters.Add("voiceName", p.param.Voice_name);
                    parameters.Add("content", "elteNia");
                    // Every additional voice reports a length of 1, whatever its part's text is.
                    parameters.Add("length", "1");//必须告诉服务器 本次合成字符数
                    jsonStr = ApiUtil.post(apiPath, parameters,false);

                    try
                    {
                        ServerKeyAndSecret serverKeyAndSecret2 = Newtonsoft.Json.JsonConvert.DeserializeObject<ServerKeyAndSecret>(jsonStr);
                        p.param.ServerKeyAndSecret = serverKeyAndSecret2;
                        
                        map.Add(p.param.Voice_name, serverKeyAndSecret2);
                    }
                    catch
                    {

                    }
                    #endregion
                }
            }
            catch
            {

            }

            
        }

        /// <summary>
        /// Uses the part's own parameters when present, otherwise the root's. A cache hit ends the
        /// work; otherwise prefixes are tested in order, and any unmatched name falls back to the
        /// native engine. An exception clears FileName and sets Time to zero. tryUser runs only
        /// after a synthesis attempt, not for blank text or cache hits, which return early.
        /// </summary>
        private void doT2S(KDXFText2SoundParamter root_paramter, Part part,int n)
        {
            
            try {
                if (string.IsNullOrWhiteSpace(part.Text))
                    return;

                KDXFText2SoundParamter paramter = root_paramter;
                if(part.param!=null)
                    paramter = part.param;
                //先去数据库查询是不是有合成好的 ,在直接利用
                if (GetFromCache(paramter,part))
                    return;
                
                // Baidu receives pinyin markers as plain parentheses, so "行[=hang2]" becomes
                // "行(hang2)".
                if (paramter.Voice_name.StartsWith("baidu_"))
                {
                    part.Text = part.Text.Replace("[=", "(").Replace("]", ")");
                    Baidu_T2S(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("x_") || paramter.Voice_name.StartsWith("x2_"))
                {
                    KDXF_T2S_Web(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("speech_"))
                {
                    // Rewrites "[=pinyin]" markers into the phoneme markup of SSML4Speech before
                    // sending.
                    part.Text = SSML4Speech(part.Text);
                    Speech_T2S_MyServer(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("T_"))
                {
                    // The T_, ali_ and sogou_ voices share the phoneme markup built by SSML.
                    part.Text = SSML(part.Text);
                    Tencent_T2S(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("ali_"))
                {
                    part.Text = SSML(part.Text);
                    Ali_T2S(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("my_"))
                {
                    KDXF_T2S_Web(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("base_"))
                {
                    KDXF_T2S_Web(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("WebTTSWS_"))
                {
                    KDXF_WebTTSWS(paramter, part,n);
                }
                else if (paramter.Voice_name.StartsWith("sogou_"))//搜狗语音：https://pub.cloud.sogou.com/docs/api#common_1
                {
                    part.Text = SSML(part.Text);
                    Sogou_T2S(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("HW_"))//华为云
                {
                    HW_T2S(paramter, part, n);
                }
                else
                {

                    // Unmatched prefixes, including pyg_, go to the native library with the string
                    // built by paramterStr.
                    KDXF_T2S(paramter.paramterStr(), part,n);
                }

                // Reached only when the provider call did not throw. The entry ties part.FileName
                // to this text and these settings for GetFromCache.
                SaveCacheInfo(paramter, part);
            }
            catch(Exception e)
            {
                // Clearing both marks the part as having no audio; tryUser below then sees the
                // null name.
                part.FileName = null;
                part.Time = TimeSpan.Zero;
            }

            tryUser(root_paramter, part);

        }

        /// <summary>
        /// Wraps each character that carries a marker in a phoneme element holding its pinyin. The
        /// lazy pattern matches each "[=...]" on its own, and Split returns the text pieces around
        /// the markers, one more piece than there are matches. Text without markers comes back
        /// unchanged. Any exception falls back to the original text, for example a marker at the
        /// very start, where the piece before it is empty and Substring gets length -1.
        /// </summary>
        private string SSML4Speech(String text)
        {
            //使用 IBM SSML
            
            try
            {
                string pattern = @"\[=.*?\]";

                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection mc = regex.Matches(text);

                if (mc == null || mc.Count < 1)
                    return text;

                String retStr = "<?xml version=\\\"1.0\\\" encoding=\\\"utf8\\\"?><speak xml:lang=\\\"cn\\\">";

                string[] splits = regex.Split(text);

                for (int i = 0; i < mc.Count; i++)
                {

                    string breakable = splits[i];
                    string pinyin = mc[i].Value.Replace("[=", "").Replace("]", "");


                    // Only the last character of the piece before a marker goes inside the phoneme
                    // element; the rest of that piece is copied as it is.
                    string tmpStr = breakable.Substring(0, breakable.Length - 1)
                        + "<phoneme py=\\\"" + pinyin + "\\\">"
                        + breakable.Substring(breakable.Length - 1)
                        + "</phoneme>";

                    retStr += tmpStr;
                }
                retStr += splits[mc.Count];
                retStr += "</speak>";
                return retStr;
            }
            catch
            {
                //不用管
            }


            return text;
        }

        /// <summary>
        /// Uses the same split-and-wrap scheme as SSML4Speech but emits the alphabet="py" ph="..."
        /// form inside a bare speak element.
        /// </summary>
        private string SSML(String text)
        {
            //使用 SSML
            //先转化为SSML格式：
            /*https://cloud.tencent.com/document/product/1073/37995#.E9.9F.B3.E9.A2.91.E6.A0.BC.E5.BC.8F.E8.A1.A8
            1.请将输入文本整理为 UTF-8 编码；

            2.纯汉字部分用<speak>和</speak> 包围起来表示；

            3.汉字部分至少要在一汉字字符数据两端插入<phoneme>和</phoneme>；

            4.ph属性使用空格表示空白发音；

            5.特殊字符用双引号包围起来。

            常见的 3 类字符对应的标记如下：

            | 类型 | 示例文本 | 带拼音标记的 SSML 文本 |
            | - | - | - |
            |纯汉字文本 | 我的快递到了 | <speak><phoneme alphabet="py" ph="wo3">我</phoneme><phoneme alphabet="py" ph="de5">的</phoneme><phoneme alphabet="py" ph="kuai4">快</phoneme><phoneme alphabet="py" ph="di4">递</phoneme><phoneme alphabet="py" ph="dao4">到</phoneme><phoneme alphabet="py" ph="le5">了</phoneme></speak> |
            | 英文或混合数字文本| call me D | <speak><phoneme alphabet="py" ph="kao4">call</phoneme><phoneme alphabet="py" ph="mi4">me</phoneme><phoneme alphabet="py" ph="de5">的</phoneme><phoneme alphabet="py" ph="D"> D</phoneme></speak> |
            | 混合字母文本（含特殊字符） | I have 1 orange| <speak><phoneme alphabet="py" ph="ai4">I</phoneme><phoneme alphabet="py" ph="" have</phoneme><phoneme alphabet="py" ph="" 1</phoneme><phoneme alphabet="py" ph=""orange</phoneme></speak> |
            */

            try
            {
                //搜狗：和腾讯支持一致
                string pattern = @"\[=.*?\]";

                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection mc = regex.Matches(text);

                if (mc == null || mc.Count < 1)
                    return text;

                String retStr = "<speak>";

                string[] splits = regex.Split(text);

                for (int i = 0; i < mc.Count; i++)
                {

                    string breakable = splits[i];
                    string pinyin = mc[i].Value.Replace("[=", "").Replace("]", "");


                    // Example: "我行[=hang2]业" splits into "我行" and "业" with one match, giving
                    // <speak>我<phoneme alphabet="py" ph="hang2">行</phoneme>业</speak>.
                    string tmpStr = breakable.Substring(0, breakable.Length - 1)
                        + "<phoneme alphabet=\"py\" ph=\"" + pinyin + "\">"
                        + breakable.Substring(breakable.Length - 1)
                        + "</phoneme>";

                    retStr += tmpStr;
                }
                // splits has mc.Count + 1 entries, so this adds the text after the last marker.
                retStr += splits[mc.Count];
                retStr += "</speak>";
                return retStr;
            }
            catch {
                //不用管
            }

            
            return text;
        }

        /// <summary>
        /// Acts only when the register code equals one fixed value; for any other code the part is
        /// left as it is. In that case a missing file name, or one rejected by
        /// KDXFT2S_Web.IsRightFile, is replaced with bg/try.wav.
        /// </summary>
        private void tryUser(KDXFText2SoundParamter paramter,Part part)
        {
            if (!"123".Equals(Properties.Settings.Default.RegisterCode))
                return;
            if (part.FileName == null)
            {
                part.FileName = "bg/try.wav";
                return;
            }

            if (!KDXFT2S_Web.IsRightFile(part.FileName))
            {
                part.FileName = "bg/try.wav";
                return;
            }
        }
        /// <summary>
        /// Looks for cache_table rows whose voice, speed, volume, pitch, rdn and text all equal the
        /// current ones. Single quotes are doubled so the two string values form valid SQL
        /// literals. For each row it checks the stored path and its .wav twin; when both exist the
        /// .wav wins because it is assigned second. If neither file exists, every row with these
        /// values is deleted and reading goes on. Any exception returns false, which sends the part
        /// to synthesis.
        /// </summary>
        private bool GetFromCache(KDXFText2SoundParamter paramter,Part part)
        {
            try
            {
                string[] retFields = { "id" };
                string[] whereFields = { "voice_name", "speed", "volume", "pitch", "rdn", "ptext" };
                string[] whereJudgments = { "=", "=", "=", "=", "=", "=" };
                string[] whereConstraints =
                {
                    "'"+paramter.Voice_name.Replace("'", "''")+"'", paramter.Speed.ToString(),paramter.Volume.ToString(),paramter.Pitch.ToString(),paramter.Rdn.ToString(),"'"+ part.Text.Replace("'", "''")+ "'"};
                var a = SqLiteFactory.GetInstance().ReadTable("cache_table", retFields, whereFields, whereJudgments,whereConstraints, null);

                while (a.Read())
                {
                    bool bl = false;
                    string fileName = a.GetString(a.GetOrdinal("id"));
                    if (File.Exists(fileName))
                    {
                        part.FileName = fileName;
                        bl = true;
                    }

                    string wavName = fileName.Replace(".mp3", ".wav");
                    if (File.Exists(wavName))
                    {
                        part.FileName = wavName;
                        bl = true;
                    }

                    if (bl)//文件存在
                        return true;
                    //文件不存在了
                    SqLiteFactory.GetInstance().DeleteValuesAND("cache_table", whereFields, whereConstraints, whereJudgments);
                }
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Stores the file path first, then the six values GetFromCache filters on, so later
        /// requests with the same text and settings reuse the file. Insert errors are ignored.
        /// </summary>
        private void SaveCacheInfo(KDXFText2SoundParamter paramter, Part part)
        {
            try
            {
                SqLiteFactory.GetInstance().InsertValues("cache_table",
                    new string[] { part.FileName, paramter.Voice_name,
                    paramter.Speed.ToString(),paramter.Volume.ToString(),paramter.Pitch.ToString(),paramter.Rdn.ToString(),
                  part.Text });

            }
            catch
            {

            }
        }

        /// <summary>
        /// Drops the ServerKeyAndSecret property from the serialized JSON, so the credentials are
        /// left out of the log data.
        /// </summary>
        private class NoSecretContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization).Where(p => p.PropertyName != "ServerKeyAndSecret").ToList();
            }
        }

        /// <summary>
        /// Serializes the whole parameter object without credentials. It sends the result to a log
        /// channel chosen by the same prefixes doT2S uses, plus pyg_; unknown prefixes go to IFly.
        /// Every entry uses the "s2t" tag, and errors are dropped.
        /// </summary>
        private void SaveLog(KDXFText2SoundParamter paramter)
        {
            try
            {
                string dataLog = Newtonsoft.Json.JsonConvert.SerializeObject(paramter, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new NoSecretContractResolver() });
                if (paramter.Voice_name.StartsWith("baidu_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Baidu, dataLog, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("pyg_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Pyg, dataLog, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("x_")||paramter.Voice_name.StartsWith("x2_"))
                {
                    AlibabaLog.PutData(AlibabaLog.X, dataLog,"s2t");
                }
                else if (paramter.Voice_name.StartsWith("speech_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Speech, dataLog, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("ali_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Ali, dataLog, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("T_"))
                {
                    AlibabaLog.PutData(AlibabaLog.T,dataLog, "s2t");
                }
                else if(paramter.Voice_name.StartsWith("base_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Base, dataLog, "s2t");
                }
                else if(paramter.Voice_name.StartsWith("my_"))
                {
                    AlibabaLog.PutData(AlibabaLog.My, dataLog, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("sogou_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Sogou, dataLog, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("HW_"))
                {
                    AlibabaLog.PutData(AlibabaLog.HW, dataLog, "s2t");
                }
                else
                {
                    AlibabaLog.PutData(AlibabaLog.IFly, dataLog, "s2t");
                }
            }
            catch 
            {
                
            }
        }

        /// <summary>
        /// Turns Speed into the value SpeechT2SMyServer expects with 1.5 - Speed/100. So 50 gives
        /// 1.0, 0 gives 1.5 and 100 gives 0.5: a larger Speed yields a smaller number. Volume
        /// passes through unchanged, and the voice id is the name after "speech_".
        /// </summary>
        private void Speech_T2S_MyServer(KDXFText2SoundParamter paramter, Part part,int n)
        {
            float speed = 1.5f-(float)Convert.ToDouble( paramter.Speed)/100;
            int volume = paramter.Volume;
            string text=part.Text.Trim();
            string voiceId = paramter.Voice_name.Replace("speech_","");
            // A GUID in "N" format gives 32 hex digits without dashes, so each call writes its own
            // file.
            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3");
            SpeechT2SMyServer.T2S(speed, volume, text, voiceId, savePath);

            part.FileName = savePath;
        }

        /// <summary>
        /// Passes the parameter object and the part to KDXFT2S_Web.WebTTSWS and records the .wav
        /// path it gave it. Used for WebTTSWS_ voices.
        /// </summary>
        private void KDXF_WebTTSWS(KDXFText2SoundParamter paramter, Part part, int n)
        {
            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".wav");
            dub.tool.SynthParamter p = new dub.tool.SynthParamter();           
            p.content = part.Text;
            p.ts = paramter.Pitch.ToString();
            p.speed = paramter.Speed.ToString();
            p.vid = paramter.Voice_name;
            p.volume = paramter.Volume.ToString();
            KDXFT2S_Web.WebTTSWS( paramter,  part,  savePath);

            part.FileName = savePath;
        }
        /// <summary>
        /// Passes the parameter object and the part to KDXFT2S_Web.T2S and records the .mp3 path.
        /// Serves the x_, x2_, my_ and base_ voices.
        /// </summary>
        private void KDXF_T2S_Web(KDXFText2SoundParamter paramter,Part part,int n)
        {            
            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3");
            //先创建参数
            dub.tool.SynthParamter p = new dub.tool.SynthParamter();
            //合成文本
            p.content = part.Text;
            //音调
            p.ts = paramter.Pitch.ToString();
            //合成语速
            p.speed = paramter.Speed.ToString();
            //发音人
            p.vid = paramter.Voice_name;
            //音量
            p.volume = paramter.Volume.ToString();
            KDXFT2S_Web.T2S(paramter,  part, savePath);

            part.FileName = savePath;
        }
        /// <summary>
        /// Uses the 64-bit export when IntPtr.Size is 8 and the 32-bit one otherwise, with an empty
        /// appid. The result is then copied from tts_sample.wav in the working directory to a
        /// unique temp path, so the copy relies on the native call leaving its output there.
        /// </summary>
        private void KDXF_T2S(string paramterStr,Part part,int n)
        {
            if (IntPtr.Size == 8)
            {
                text_to_speech_me_x64(paramterStr, part.Text, "");
            }
            else
            {
                text_to_speech_me_x86(paramterStr, part.Text, "");
            }

            string old = Path.Combine("tts_sample.wav");
            string savePath = Path.Combine( Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".wav");
            if (!Directory.Exists("temp"))
            {
                Directory.CreateDirectory("temp");
            }
            File.Copy(old, savePath, true);

            part.FileName = savePath;
        }

        /// <summary>
        /// Scales the settings by integer division by 10, so Speed 55 gives spd 5 and 99 gives 9.
        /// The digits after "baidu_" become the per value; int.Parse throws on anything else, and
        /// doT2S catches that.
        /// </summary>
        private void Baidu_T2S(KDXFText2SoundParamter paramter, Part part,int n)
        {
            int speed = paramter.Speed / 10; // 语速，取值0-15，默认为5中语速
            int volumn = paramter.Volume / 10; // 音量，取值0-15，默认为5中音量
            int pitch = paramter.Pitch / 10; // 音调，取值0-15，默认为5中语调
            int voiceType = int.Parse(paramter.Voice_name.Replace("baidu_",""));//发音人
            var option = new Dictionary<string, object>()
                {
                    {"spd", speed},
                    {"vol", volumn},
                    {"pit", pitch},
                    {"per",voiceType }
                };
            //太老的系统需要先初始化
            if (Environment.OSVersion.Version.Major < 6)
            {
                // On OS major versions below 6, the process-wide protocol is narrowed to TLS for
                // this call and set to Ssl3 | Tls afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
            }

            //获取服务器下发的key和secret
            ServerKeyAndSecret p = null;
            if(paramter.ServerKeyAndSecret!=null)
            {
                p = paramter.ServerKeyAndSecret;
            }
            // Part credentials override the root's. Without either, the client from the previous
            // call or the constructor is used.
            if(part.param!=null&&part.param.ServerKeyAndSecret!=null)
            {
                p = part.param.ServerKeyAndSecret;
            }
            if(p!=null)
            {
                _ttsClient = new Baidu.Aip.Speech.Tts(p.appId, p.secretKey);
            }
            
            var t = _ttsClient.Synthesis(part.Text, option);
            //恢复
            if (Environment.OSVersion.Version.Major < 6)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls;
            }

            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData , "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3");
            // A non-zero ErrorCode writes no file and leaves part.FileName as it was.
            if (t.ErrorCode == 0)
            {
                File.WriteAllBytes(savePath, t.Data);

                part.FileName = savePath;
            }


        }

        /// <summary>
        /// Speed/25 - 2 maps onto the service's -2..2 scale, rounded to one decimal: 50 gives 0.0,
        /// 75 gives 1.0 and 60 gives 0.4. The voice type is the number after "T_". The request goes
        /// to TextToVoice.TTSNew with ServerKeyAndSecret, and the audio comes back as base64.
        /// </summary>
        private void Tencent_T2S(KDXFText2SoundParamter paramter,Part part,int n)
        {
            //语速，范围：[-2,2]，分别对应不同语速：-2代表0.6倍 -1代表0.8倍 0代表1.0倍（默认） 1代表1.2倍 2代表1.5倍。
            float speed = paramter.Speed/25f-2;
            speed = (float)Math.Round(speed, 1);//只有一位小数
            int volume = paramter.Volume / 10; // 音量，取值0-15，默认为5中音量
            int pitch = paramter.Pitch / 10; // 音调，取值0-15，默认为5中语调

            int voiceType = int.Parse(paramter.Voice_name.Replace("T_", ""));//发音人
            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".wav");

            //2.0 使用新sdk
            var t = TextToVoice.TTSNew(new SortedDictionary<string, object>(StringComparer.Ordinal)
            {
                ["Version"] = "2019-08-23",
                ["Action"] = "TextToVoice",
                ["Region"] = "ap-shanghai",

                ["Text"] = part.Text,
                ["SessionId"] = Guid.NewGuid().ToString("N"),
                ["ModelType"] = 1,
                ["ProjectId"] = 10182598,
                ["Volume"] = 10,
                ["Speed"] = speed,
                ["VoiceType"] = voiceType,
                ["PrimaryLanguage"] = 1,
                ["SampleRate"] = 16000,
                ["Codec"] = "wav"
            }, paramter.ServerKeyAndSecret);

            bool p = false;
            //“=”填充，为保证字符长度为4的倍数。转成二进制文件，可以正常播放。转成base4则不能播放
            if (t.Audio.Length % 4 > 0)
            {
                // Pads the base64 text to a multiple of four so FromBase64String accepts it; a
                // length of 10 becomes 12 with "==".
                t.Audio = t.Audio.PadRight(t.Audio.Length + 4 - t.Audio.Length % 4, '=');
            }

            if (voiceType == 1000 || voiceType == 1001 || voiceType == 1002 || voiceType == 1003||voiceType==1051||voiceType==1050)
                p = true;
            //通过base64 解码成二进制文件
            byte[] arrayBuffer = Convert.FromBase64String(t.Audio);

            // These arguments match the 16000 Hz request: 32000 is 16000 samples per second times
            // 2 bytes per 16-bit mono sample.
            byte[] arrayheadBuffer = WaveHeaderUtil.getWaveFileHeader(16000, 1, 16, 32000, arrayBuffer.Length);
            
            FileStream fs = new FileStream(savePath, FileMode.Create);
            // For the listed voice types, bytes 4–7 of the returned data (the RIFF chunk size in a
            // WAV header) are overwritten with the value from a header built for the decoded
            // length. Other voice types are saved exactly as returned.
            if(p)
            {
                for(int i = 4; i < 8; i++)
                {
                    arrayBuffer[i] = arrayheadBuffer[i];
                }
            }

            fs.Write(arrayBuffer, 0, arrayBuffer.Length);
            fs.Flush();
            fs.Close();

            part.FileName = savePath;
        }


        /// <summary>
        /// Converts settings with (x/10 - 5) * 100 using integer division, so Speed 73 gives 200
        /// and 50 gives 0; Volume passes through unchanged. The voice is the name after "ali_", and
        /// the credentials go to the REST synthesizer.
        /// </summary>
        private void Ali_T2S(KDXFText2SoundParamter paramter, Part part,int n)
        {
            //以 0 为基准大小，-500~500。-500 对应最小 5%的默认语速，500 对应最大 5 倍语速。
            int speed = (paramter.Speed/10-5)*100; // 语速，取值-500 ~ 500
            int volume = paramter.Volume;// 音量，取值0-100
            int pitch = (paramter.Pitch/10-5)*100;// 音调，取值-500~500
            string voiceType = paramter.Voice_name.Replace("ali_","");//发音人

            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3");
            dub.ali.SpeechSynthesizerRESTFull t = new dub.ali.SpeechSynthesizerRESTFull(paramter.ServerKeyAndSecret);
            t.Synthesis(part.Text, savePath, voiceType, volume, speed, pitch);

            part.FileName = savePath;
        }

        //搜狗V1
        //语速speakingRate 的取值范围为 [0.25,4]。例如，1.0 表示语速标准，2.0 表示正常语速 2 倍速，0.5 表示正常语速 0.5 倍速。
        //音量ttsConfig.volume 的取值范围为 [-50,50]，0 表示标准音量。
        //语调ttsConfig.pitch 的取值范围为 [-50,50]，0 表示标准语调。
        private void Sogou_T2S(KDXFText2SoundParamter paramter, Part part,int n)
        {
            // Part credentials, when present, take priority over the root's.
            ServerKeyAndSecret p = null;
            if (paramter.ServerKeyAndSecret != null)
            {
                p = paramter.ServerKeyAndSecret;
            }
            if (part.param != null && part.param.ServerKeyAndSecret != null)
            {
                p = part.param.ServerKeyAndSecret;
            }

            // Speed 50 gives 0.3 + 0.7 = 1.0 and Pitch 50 gives 0.2 + 0.8 = 1.0, so a setting of
            // 50 maps to the normal rate and pitch.
            double speed = paramter.Speed*3.0/500+0.7; // 语速，取值[0.7-3.7]
            double volume = paramter.Volume * 3.0 / 500 ;// 默认为1.0
            double pitch = paramter.Pitch/250.0+0.8;// 语调，取值0.8 - 1.2
            string voiceType = paramter.Voice_name.Replace("sogou_", "");//发音人

            RequestBody body = new RequestBody();
            RequestBodyConfig config = new RequestBodyConfig();

            RequestBodyConfigAudio audio_config = new RequestBodyConfigAudio();
            audio_config.audio_encoding = "MP3";
            audio_config.pitch = pitch; // 语调，取值0.8 - 1.2
            audio_config.speaking_rate = speed; // 语速，取值[0.7-3.7]
            // The volume sent is fixed at 1.3, whatever the Volume setting is.
            audio_config.volume =1.3;// 暂未告诉默认为1.3
            config.audio_config = audio_config;

            RequestBodyConfigVoice voice_config = new RequestBodyConfigVoice();
            string language_code = "zh-cmn-Hans-CN";         
            // These two voices are sent with the en-US language code; all other voices use the
            // Mandarin code.
            if ("lily-pro".Equals(voiceType)|| "jack-pro".Equals(voiceType))
            {
                language_code = "en-US";
            }
            voice_config.language_code = language_code;
            voice_config.speaker = voiceType;
            config.voice_config = voice_config;

            RequestBodyInput input = new RequestBodyInput();
            input.text = part.Text.Trim();
            body.input = input;

            body.config = config;

            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3");
            SougouTextTooVoice t = new SougouTextTooVoice(p);
            // 调用方法。
            t.Synthesis(body, savePath);

            part.FileName = savePath;
        }

        //华为云
        private void HW_T2S(KDXFText2SoundParamter paramter, Part part, int n)
        {

            // Speed and Pitch are centred on 50 and scaled by 10, so Speed 60 gives 100 and 40
            // gives -100. Volume is fixed at 100, the output is 16000 Hz WAV, and the voice is the
            // name after "HW_".
            string savePath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\tts_sample" + Guid.NewGuid().ToString("N") + ".wav");

            ConfigHW config = new ConfigHW();
            config.sample_rate = "16000";
            config.audio_format = "wav";

            config.speed = (paramter.Speed-50)*10;
            config.pitch = (paramter.Pitch- 50) * 10; 
            config.volume = 100;

            config.property = paramter.Voice_name.Replace("HW_", "");//发音人

            RequestBodyHW body = new RequestBodyHW();
            body.text = part.Text;
            body.config = config;

            HuaWeiTTS t = new HuaWeiTTS(paramter.ServerKeyAndSecret);
            t.Synthesis(body, savePath);

            part.FileName = savePath;
        }
    }
}
