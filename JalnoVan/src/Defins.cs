/*
 * Declares Kernel32 imports for reading and setting the local system clock.
 */
using System.Runtime.InteropServices;

namespace JalnoVan
{
    /// <summary>
    /// Both imports pass SystemTime by reference, so the native call fills or reads the caller's
    /// struct.
    /// </summary>
    public class Win32API//系统API
    {
        /// <summary>
        /// 设置系统时间
        /// </summary>
        /// <param name="Time"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        public static extern bool SetLocalTime(ref Client.BELROBEX.Systemtime Time);
        /// <summary>
        /// 获取系统时间
        /// </summary>
        /// <param name="Time"></param>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        public static extern void GetLocalTime(ref Client.BELROBEX.Systemtime Time);
    }
}
