/*
 * Synthesizes speech with two HTTP calls. T2S sends the encoded text and voice settings to
 * /speech/t2s and gets back a task id. It then passes that id straight to downLoadMediaFile, which
 * fetches the audio from /speech/download into the given file. Both calls carry the stored
 * register code.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using elteNia.api;

namespace elteNia.business
{
    public class SpeechT2SMyServer
    {
        /// <param name="speed">0.5 ~ 2.0 </param>
        /// <param name="volume">0 ~ 100</param>
        /// <param name="text">必须utf8</param>
        /// <param name="fileName">保存到文件的绝对路径地址</param>
        public static void T2S(float speed, int volume,string text,string voiceId,string fileName)
        {
            string apiPath = "/speech/t2s";
            text=text.Trim();//去除前后空格字符
            // UrlEncode writes spaces as "+". The replacements turn spaces into %20, escape "*"
            // and restore "~", so "a b*" becomes "a%20b%2A".
            text = System.Web.HttpUtility.UrlEncode(text, Encoding.UTF8).Replace("+", "%20").Replace("*","%2A").Replace("%7E", "~");

            //二、构造请求参数列表
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("text", text);
            // The invariant culture keeps a decimal point, so 1.5 is sent as "1.5" and not "1,5"
            // on any locale.
            parameters.Add("speed", speed.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("volume", volume.ToString());
            parameters.Add("voiceId", voiceId);
            parameters.Add("registerCode", Properties.Settings.Default.RegisterCode);
            //三、发起请求
            string taskId = ApiUtil.get(apiPath, parameters,false);
            //四、下载音频文件
            downLoadMediaFile(taskId, fileName);
        }


        private static void downLoadMediaFile(string taskId, string fileName)
        {
            string apiPath = "/speech/download";
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("dataId",taskId.Trim());
            parameters.Add("registerCode", Properties.Settings.Default.RegisterCode);
            //下载
            ApiUtil.getAndDownload(apiPath, parameters, fileName, false);
        }


    }
}
