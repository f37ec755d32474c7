/*
 * Reads from a USB dongle through the SoftKey class: each method first locates the device path
 * with FindPort, then issues reads with the fixed key pair. Any nonzero return code along the way
 * yields an empty string instead of an exception.
 */
namespace SoftKey
{
    /// <summary>
    /// 域天加密狗
    /// </summary>
    public class YTSoftKeyUtil
    {
        /// <summary>
        /// 加密狗读密码
        /// </summary>
        private const string HKey = "YOUR_DONGLE_HKEY";
        private const string LKey = "YOUR_DONGLE_LKEY";

        /// <summary>
        /// 读加密狗里的注册码（地址 0 为长度，地址 1 起为注册码），没有加密狗返回空
        /// </summary>
        public static string GetResiterCodeFromTY()
        {
            SoftKey ytSoftKey = new SoftKey();
            string keyPath = "";
            if (ytSoftKey.FindPort(0, ref keyPath) != 0)
            {
                return "";
            }
            byte len = 0;
            string code = "";
            // The length byte at address 0 is read first and then used as the count for the string
            // read starting at address 1; the || skips the string read when the length read fails.
            if (ytSoftKey.YRead(ref len, 0, HKey, LKey, keyPath) != 0 || ytSoftKey.YReadString(ref code, 1, len, HKey, LKey, keyPath) != 0)
            {
                return "";
            }
            return code;
        }

        /// <summary>
        /// 加密狗的锁号，没有加密狗返回空
        /// </summary>
        public static string GetDeviceId()
        {
            SoftKey ytSoftKey = new SoftKey();
            string keyPath = "";
            int id_1 = 0, id_2 = 0;
            if (ytSoftKey.FindPort(0, ref keyPath) != 0 || ytSoftKey.GetID(ref id_1, ref id_2, keyPath) != 0)
            {
                return "";
            }
            // Each 32-bit id becomes eight uppercase hex digits, e.g. 255 and 16 give
            // "000000FF00000010".
            return id_1.ToString("X8") + id_2.ToString("X8");
        }
    }
}
