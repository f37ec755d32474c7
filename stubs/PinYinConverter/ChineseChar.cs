// 替代 Microsoft.International.Converters.PinYinConverter（微软 Visual Studio International Pack 的 ChnCharInfo，本地源不提供）。
// 简单替身：不带读音字典，对任何字符都像原库遇到字典外字符时那样抛出异常，调用方因而原样保留该字符。
using System;
using System.Collections.ObjectModel;

namespace Microsoft.International.Converters.PinYinConverter
{
    public class ChineseChar
    {
        public ChineseChar(char ch)
        {
            throw new NotSupportedException("没有字符 " + ch + " 的读音数据");
        }

        /// <summary>
        /// This is never filled, because every constructor call throws.
        /// </summary>
        public ReadOnlyCollection<string> Pinyins { get; private set; }
    }
}
