/*
 * Shows a save dialog with a fixed default name and the caller's filter string, and returns the
 * chosen path, or null when cancelled.
 */
using Microsoft.Win32;
using System;

namespace elteNia.util
{
    class FileDialogUtil
    {
        public static string SelectSaveFile(object name, string extension)
        {
            // The working directory is saved and restored around the dialog, because relative
            // paths such as the ffmpeg path resolve against it.
            var rs = Environment.CurrentDirectory;
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.FileName = System.IO.Path.GetFileNameWithoutExtension("yixun合成");
            saveFileDlg.Filter = extension;
           
            string filepath = null;
            if (saveFileDlg.ShowDialog() == true)
            {
                filepath = saveFileDlg.FileName;
            }
            Environment.CurrentDirectory = rs;
            return filepath;
        }
    }
}
