/*
 * Returns a file name's extension without its dot; null or no extension gives an empty string.
 */
using System.IO;

namespace XFrame.Util
{
    public static class FileUtil
    {
        /// <summary>
        /// 扩展名，不含点
        /// </summary>
        public static string GetExtName(string fileName)
        {
            return Path.GetExtension(fileName ?? "").TrimStart('.');
        }
    }
}
