/*
 * Converts strings to and from Base64 AES ciphertext. The key is the UTF-8 bytes of a string, and
 * the cipher runs in ECB mode with PKCS7 padding. AesDecrypt reverses AesEncrypt only when both
 * get the same key, and the template window reads and writes its files through these methods using
 * AESPW.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace elteNia.util
{
    class AESUtil
    {
        /// <summary>
        /// AES 加密
        /// </summary>
        public static string AesEncrypt(string str, string key)
        {
            // Null or empty input yields null, not ciphertext, so callers must handle a null
            // result.
            if (String.IsNullOrEmpty(str)) return null;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

            // The key's UTF-8 byte length must be 16, 24 or 32, or setting Key throws.
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateEncryptor();
            // PKCS7 pads to a 16-byte multiple: a 5-byte input becomes one block, and a 16-byte
            // input gets a whole extra block.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// AES 解密
        /// </summary>
        public static string AesDecrypt(string str, string key)
        {
            if (String.IsNullOrEmpty(str)) return null;
            // Invalid Base64 throws FormatException, and nothing here catches it.
            Byte[] toEncryptArray = Convert.FromBase64String(str);
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateDecryptor();
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Encoding.UTF8.GetString(resultArray);
        }
        /// <summary>
        /// The template window passes this shared key to both methods.
        /// </summary>
        public static string AESPW = "REPLACE_AES_KEY_";
    }
}
