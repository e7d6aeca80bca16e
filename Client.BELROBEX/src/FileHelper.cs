/*
 * Static helpers that walk a directory tree recursively. One totals file sizes, two delete files,
 * and one copies a tree to another location. ClearCacheAllFiles deletes every file, while
 * ClearCacheFiles deletes only files not written within a given number of months. Both deleting
 * helpers remove files one at a time through DeleteFile, which logs and swallows per-file errors,
 * and both leave every directory in place. Listing errors are not caught in the size and clearing
 * methods, while CopyFilesToNew turns errors raised after the target is created into a false
 * result.
 */
using System;
using System.IO;

namespace Client.BELROBEX
{
    public class FileHelper
    {
        /// <summary>
        /// 获取指定目录大小
        /// </summary>
        /// <returns></returns>
        public static long GetDirectoryLength(string dirPath)
        {
            // A missing directory counts as 0. Each subdirectory adds its own total by recursion,
            // so with files of 100 and 50 bytes and a subfolder holding 30 bytes the result is
            // 180.
            if (!Directory.Exists(dirPath))
                return 0;
            long len = 0;
            DirectoryInfo di = new DirectoryInfo(dirPath);
            foreach (FileInfo fi in di.GetFiles())
            {
                len += fi.Length;
            }
            DirectoryInfo[] dis = di.GetDirectories();
            if (dis.Length > 0)
            {
                for (int i = 0; i < dis.Length; i++)
                {
                    len += GetDirectoryLength(dis[i].FullName);
                }
            }
            return len;
        }

        /// <summary>
        /// 清理N个月前的文件
        /// </summary>
        public static void ClearCacheFiles(string cachePath, int months)
        {
            if (!Directory.Exists(cachePath))
            {
                return;
            }
            // With months = 3, files written within the last three months are kept. With 0, any
            // file last written before this moment goes. Both sides of the comparison use local
            // time.
            DateTime saveDate = DateTime.Now.AddMonths(-months); //需要保留的文件的最早修改时间
            DirectoryInfo folder = new DirectoryInfo(cachePath);            
            foreach (FileInfo file in folder.GetFiles())
            {
                // Only files strictly older than the cutoff are deleted; a file written exactly at
                // the cutoff is kept.
                if (file.LastWriteTime < saveDate)//如果文件修改时间小于指定的时间，删除文件
                {
                    DeleteFile(file.FullName);
                }
            }
            DirectoryInfo[] folders = folder.GetDirectories();
            if (folders.Length > 0)
            {
                foreach (DirectoryInfo tempF in folders)
                {
                    // Each subdirectory is cleared with the same month count, so the cutoff is
                    // recomputed per folder from the current time; emptied folders stay in place.
                    ClearCacheFiles(tempF.FullName, months);
                }
            }            
        }

        /// <summary>
        /// 清理缓存目录
        /// </summary>
        /// <param name="cachePath"></param>
        public static void ClearCacheAllFiles(string cachePath)
        {
            if (!Directory.Exists(cachePath))
            {
                return;
            }            
            DirectoryInfo folder = new DirectoryInfo(cachePath);
            foreach (FileInfo file in folder.GetFiles())
            {
                // Every file is deleted regardless of age, and then the same is done in each
                // subfolder.
                DeleteFile(file.FullName);
            }
            DirectoryInfo[] folders = folder.GetDirectories();
            if (folders.Length > 0)
            {
                foreach (DirectoryInfo tempF in folders)
                {
                    ClearCacheAllFiles(tempF.FullName);
                }
            }  
        }

        /// <summary>
        /// 删除指定的单个文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    // Checking File.Exists first skips files already gone. Exceptions are logged
                    // rather than rethrown, so a locked file does not stop the clearing loops.
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog(string.Format("[删除文件][路径:{0}]异常:", filePath) + ex.Message, "FileHelper.DeleteFile", ex);
            }            
        }

        /// <summary>
        /// 拷贝整个目录下的东西到指定目录
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public static bool CopyFilesToNew(string sourcePath, string savePath)
        {
            //目标目录不存在时先创建
            if (!Directory.Exists(savePath))
            {
                // The target is created outside the try block, so a failure here throws instead of
                // returning false.
                Directory.CreateDirectory(savePath);
            }
            try
            {
                string[] subDirectories = System.IO.Directory.GetDirectories(sourcePath);
                string[] files = System.IO.Directory.GetFiles(sourcePath);
                if (files.Length > 0)
                {
                    for (int j = 0; j < files.Length; j++)
                    {
                        // Existing target files are overwritten, and paths are joined with a
                        // backslash.
                        System.IO.File.Copy(sourcePath + "\\" + Path.GetFileName(files[j]), savePath + "\\" + Path.GetFileName(files[j]), true);
                    }
                }
                if (subDirectories.Length > 0)
                {
                    for (int i = 0; i < subDirectories.Length; i++)
                    {
                        System.IO.Directory.GetDirectories(sourcePath + "\\" + System.IO.Path.GetFileName(subDirectories[i]));
                        // Each subfolder is copied by recursion, and the first subtree that fails
                        // stops the loop with false.
                        if (!CopyFilesToNew(sourcePath + "\\" + Path.GetFileName(subDirectories[i]), savePath + "\\" + Path.GetFileName(subDirectories[i])))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception yields false, and files already copied before the failure stay in
                // the target.
                return false;
            }
            return true;
        }
    }
}
