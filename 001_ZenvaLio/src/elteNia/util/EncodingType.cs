/*
 * Guesses a file's text encoding from its full byte content. The path overload opens the file and
 * passes the stream to the stream overload. That overload reads every byte, runs the UTF-8
 * structure check first, then looks for UTF-16 byte order marks. Encoding.Default is returned when
 * nothing matches.
 */
using System;
using System.Text;
using System.IO;


namespace elteNia.util
{
    /// <summary>
    /// 编码类型
    /// </summary>
    public class EncodingType
    {

        /// <summary>
        /// 判断文件的编码类型
        /// </summary>
        /// <param name="FILE_NAME">文件路径</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetType(string FILE_NAME)
        {
            // The file is opened read-only and closed here once the stream overload has produced
            // its answer.
            FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read);
            Encoding r = GetType(fs);
            fs.Close();
            return r;
        }

        /// <summary>
        /// Reads from the stream's current position to its end. Closing the BinaryReader also
        /// closes the underlying stream, so the caller cannot reuse it afterwards.
        /// </summary>
        public static System.Text.Encoding GetType(FileStream fs)
        {
            byte[] Unicode = new byte[] { 0xFF, 0xFE };
            byte[] UnicodeBIG = new byte[] { 0xFE, 0xFF };
            byte[] UTF8 = new byte[] { 0xEF, 0xBB, 0xBF }; //带BOM 
            Encoding reVal = Encoding.Default;

            BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default);
            int i;
            // A length above int.MaxValue fails the parse and leaves i at 0, so no bytes are read
            // and the empty array is reported as UTF-8 below.
            int.TryParse(fs.Length.ToString(), out i);
            byte[] ss = r.ReadBytes(i);
            // The structure check runs first, so plain ASCII text is also reported as UTF-8. The
            // UTF-8 BOM test indexes three bytes, the UTF-16 BOM tests two.
            if (IsUTF8Bytes(ss) || (ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF)
            {
                reVal = Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE)
            {
                reVal = Encoding.Unicode;
            }
            r.Close();
            return reVal;
        }

        /// <summary>
        /// Walks the bytes as UTF-8 sequences. charByteCounter is 1 between characters; otherwise
        /// it counts the continuation bytes still expected, plus one. An empty array returns true.
        /// </summary>
        private static bool IsUTF8Bytes(byte[] data)
        {
            int charByteCounter = 1;  //计算当前正分析的字符应还有的字节数   
            byte curByte; //当前分析的字节. 
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    // The loop below counts leading 1 bits after the first. Example: 0xE4 (1110
                    // 0100) shifts to 0xC8 and then 0x90, both with the top bit set, then to 0x20.
                    // The counter goes from 1 to 3, so two continuation bytes must follow.
                    if (curByte >= 0x80)
                    {
                        //判断当前 
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X   
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            // A counter still at 1 means the byte was 10xxxxxx, a continuation
                            // byte with no lead byte before it. 0xFE gives 7 and 0xFF gives 8,
                            // both above the limit of 6.
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1   
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    // After the last continuation byte the counter is back at 1, and the next byte
                    // is read as a lead byte.
                    charByteCounter--;
                }
            }
            // Data that ends partway through a multi-byte sequence is not UTF-8.
            if (charByteCounter > 1)
            {
                return false;
            }
            return true;
        }
    }
}
