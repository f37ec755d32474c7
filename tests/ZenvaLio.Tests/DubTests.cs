/*
 * Reaches internal types of the app assembly by reflection: the OCR reply parser and the template
 * filter. Parse unwraps reflection errors so that tests see the exception the parser threw. The
 * filter is rebuilt for each call with a type and a keyword, then asked about one template.
 */
using System;
using System.Reflection;
using Xunit;
using elteNia.model;

namespace ZenvaLio.Tests
{
    /// <summary>
    /// 语音播报页：图片识字（讯飞应答解析）、文本模板按类型和关键词过滤
    /// </summary>
    public class DubTests
    {
        private static readonly Assembly App = typeof(TextTemplate).Assembly;

        private static object Parse(string json)
        {
            try
            {
                return App.GetType("DazzleUI2.Demo.ifly.ocr.IFlyOcrUtil").GetMethod("parse").Invoke(null, new object[] { json });
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps anything the parser throws in a TargetInvocationException.
                // Rethrowing the inner exception lets Assert.Throws<Exception> match, because
                // Assert.Throws needs the exact type.
                throw ex.InnerException;
            }
        }

        [Fact]
        public void IFlyOcrReplyGivesOneLinePerTextLine()
        {
            object data = Parse("{\"code\":\"0\",\"desc\":\"success\",\"data\":{\"block\":[{\"type\":\"text\",\"line\":[{\"word\":[{\"content\":\"苹果\"},{\"content\":\"5元\"}]},{\"word\":[{\"content\":\"香蕉\"}]}]}]}}");

            // Words in one line are joined with no separator, and each line ends with CRLF: 苹果 and
            // 5元 give 苹果5元.
            Assert.Equal("苹果5元\r\n香蕉\r\n", data.GetType().GetProperty("dataStr").GetValue(data));
        }

        [Fact]
        public void IFlyOcrErrorCodeThrowsDesc()
        {
            // A nonzero code must throw a plain Exception whose message is the desc text,
            // unchanged.
            Exception ex = Assert.Throws<Exception>(() => Parse("{\"code\":\"10105\",\"desc\":\"illegal access|illegal X-Appid\"}"));

            Assert.Equal("illegal access|illegal X-Appid", ex.Message);
        }

        [Fact]
        public void TemplateFilterByTypeThenKeyword()
        {
            Type t = App.GetType("elteNia.windows.TextTemplateByTypeKeywordsFilter");
            Func<string, string, TextTemplate, bool> filter = (type, keyword, m) =>
                (bool)t.GetMethod("FilterItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Activator.CreateInstance(t, type, keyword), new object[] { m });
            var tt = new TextTemplate { type = "商超", Content = "本店苹果特价" };

            // A null keyword applies no keyword filter. 全部 accepts any type, and 我的 rejects a
            // template of type 商超.
            Assert.True(filter("全部", null, tt));
            Assert.False(filter("我的", null, tt));
            Assert.True(filter("商超", "苹果", tt));
            // The keyword is looked for in Content. 香蕉 does not occur there, so the template is
            // hidden even under 全部.
            Assert.False(filter("全部", "香蕉", tt));
        }
    }
}
