/*
 * Hash helpers that turn text into fixed-format strings. CreateToken and HmacSHA1Encrypt key an
 * HMAC (SHA-256 and SHA-1) with a secret and return the digest as Base64. MD5 returns a lowercase
 * hex digest built by byteArrayToHexString, which maps each byte through byteToHexString and the
 * HexCode table.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenvaLio.util
{
    class EncryptUtil
    {
        public static String CreateToken(string message, string secret)
        {
            // A null secret is treated as an empty key instead of throwing.
            secret = secret ?? "";
            // With ASCII encoding, any non-ASCII character in the message or secret is hashed as
            // '?', unlike HmacSHA1Encrypt, which uses UTF-8.
            var encoding = new System.Text.ASCIIEncoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hashmessage);
            }
        }

        public static String HmacSHA1Encrypt(string encryptText, string encryptKey)
        {
            HMACSHA1 hMACSHA1 = new HMACSHA1();
            hMACSHA1.Key = Encoding.UTF8.GetBytes(encryptKey);
            byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(encryptText);
            byte[] hashBytes = hMACSHA1.ComputeHash(dataBuffer);
            return Convert.ToBase64String(hashBytes);
        }

        private static string[] HexCode = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "a", "b", "c", "d", "e", "f" };

        public static string MD5(string pstr)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, so the result is always 32 lowercase hex characters.
            return byteArrayToHexString(
                md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(pstr)));
        }
        /// <summary>
        /// 转换一个字节为十六进制的字符串形式
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static string byteToHexString(byte b)
        {
            int n = b;
            if (n < 0)
                n = 256 + n;
            // Splits the byte into high and low nibbles: 171 (0xAB) gives d1 = 10 and d2 = 11,
            // which produces "ab".
            int d1 = n / 16;
            int d2 = n % 16;
            return HexCode[d1] + HexCode[d2];
        }
        /// <summary>
        /// 转换一个字节数组为十六进制的字符串形式
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static string byteArrayToHexString(byte[] b)
        {
            // An empty array returns the empty string.
            string result = "";
            for (int i = 0; i < b.Length; i++)
            {
                result += byteToHexString(b[i]);
            }
            return result;
        }
    }
}
