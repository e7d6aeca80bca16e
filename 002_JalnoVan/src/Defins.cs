/*
 * Declares two callback delegate types, one carrying a web-socket connection and a message and one
 * carrying a log message, plus Kernel32 imports for reading and setting the local system clock.
 */
using System.Runtime.InteropServices;

namespace JalnoVan
{
    #region 委托
    public delegate void DelegateNotify(Fleck.IWebSocketConnection socket, string msg);
    public delegate void DelegateLog(string msg);
    #endregion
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
        public static extern bool SetLocalTime(ref SystemTime Time);
        /// <summary>
        /// 获取系统时间
        /// </summary>
        /// <param name="Time"></param>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        public static extern void GetLocalTime(ref SystemTime Time);
    }
}
