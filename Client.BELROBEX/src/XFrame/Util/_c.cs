/*
 * Converts loosely typed values, such as database fields, to strings, numbers and dates without
 * throwing. Null and DBNull become "", and failed parses become 0 or DateTime.MinValue. IfNull is
 * the base step the other converters build on, and several converters are extension methods on
 * object. The class also exposes the shared logger and an XML deserializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using XFrame.Data;

namespace XFrame.Util
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public static class _c
    {
        /// <summary>
        /// 日志
        /// </summary>
        public static JLogger Logger
        {
            get { return JLogger.Current; }
        }

        /// <summary>
        /// 转文本，null 与 DBNull 为空串
        /// </summary>
        public static string IfNull(this object obj)
        {
            return _v.IsNull(obj) ? "" : obj.ToString();
        }

        public static string ToString(object obj)
        {
            return IfNull(obj);
        }

        /// <summary>
        /// 转整数，不能转换时为 0
        /// </summary>
        public static int ToInt(this object obj)
        {
            int val;
            // The integer parse is tried first. "12.7" fails it and moves on to the decimal path.
            if (int.TryParse(IfNull(obj).Trim(), out val)) return val;
            decimal dec;
            // The cast truncates toward zero: "12.7" gives 12 and "-3.9" gives -3. Values outside
            // int range give 0.
            if (decimal.TryParse(IfNull(obj).Trim(), out dec) && dec >= int.MinValue && dec <= int.MaxValue) return (int)dec;
            return 0;
        }

        public static decimal ToDecimal(this object obj)
        {
            decimal val;
            return decimal.TryParse(IfNull(obj).Trim(), out val) ? val : 0;
        }

        public static DateTime ToDateTime(this object obj)
        {
            if (obj is DateTime) return (DateTime)obj;
            DateTime val;
            // Parsing follows the current culture's date format.
            return DateTime.TryParse(IfNull(obj), out val) ? val : DateTime.MinValue;
        }

        /// <summary>
        /// XML 文本转对象
        /// </summary>
        public static T XmlString2Object<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // Unlike the converters above, malformed XML throws here.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
