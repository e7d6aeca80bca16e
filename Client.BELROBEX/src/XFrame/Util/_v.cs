/*
 * Null checks that treat DBNull like null. IsEmpty also treats text that is blank after ToString
 * and Trim as empty.
 */
using System;

namespace XFrame.Util
{
    /// <summary>
    /// 值判断
    /// </summary>
    public static class _v
    {
        public static bool IsNull(object obj)
        {
            return obj == null || obj == DBNull.Value;
        }

        public static bool IsEmpty(object obj)
        {
            return IsNull(obj) || obj.ToString().Trim().Length == 0;
        }

        public static bool IsNotEmpty(object obj)
        {
            return !IsEmpty(obj);
        }
    }
}
