/*
 * Declares Kernel32 functions to read and set the clock and a Systemtime struct passed to them by
 * reference; FromDateTime and ToDateTime convert between that struct and DateTime.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Client.BELROBEX
{
    public class SystemTimeWin32
    {
        /// <summary>
        /// SetSystemTime takes UTC, while SetLocalTime takes local time; changing the clock needs
        /// the system-time privilege.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern bool SetSystemTime(ref Systemtime sysTime);

        [DllImport("Kernel32.dll")]
        public static extern bool SetLocalTime(ref Systemtime sysTime);

        [DllImport("Kernel32.dll")]
        public static extern void GetSystemTime(ref Systemtime sysTime);

        [DllImport("Kernel32.dll")]
        public static extern void GetLocalTime(ref Systemtime sysTime);
    }

    /// <summary>
    /// Field order must keep the Win32 SYSTEMTIME layout of eight 16-bit values, since the imports
    /// fill or read it by reference.
    /// </summary>
    public struct Systemtime
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMiliseconds;

        public void FromDateTime(DateTime time)
        {
            wYear = (ushort)time.Year;
            wMonth = (ushort)time.Month;
            // DayOfWeek casts Sunday to 0, matching the Win32 numbering.
            wDayOfWeek = (ushort)time.DayOfWeek;
            wDay = (ushort)time.Day;
            wHour = (ushort)time.Hour;
            wMinute = (ushort)time.Minute;
            wSecond = (ushort)time.Second;
            wMiliseconds = (ushort)time.Millisecond;
        }

        public DateTime ToDateTime()
        {
            // wDayOfWeek is ignored because DateTime derives it from the date; the result has Kind
            // Unspecified.
            DateTime time = new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMiliseconds);
            return time;
        }

        public static DateTime ToDateTime(Systemtime time)
        {
            return time.ToDateTime();
        }
    }
}
