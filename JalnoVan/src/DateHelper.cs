/*
 * Sets the system clock from a time string and converts dates to Unix epoch milliseconds.
 */
using System;

namespace JalnoVan
{
    public class DateHelper
    {
        /// <summary>
        /// 设置时间
        /// </summary>
        public static void SetLocalTime(DateTime startTime, string dateTimeValue)
        {
            TimeSpan span = (DateTime.UtcNow - startTime);

            // Subtracting the negated span adds the time elapsed since startTime, e.g. 3 s elapsed
            // turns "10:00:00" into 10:00:03.
            DateTime dateTime = Convert.ToDateTime(dateTimeValue).Subtract(-span);

            DateTime dateTime2 = dateTime.AddHours(8);
            Client.BELROBEX.Systemtime systemTime = new Client.BELROBEX.Systemtime();
            systemTime.FromDateTime(dateTime2);
            Win32API.SetLocalTime(ref systemTime);

        }
        /// <summary>
        /// 转换为Unix时间戳(毫秒)
        /// </summary>
        public static long ToUnixTimeMilliseconds(DateTime dateTime)
        {
            DateTime startDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Local and unspecified kinds are converted to UTC first; the cast drops fractional
            // milliseconds.
            return (long)(dateTime.ToUniversalTime() - startDateTime).TotalMilliseconds;
        }
    }
}
