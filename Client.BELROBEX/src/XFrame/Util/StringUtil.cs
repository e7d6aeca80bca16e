/*
 * Truncates strings with a suffix, and derives random non-negative numbers from GUIDs.
 */
using System;

namespace XFrame.Util
{
    public static class StringUtil
    {
        /// <summary>
        /// 截取前 length 个字符，截断时加上 suffix
        /// </summary>
        public static string StringTruncat(string text, int length, string suffix)
        {
            // Null, empty, a negative length or text no longer than length comes back unchanged.
            // ("abcdef", 3, "...") gives "abc...".
            if (string.IsNullOrEmpty(text) || length < 0 || text.Length <= length) return text;
            return text.Substring(0, length) + suffix;
        }

        /// <summary>
        /// 由新 Guid 得到的正整数
        /// </summary>
        public static long GetGuidHashCode()
        {
            // The remainder keeps the value below 10^12 in magnitude, so Math.Abs never sees
            // long.MinValue.
            return Math.Abs(BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) % 1000000000000L);
        }
    }
}
