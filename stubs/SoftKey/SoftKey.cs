// 替代域天 USB 加密狗（VID_3689）的厂商类 SoftKey（设备，无法取得）：只含 YTSoftKeyUtil 调用的成员。
// 这台机器上没有加密狗：每个方法都返回“未找到加密锁”，不给出任何锁号或注册码。
namespace SoftKey
{
    public class SoftKey
    {
        /// <summary>
        /// 未找到加密锁
        /// </summary>
        private const int NOUSBKEY = -92;

        /// <summary>
        /// 从第 start 把锁开始查找，找到时 OutPath 为锁的路径并返回 0
        /// </summary>
        public int FindPort(int start, ref string OutPath)
        {
            OutPath = "";
            return NOUSBKEY;
        }

        public int GetID(ref int id_1, ref int id_2, string InPath)
        {
            return NOUSBKEY;
        }

        public int YRead(ref byte OutData, short Address, string HKey, string LKey, string InPath)
        {
            return NOUSBKEY;
        }

        public int YReadString(ref string outstring, short Address, int mylen, string HKey, string LKey, string InPath)
        {
            return NOUSBKEY;
        }
    }
}
