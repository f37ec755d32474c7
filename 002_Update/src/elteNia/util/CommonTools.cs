/*
 * Static helpers for choosing and copying folders. CopyChildDir visits each first-level subfolder
 * of a source, creates the matching folder under the target and passes it to CopyDirFiles.
 * CopyDirFiles overwrites same-named files one level deep.
 */
using System;
using System.IO;

namespace elteNia.util
{
    class CommonTools
    {
        /// <summary>
        /// 选择文件夹
        /// </summary>
        /// <returns>null表示没有选择</returns>
        public static string chooseDirectory()
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return folderBrowserDialog1.SelectedPath;
            }
            return null;
        }


        /// <summary>
        /// 自动创建文件夹，如果文件夹不存在则创建，若已经存在则不改变
        /// </summary>
        /// <param name="path">要创建的文件夹的路径</param>
        public static void CreateDir(String path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            // Directory.CreateDirectory also builds missing parents, so a\b\c is created in full
            // when only a exists.
            if (!di.Exists)
            {
                Directory.CreateDirectory(path);
            }
        }




        /// <summary>
        /// Copies only the files directly inside path that match fileType, such as "*.dll", and
        /// ignores subfolders. Existing targets are overwritten because File.Copy gets true.
        /// GetFiles throws if path does not exist.
        /// </summary>
        internal static void CopyDirFiles(String path, String toPath, string fileType = "*.*")
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            foreach (FileInfo file in dir.GetFiles(fileType))
            {
                string fileName = Path.Combine(toPath, file.Name);
                File.Copy(file.FullName, fileName, true);
            }
        }

        /// <summary>
        /// 拷贝一级目录下面的内容（只拷贝一级子目录）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="toPath"></param>
        internal static void CopyChildDir(string path, string toPath )
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            // Grandchildren are not visited: for src\a\b\x.txt only the files directly in src\a
            // are copied, so b is neither created nor filled.
            foreach (DirectoryInfo childDir in dir.GetDirectories())
            {
                string toChildren = Path.Combine(toPath, childDir.Name);
                if (!Directory.Exists(toChildren))
                {
                    Directory.CreateDirectory(toChildren);
                }
                CopyDirFiles(childDir.FullName, toChildren);
            }
        }
    }
}
