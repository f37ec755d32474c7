/*
 * Lists language choices, with DEFAULT at zero ahead of English and Chinese.
 */
namespace TencentCloud.Common.Profile
{
    public enum Language
    {
        DEFAULT,
        EN_US,                          // 英文（国际）
        ZH_CN                           // 中文
    }
}
