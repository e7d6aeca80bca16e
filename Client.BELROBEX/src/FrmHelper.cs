/*
 * Static helpers the client calls for desktop housekeeping: finding an open form by its Name,
 * starting a stopped Windows service, ending processes by name, flipping the caps lock toggle,
 * launching the barcode tool or any executable without a window, pinging, and raising a window
 * above others. The path properties all build on CurrAppStartupPath, which always ends in a
 * backslash, so suffixes are simply concatenated. The helpers share no state. Process and service
 * failures are caught and logged or ignored, except in OpenPrinterProcess, which rethrows. FrmArgs
 * is a separate holder of session values and string pairs passed between forms.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using System.IO;
using System.Net.NetworkInformation;
using Util = XFrame.Util;


namespace Client.BELROBEX
{
    public class FrmHelper
    {
        /// <summary>
        /// Win32 keybd_event flags: 1 sends the event as an extended key and 2 sends it as a key
        /// release. SetState combines them for the release half.
        /// </summary>
        private const uint KEYEVENTF_EXTENDEDKEY = 1;
        private const uint KEYEVENTF_KEYUP = 2;
        [DllImport("user32.dll")]
        private static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("user32.dll")]
        static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);

        [DllImport("kernel32")]
        static extern IntPtr GetCurrentThreadId();

        [DllImport("user32.dll")]
        static extern int BringWindowToTop(IntPtr hWnd);


        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int SetWindowText(IntPtr hWnd, string text);


        /// <summary>
        /// 应用程序启动目录
        /// </summary>
        public static string CurrAppStartupPath
        {
            get
            {
                // Application.StartupPath may lack a trailing separator, so one is appended. For
                // example, C:\App becomes C:\App\ and CurrLogPath then yields C:\App\Logs\.
                string _path = Application.StartupPath;
                if (!_path.EndsWith("\\"))
                {
                    _path += "\\";
                }
                return _path;
            }
        }

        /// <summary>
        /// 应用程序日志目录
        /// </summary>
        public static string CurrLogPath
        {
            get { return CurrAppStartupPath + "Logs\\"; }
        }

        /// <summary>
        /// 条码打印程序目录
        /// </summary>
        public static string CurrPrinterPath
        {
            get { return CurrAppStartupPath + "BarCode\\"; }
        }

        /// <summary>
        /// 检查窗口是否已打开
        /// </summary>
        /// <param name="formName">窗口名称</param>
        /// <returns>true 已打开 否则未打开</returns>
        public static bool CheckFormIsOpen(string formName)
        {
            bool _rv = false;
            foreach (Form _f in Application.OpenForms)
            {
                // Matches Form.Name, the control name rather than the window caption, ignoring
                // case. A null argument matches nothing, and the loop stops at the first hit.
                if (_f.Name.Equals(formName, StringComparison.CurrentCultureIgnoreCase))
                {
                    _rv = true;
                    break;
                }
            }

            return _rv;
        }

        public static void CheckServerState(string ServiceName)
        {
            // A name that matches no service does nothing. Any exception, such as lacking rights
            // to start the service, is swallowed, so the caller learns nothing of the outcome.
            try
            {
                // Enumerates every service on the local machine and compares ServiceName, not the
                // display name, against the trimmed argument.
                ServiceController[] services = ServiceController.GetServices();
                for (int i = 0; i < services.Length; i++)
                {
                    if (services[i].ServiceName.Equals(ServiceName.Trim(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Any status other than Running, including Paused or StopPending, triggers
                        // Start. The call does not wait for the service to reach Running.
                        if (services[i].Status != ServiceControllerStatus.Running)
                        {
                            services[i].Start();
                        }
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static void KillProcess(string procName)
        {
            // Null, empty or whitespace names return at once instead of matching processes.
            if (string.IsNullOrWhiteSpace(procName))
                return;

            try
            {
                // GetProcessesByName expects the name without the .exe extension. Every matching
                // process is handled in turn, and a failure on one does not stop the rest.
                var procs = System.Diagnostics.Process.GetProcessesByName(procName);
                foreach (var proc in procs)
                {
                    try
                    {
                        if (proc.HasExited) continue;

                        // 先尝试优雅关闭主窗口
                        try
                        {
                            // CloseMainWindow returns false when there is no main window, so
                            // windowless processes go straight to Kill. A process that exits
                            // within 2000 ms is never killed.
                            if (proc.CloseMainWindow())
                            {
                                if (proc.WaitForExit(2000))
                                    continue;
                            }
                        }
                        catch
                        {
                            // 忽略优雅关闭失败（有些 UWP/服务没有主窗口）
                        }

                        // 强制结束
                        try
                        {
                            // Reached when the close request was refused, failed or did not finish
                            // in time. The following wait gives the process up to 2000 ms to
                            // terminate.
                            proc.Kill();
                            proc.WaitForExit(2000);
                        }
                        catch (System.ComponentModel.Win32Exception wEx)
                        {
                            XFrame.Data.JLogger.Current.Error(
                                string.Format("无法结束进程 {0} (Id={1}): {2}", procName, proc.Id, wEx.Message), wEx);
                        }
                        catch (Exception eKill)
                        {
                            XFrame.Data.JLogger.Current.Error(
                                string.Format("结束进程 {0} 时异常: {1}", procName, eKill.Message), eKill);
                        }
                    }
                    finally
                    {
                        // Each Process object is disposed whether it was closed, killed or
                        // skipped, which releases its handle. Errors during disposal are ignored.
                        try { proc.Dispose(); } catch { }
                    }
                }
            }
            catch (Exception e)
            {
                XFrame.Data.JLogger.Current.Error(string.Format("KillProcess({0}) 异常: {1}", procName, e.Message), e);
            }
        }

        /// <summary>
        /// 设置Capslock
        /// </summary>
        public static void SetCapsLock()
        {
            SetState(VirtualKeys.VK_CAPITAL, true);
        }

        /// <summary>
        /// 关闭Capslock
        /// </summary>
        public static void SetCapsLockFalse()
        {
            SetState(VirtualKeys.VK_CAPITAL, false);
        }

        /// <summary>
        /// 设置键盘状态
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="State">true启用  false禁用</param>
        public static void SetState(VirtualKeys Key, bool State)
        {
            // keybd_event only simulates a keystroke, and a keystroke flips a toggle key. The
            // keystroke is therefore sent only when the current state differs from the wanted one,
            // so repeated calls with the same value are harmless.
            if (State != GetState(Key))
            {
                // A press followed by a release with the same scan code makes one full keystroke.
                // Without the release, the key would be seen as held down.
                keybd_event((byte)Key, 0x45, KEYEVENTF_EXTENDEDKEY, 0);
                keybd_event((byte)Key, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
            }
        }

        /// <summary>
        /// 获取键盘状态
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static bool GetState(VirtualKeys Key)
        {
            // The low bit of GetKeyState is the toggle state. Only a return of exactly 1 is
            // treated as on.
            return GetKeyState((byte)Key) == 1;
        }

        /// <summary>
        /// 打开打印机程序
        /// </summary>
        /// <param name="args">打印任务数据</param>
        public static void OpenPrinterProcess(string[] args)
        {
            try
            {
                string barCodePath = string.Empty, barCodeDir = string.Empty;
                // Looks first for BarCode\BarCode.exe under the startup directory, then under the
                // directory two levels above the startup directory. The first file that exists
                // wins, and its folder becomes the working directory.
                var barCodePath1 = CurrAppStartupPath + "BarCode\\BarCode.exe";
                var dirInfo = new DirectoryInfo(string.Format("{0}..\\..\\", CurrAppStartupPath));
                var barCodePath2 = dirInfo.FullName + "BarCode\\BarCode.exe";
                if (File.Exists(barCodePath1))
                {
                    barCodePath = barCodePath1;
                    barCodeDir = CurrAppStartupPath + "BarCode";
                }
                else if (File.Exists(barCodePath2))
                {
                    barCodePath = barCodePath2;
                    barCodeDir = dirInfo.FullName + "BarCode";
                }

                if (string.IsNullOrEmpty(barCodePath))
                {
                    MessageBox.Show("未能找到条码打印程序！");
                    return;
                }

                string paramArgs = "";
                // Arguments are joined with single spaces and no quoting, so an element containing
                // spaces reaches the tool as several arguments. A null array throws, and the
                // exception is rethrown.
                foreach (string s in args)
                {
                    paramArgs += s + " ";
                }

                paramArgs = paramArgs.Trim();
                var proc = new Process();

                ProcessStartInfo info = null;
                // If the joined text is empty or only spaces, the tool is started with no argument
                // string at all.
                if (!string.IsNullOrEmpty(paramArgs.Replace(" ", "").Trim()))
                {
                    info = new ProcessStartInfo(barCodePath, paramArgs);
                   
                }
                else
                {
                    info = new ProcessStartInfo(barCodePath);
                }
                // Shell execution is turned off so that CreateNoWindow applies. The working
                // directory is the tool's own BarCode folder rather than the client's. The started
                // tool is left running and never waited for; only its handle is released.
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.WorkingDirectory = barCodeDir;
                proc.StartInfo = info;
                proc.Start();
                proc.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void StartProgram(string exePath, string arguments)
        {
            try
            {
                var psi = new ProcessStartInfo()
                {
                    FileName = exePath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    CreateNoWindow = true
                };
                // Disposing the Process only releases this process's handle to it. The started
                // program keeps running, and nothing waits for it.
                using (var p = System.Diagnostics.Process.Start(psi))
                {
                    // 不等待 
                }
            }
            catch (Exception imException)
            {
                // A failed start, such as a missing exePath, is logged with the path and arguments
                // and reported to the user instead of propagating.
                XFrame.Data.JLogger.Current.Error(exePath + "程序启动失败: " + imException.Message + ";参数->" + arguments);
                MessageBox.Show("IM程序启动失败");
            }
        }

        public static PingReply Ping(string address)
        {
            Ping _ping = null;
            try
            {
                _ping = new Ping();
                // Send blocks until a reply arrives or the default timeout passes. Exceptions from
                // Send propagate to the caller, and the finally block still disposes the Ping.
                return _ping.Send(address);
            }
            finally
            {
                if (_ping != null)
                {
                    _ping.Dispose();
                }
            }
        }

        public static void ActiveWin(IntPtr h)
        {

            // Windows limits which threads may change the foreground, so this thread's input is
            // attached to the thread that owns the current foreground window.
            // GetWindowThreadProcessId returns that thread's id, and the zero pointer skips the
            // process id.
            IntPtr foregroundWindow = GetForegroundWindow();
            IntPtr targetThreadId = GetWindowThreadProcessId(foregroundWindow, IntPtr.Zero);
            IntPtr ownThreadId = GetCurrentThreadId();
            IntPtr iRet = AttachThreadInput(targetThreadId, ownThreadId, 1);
            // While the threads are attached, BringWindowToTop on h is allowed as if called from
            // the foreground thread. The second AttachThreadInput call, with 0, detaches them
            // again.
            BringWindowToTop(h);
            iRet = AttachThreadInput(targetThreadId, ownThreadId, 0);
        }
    }


    public class FrmArgs
    {
        private int _rentId;

        /// <summary>
        /// 当前账套ID
        /// </summary>
        public int CurrentRentId
        {
            get { return _rentId; }
            set { _rentId = value; }
        }

        private int _chianId;

        /// <summary>
        /// 当前店标识
        /// </summary>
        public int CurrentChainId
        {
            get { return _chianId; }
            set { _chianId = value; }
        }

        private string _token;

        /// <summary>
        /// 当前登录用户Token
        /// </summary>
        public string CurrentToken
        {
            get { return _token; }
            set { _token = value; }
        }

        private int _erpUserId;

        /// <summary>
        /// 当前登录用户Id
        /// </summary>
        public int CurrentErpUserId
        {
            get { return _erpUserId; }
            set { _erpUserId = value; }
        }

        private Dictionary<string, string> _keyValues;

        public Dictionary<string, string> KeyValues
        {
            get { return _keyValues; }
            set { _keyValues = value; }
        }

        /// <summary>
        /// Returns an empty string when no dictionary is assigned or the key is absent; otherwise
        /// the stored value is passed through Util._c.IfNull. Key matching uses the comparer of
        /// whichever dictionary was assigned.
        /// </summary>
        public string GetKeyValue(string key)
        {
            if (KeyValues != null && KeyValues.ContainsKey(key))
            {
                return Util._c.IfNull(KeyValues[key]);
            }
            return string.Empty;
        }
    }

}
