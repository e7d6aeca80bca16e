/*
 * Exposes the application's base directory as reported by the current AppDomain.
 */
using System;

namespace XFrame.Util
{
    public static class EnvironmentUtil
    {
        /// <summary>
        /// 程序所在目录
        /// </summary>
        public static string FolderPath4App
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
