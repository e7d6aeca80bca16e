/*
 * Starts the print service. It registers a session-end handler, sets up logging and kills any
 * running process named qpyun. When the use.start.url setting is 1 and no qpyunBro process exists,
 * it applies pending updates in the background and opens the login address. A named mutex then
 * lets only one instance continue. After checking three RPC-related Windows services and adding a
 * certificate callback, it syncs the clock and runs SOACheck on a worker task while FrmMain runs
 * the message loop; any exception thrown during startup is logged and Main returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using JalnoVan;
using Fleck;
using System.Collections.Concurrent;
using System.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace JalnoVan
{
    static class Program
    {
        /// <summary>
        /// Kept in a static field so the named mutex stays reachable for as long as the process
        /// runs.
        /// </summary>
        private static System.Threading.Mutex mutex;
        private static FileStream lockFile;
        private static bool copyFailed;//有更新文件复制失败时保留更新目录，下次启动再复制

        private static Action CallServiceComplate;//任务服务完成回调的事件
        private static System.Net.Security.RemoteCertificateValidationCallback remoteCert;//请求接口证书校验，https 如果证书校验失败 或请求失败
        private static Action LoginComplate;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //win10 等高级别win系统下，系统退出后，程序没有退出仍然在执行的问题
            //win7系统下一般是由于System用于下

            Microsoft.Win32.SystemEvents.SessionEnding += OnSessionEnding;

            // Logging is set up before anything else so that every later step, including a failure
            // caught at the end of Main, can be logged.
            string logconfig = Path.Combine(XFrame.Util.EnvironmentUtil.FolderPath4App, "Config/log4net.config");
            XFrame.Data.JLogger.ConfigureAndWatch(logconfig);
            try
            { 
                //先杀死原来的打印服务程序进程
                Process[] processes = System.Diagnostics.Process.GetProcessesByName("qpyun");
                // Each matching process is killed and then waited for, so no older copy is still
                // running when the mutex is taken.
                foreach (Process p in processes)
                {
                    if (p.ProcessName.Equals("qpyun"))
                    {
                        p.Kill(); //阻塞调用的线程，直到关联的进程退出或经过了指定的时间（在此情况下为无限期）。
                        p.WaitForExit();
                    }
                }

                //用于自动打开qpyun程序
                if (XFrame.Util._c.ToInt(ConfigurationManager.AppSettings["use.start.url"]) == 1)
                {
                    // Reached only when use.start.url is 1; the name match for qpyunBro ignores
                    // case, and finding one such process skips both the update and the login page.
                    bool isexists = false;
                    Process[] browserProcesses = System.Diagnostics.Process.GetProcessesByName("qpyunBro");
                    foreach (Process p in browserProcesses)
                    {
                        if (p.ProcessName.Equals("qpyunBro", StringComparison.CurrentCultureIgnoreCase))
                        {
                            isexists = true;
                            break;
                        }
                    }
                    if (!isexists)//浏览器进程不存在，则打开
                    {
                        // Updates are copied on a worker task, so this runs at the same time as
                        // opening the login page and the rest of startup.
                        Task.Factory.StartNew(() =>
                        {
                            CheckUpdates();
                        });

                        //需要使用此程序的时候 自动打开登录
                        string _url = ConfigurationManager.AppSettings["use.login"] ?? "https://login.example/Logins/Login?isclient=1";
                        // A built-in login address is used when use.login is missing;
                        // Process.Start hands the URL to the shell, which opens it in the default
                        // browser.
                        System.Diagnostics.Process.Start(_url);
                    }
                }

                // The instance that gets the named mutex continues; if WaitOne(0) returns false,
                // another process holds it and this one ends at once with the current exit code.
                mutex = new System.Threading.Mutex(true, "OnlyRunJalnoVan"); //只能启动一个应用程序实例
                // Mono 的命名 Mutex 只在本进程内有效，另锁一个文件来区分进程
                lockFile = new FileStream(Path.Combine(Path.GetTempPath(), "OnlyRunJalnoVan.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                bool locked = true;
                try { lockFile.Lock(0, 1); } catch (IOException) { locked = false; }
                if (mutex.WaitOne(0, false) && locked)  //WaitOne()方法：阻塞当前的线程，直到收到信号
                {
                }
                else
                {
                    System.Windows.Forms.Application.Exit();
                    System.Environment.Exit(System.Environment.ExitCode);
                    return;
                }
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                    //检测RpcEptMapper
                Client.BELROBEX.FrmHelper.CheckServerState("RpcEptMapper");

                //检测RpcSs服务是否启动
                Client.BELROBEX.FrmHelper.CheckServerState("RpcSs");

                //检测RpcLocator服务是否启动
                Client.BELROBEX.FrmHelper.CheckServerState("RpcLocator");

                #region HTTPS证书回调设置

                // Added to the process-wide callback, so every HTTPS request made through
                // ServicePointManager, the clock sync included, accepts a certificate only when
                // there are no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback += (se, cert, chain, sslerror) =>
                    {
                        return sslerror == System.Net.Security.SslPolicyErrors.None;
                    };

                #endregion
                // Clock sync finishes before SOACheck starts, since both run in order on the same
                // worker task, in parallel with the main form.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    SetLocalTime();
                    new Client.BELROBEX.BLL.BLLBarCode().SOACheck();
                });
                XFrame.Data.JLogger.Current.Info("启动打印服务程序！");
                // Blocks until FrmMain closes.
                System.Windows.Forms.Application.Run(new FrmMain());
            }
            catch (Exception ex)
            {
                XFrame.Data.JLogger.Current.Error("error:"+ex.Message, ex);
            }
        }
        /// <summary>
        /// 检查更新
        /// </summary>
        private static void CheckUpdates()
        {
            // Any exception while copying or deleting is logged, not thrown, so a failed update
            // does not stop startup.
            try
            {
                var updateFolder = System.IO.Path.Combine(Application.StartupPath, "updates");
                if (System.IO.Directory.Exists(updateFolder))
                {
                    var _dir = new System.IO.DirectoryInfo(updateFolder);
                    var hasFiles = _dir.EnumerateFiles().Any();
                    var hasDirectories = _dir.EnumerateDirectories().Any();
                    // Only an updates folder that holds at least one file or subfolder is copied
                    // over the application folder and then deleted with its contents, unless a file
                    // could not be copied; an empty or missing folder is left alone.
                    if (hasFiles || hasDirectories)
                    {
                        // 先复制文件
                        CopyAll(new DirectoryInfo(updateFolder), new DirectoryInfo(Application.StartupPath));
                        // 休眠一定时间，否则可能出现引用的情况
                        System.Threading.Thread.SpinWait(500);
                        // 删除缓存目录
                        if (!copyFailed) _dir.Delete(true);
                    }
                }
            }
            catch (Exception ex)
            {
                XFrame.Data.JLogger.Current.Error("更新升级程序error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 复制文件夹信息
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Target folders are created as needed, existing files are overwritten and subfolders
            // are walked recursively, so updates/Config/a.config lands in Config/a.config under
            // the startup path.
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            foreach (FileInfo fi in source.GetFiles())
            {
                // A file that cannot be copied is skipped without logging, so the remaining files
                // are still copied, and the updates folder is kept for the next start.
                try
                {
                    fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                }
                catch (Exception)
                {
                    copyFailed = true;
                }
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    new DirectoryInfo(Path.Combine(target.ToString(), diSourceSubDir.Name));
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        //同步时间
        static void SetLocalTime()
        {
            try
            {
                // UTC time is read before the request, so the request's own delay counts toward
                // the difference.
                DateTime dateTimeUtc = DateTime.UtcNow;

                string urlLogin = "https://login.example/Api/GetDateTimeNow";
                string str = HttpHelper.GetResponStr(urlLogin);
                if (!string.IsNullOrEmpty(str))
                {
                    // The response must be JSON with a DateTimes value; an empty response or an
                    // empty value leaves the clock unchanged.
                    JToken jToken = JToken.Parse(str);
                    string now = XFrame.Util._c.IfNull(jToken.Value<string>("DateTimes"));

                    if (!string.IsNullOrEmpty(now))
                    {
                        DateTime dateTimeNow = Convert.ToDateTime(now);

                        // Only a difference of more than 3 seconds either way changes the clock: a
                        // server time of 10:00:05 against UTC 10:00:00 is 5 seconds ahead, so
                        // DateHelper.SetLocalTime receives both the UTC time and the server text.
                        if (dateTimeNow > dateTimeUtc.AddSeconds(3) || dateTimeNow < dateTimeUtc.AddSeconds(-3))
                        {
                            DateHelper.SetLocalTime(dateTimeUtc, now);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, JSON and date conversion errors are logged and the clock is left as it
                // is.
                XFrame.Data.JLogger.Current.Error("error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 退出系统处理
        /// </summary>
        private static void OnSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Lets Windows end the session and then ends this process too, so the service does not
            // keep running after log-off or shutdown.
            e.Cancel = false;
            System.Windows.Forms.Application.Exit();
            System.Environment.Exit(System.Environment.ExitCode);
        }
    }
}
