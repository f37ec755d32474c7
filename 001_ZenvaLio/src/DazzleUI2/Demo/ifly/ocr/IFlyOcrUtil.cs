using System;
using System.Text;
using Newtonsoft.Json.Linq;
using DazzleUI2.Demo.ifly.ocr.model;

namespace DazzleUI2.Demo.ifly.ocr
{
    /// <summary>
    /// Turns an OCR JSON reply into plain text by walking data.block, then each block's line, then
    /// each line's word, joining the word contents and ending every line with CRLF.
    /// </summary>
    class IFlyOcrUtil
    {
        /// <summary>
        /// 解析识别结果，每行文字一行；code不为0时抛出desc
        /// </summary>
        /// <param name="json">讯飞的json应答</param>
        /// <returns></returns>
        public static Data parse(string json)
        {
            JObject rep = JObject.Parse(json);
            // code is compared as a string; any value other than "0", including a missing code,
            // throws with the desc text as the message.
            if (!"0".Equals(rep.Value<string>("code")))
            {
                throw new Exception(rep.Value<string>("desc"));
            }
            StringBuilder sb = new StringBuilder();
            foreach (JToken block in rep["data"]["block"])
            {
                foreach (JToken line in block["line"])
                {
                    foreach (JToken word in line["word"])
                    {
                        sb.Append(word.Value<string>("content"));
                    }
                    // Example: a line with words "ab" and "cd" becomes "abcd\r\n".
                    sb.Append("\r\n");
                }
            }
            return new Data { dataStr = sb.ToString() };
        }
    }
}
