/*
 * Joins audio files end to end into one output file. MP3 inputs are copied frame by frame without
 * re-encoding, while WAV inputs are decoded to PCM and written through one writer whose format
 * comes from the first input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
namespace elteNia.util
{
    class AudioUtil
    {
        /// <summary>
        /// Combines several Mp3 files into one
        /// </summary>
        /// <param name="outputfullName">The output file.</param>
        /// <param name="inputFiles">The input files.</param>
        public static void CombineMp3(List<String> inputFiles, String outputfullName)
        {
            using (FileStream outputStream = new FileStream(outputfullName, FileMode.Create))
            {
                foreach (string inputFile in inputFiles)
                {
                    Mp3FileReader mp3Reader = new Mp3FileReader(inputFile);
                    // A tag is written only while the output is still empty, which normally means
                    // only the first input's tag is kept and later tags are dropped.
                    if ((outputStream.Position == 0) && (mp3Reader.Id3v2Tag != null))
                    {
                        outputStream.Write(mp3Reader.Id3v2Tag.RawData, 0, mp3Reader.Id3v2Tag.RawData.Length);
                    }
                    Mp3Frame frame;
                    while ((frame = mp3Reader.ReadNextFrame()) != null)
                    {
                        outputStream.Write(frame.RawData, 0, frame.RawData.Length);
                    }
                }
            }
        }
        /// <summary>
        /// Combines several Wav files into one
        /// </summary>
        /// <param name="outputfullName">The output file.</param>
        /// <param name="inputFiles">The input files.</param>
        public static void CombineWav(List<String> inputFiles, String outputfullName)
        {
            // The output format comes from the first file after PCM conversion. An empty list
            // throws here because index 0 does not exist.
            WaveStream reader1 = WaveFormatConversionStream.CreatePcmStream(new WaveFileReader(inputFiles[0]));
            using (WaveFileWriter writer = new WaveFileWriter(outputfullName, reader1.WaveFormat))
            {
                // The loop starts at 0, so the first file is opened again for its data and reader1
                // only supplies the format. Bytes are appended unconverted, so all inputs must
                // share that format.
                for (int i = 0; i < inputFiles.Count; i++)
                {
                    WaveStream reader2 = WaveFormatConversionStream.CreatePcmStream(new WaveFileReader(inputFiles[i]));
                    Byte[] data = new Byte[reader2.Length];
                    reader2.Position = 0;
                    reader2.Read(data, 0, (Int32)reader2.Length);
                    writer.Write(data, 0, data.Length);
                }
            }
        }
    }
}
