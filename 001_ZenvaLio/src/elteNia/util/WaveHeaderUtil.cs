using System.Linq;

namespace elteNia.util
{
    class WaveHeaderUtil
    {
        /// <summary>
        /// Builds a 44-byte PCM WAVE header, with multi-byte fields in little-endian order.
        /// fileLenIncludeHeader is the whole file size. Example: 16000 Hz, mono, 16-bit, one
        /// second: bytePerSecond 32000 and file size 32044 give a RIFF size of 32036, a data size
        /// of 32000 and a block align of 2.
        /// </summary>
        public static byte[] getWaveFileHeader(int sampleRate, int channels, int bitsPerSample, int bytePerSecond, long fileLenIncludeHeader)
        {
            byte[] header = new byte[44];
            long totalDataLen = fileLenIncludeHeader - 8;
            long subChunk2Size = totalDataLen - 36;

            header[0] = (byte)'R'; // RIFF chunk
            header[1] = (byte)'I';
            header[2] = (byte)'F';
            header[3] = (byte)'F';
            header[4] = (byte)(totalDataLen & 0xff); // frame size from next byte to the end of file
            header[5] = (byte)((totalDataLen >> 8) & 0xff);
            header[6] = (byte)((totalDataLen >> 16) & 0xff);
            header[7] = (byte)((totalDataLen >> 24) & 0xff);

            header[8] = (byte)'W';  // WAVE head
            header[9] = (byte)'A';
            header[10] = (byte)'V';
            header[11] = (byte)'E';

            header[12] = (byte)'f';  // 'fmt ' fmt chunk defination
            header[13] = (byte)'m';
            header[14] = (byte)'t';
            header[15] = (byte)' ';

            header[16] = 16;  // 4 bytes: size of 'fmt ' chunk
            header[17] = 0;
            header[18] = 0;
            header[19] = 0;

            header[20] = 1;  // format = 1 (format = PCM)
            header[21] = 0;
            // The channel count is stored in one byte, so only values up to 255 survive.
            header[22] = (byte)channels; //total number of channels
            header[23] = 0;

            header[24] = (byte)(sampleRate & 0xff); // samples per second
            header[25] = (byte)((sampleRate >> 8) & 0xff);
            header[26] = (byte)((sampleRate >> 16) & 0xff);
            header[27] = (byte)((sampleRate >> 24) & 0xff);

            // The byte rate comes from the caller, not from the other arguments. It must equal
            // sampleRate * channels * bitsPerSample / 8 to match the block align written below.
            header[28] = (byte)(bytePerSecond & 0xff); // byteRate = bitsPerSample * channels * sampleRate / 8
            header[29] = (byte)((bytePerSecond >> 8) & 0xff);
            header[30] = (byte)((bytePerSecond >> 16) & 0xff);
            header[31] = (byte)((bytePerSecond >> 24) & 0xff);
            header[32] = (byte)((bitsPerSample * channels) / 8); // block align == channels * bitsPerSample / 8
            header[33] = 0;
            header[34] = (byte)bitsPerSample; // bits per sample
            header[35] = 0;
            header[36] = (byte)'d';
            header[37] = (byte)'a';
            header[38] = (byte)'t';
            header[39] = (byte)'a';
            header[40] = (byte)(subChunk2Size & 0xff); // byte4: size of the data = frame size - 44 (header size)
            header[41] = (byte)((subChunk2Size >> 8) & 0xff);
            header[42] = (byte)((subChunk2Size >> 16) & 0xff);
            header[43] = (byte)((subChunk2Size >> 24) & 0xff);
            return header;
        }
    }
}
