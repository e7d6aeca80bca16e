/*
 * Drives the print service end to end. Each test either launches the service executable with mono
 * inside its own temporary copy of the test output, or builds PrintServer, FrmMain or the update
 * check directly in the test process. For launched runs, the service gets a private Xvfb display
 * with a trayer tray so that xdotool can click its icon. The first Start copies the files, points
 * the config at TestEnv's SOA port and brings up the display; Service then waits for the start log
 * line and for port 16660. Every process goes through Run, so Dispose can kill them and delete the
 * folder, and Client queues each WebSocket reply for Ask.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelreMex.MQ.IThirdPartyMQ.Model;
using WebSocketSharp;
using Xunit;

namespace JalnoVan.Tests
{
    /// <summary>
    /// The print service as a user starts it: JalnoVan.exe from a copy of the test output folder whose
    /// config points the SOA addresses at the back-end stand-in, on its own Xvfb display with a tray
    /// (trayer) that xdotool clicks, and WebSocket clients on ws://127.0.0.1:16660.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// A complete print request, for which the tests expect the reply 1:1:9001. Removing the
        /// token field from it gives the incomplete request.
        /// </summary>
        private const string Print = "{\"localrentid\":\"1001\",\"localchainid\":\"2001\",\"rentid\":\"x\",\"chainid\":\"x\",\"token\":\"tok-demo-7\",\"flagid\":\"1\",\"id\":\"9001\",\"rdlcid\":\"2\",\"ispopup\":\"1\",\"num\":\"1\"}";
        /// <summary>
        /// Unique per test, since xUnit builds a new instance for each test. It is the service's
        /// working directory, holds its Log folder and print_*.txt output, and is deleted in
        /// Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "jalnovan-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every process Run launches, including Xvfb, trayer and short tool calls, so that Dispose
        /// can kill whatever is still running.
        /// </summary>
        private readonly List<Process> started = new List<Process>();
        /// <summary>
        /// Null until the first Start sets up the copy and Xvfb. After that it is the display name,
        /// such as :5, which Run passes to every later process.
        /// </summary>
        private string display;

        public ServiceTests()
        {
            // Starts the SOA back end that the copied config is pointed at.
            TestEnv.StartSoa();
        }

        [Fact]
        public void Start_LogsTrayAndWindowListens_SecondStartExits_TakenPortIsLogged()
        {
            // The first instance must log its start line while its main window stays hidden until
            // the tray icon is double-clicked.
            Process first = Service();
            Assert.Contains("启动打印服务程序！", Log());
            Assert.False(Shown("打印服务"));
            // 双击托盘图标显示窗口
            Assert.True(Tray("click --repeat 2 --delay 100 1", () => Shown("打印服务")));

            // Start, not Service, because the first instance already holds the port. The second
            // start must exit within 20 s without writing a second start line, while the first
            // keeps answering on 16660.
            Process second = Start();
            Assert.True(second.WaitForExit(20000), "second start still runs");
            Assert.Single(Log().Split('\n'), l => l.Contains("启动打印服务程序！"));
            Assert.False(first.HasExited);
            Assert.True(TestEnv.Answers(16660));
            first.Kill();
            first.WaitForExit(10000);

            // With the first instance gone, another listener holds 16660. The third start must log
            // that the port is taken, still open its window, and keep running.
            TcpListener taken = new TcpListener(IPAddress.Loopback, 16660);
            taken.Start();
            try
            {
                Process third = Start();
                Assert.True(WaitFor(() => Log().Contains("端口16660已被占用，打印服务未启动！")), Log());
                Assert.True(WaitFor(() => Tool("xwininfo", "-name 打印服务") != ""));
                // Gives a process that would end after logging the message time to do so before
                // HasExited is checked.
                Thread.Sleep(1000);
                Assert.False(third.HasExited);
            }
            finally
            {
                // Stopped in finally so that later tests can bind 16660 even when an assertion
                // fails.
                taken.Stop();
            }
        }

        [Fact]
        public void WebSocketRequests_GetTheirReply_ErrorsAreAnsweredAndServiceGoesOn()
        {
            Service();
            // 窗口显示后日志框才有句柄，工作线程的日志转到界面线程
            Assert.True(Tray("click --repeat 2 --delay 100 1", () => Shown("打印服务")));
            using (Client page = new Client("/"))
            {
                // A complete request yields this reply and exactly one print_*.txt file in the
                // working directory.
                Assert.Equal("1:1:9001", page.Ask(Print));
                Assert.Single(Directory.GetFiles(dir, "print_*.txt"));
                Assert.StartsWith("参数不完整：", page.Ask(Print.Replace("\"token\":\"tok-demo-7\",", "")));
                // A missing reply is replaced by the incomplete-parameters text. The assertion
                // therefore fails both when nothing arrives within 30 s and when that message
                // comes back.
                Assert.DoesNotContain("参数不完整", page.Ask("not json") ?? "参数不完整");
                Assert.True(WaitFor(() => Log().Contains("打印请求处理失败:not json")), Log());
                // cmd 分派到远程打印与收款通知
                Assert.StartsWith("此MAC地址不是打印主机->", page.Ask("{\"cmd\":\"remoteprint\",\"h\":\"tcp://127.0.0.1:1\",\"macs\":\"none\"}"));
                Assert.Equal("服务器地址不存在", page.Ask("{\"cmd\":\"payment\"}"));
                // The same complete request succeeds again after the errors, on the same
                // connection.
                Assert.Equal("1:1:9001", page.Ask(Print));
                // The non-JSON request is logged exactly once.
                Assert.Single(Log().Split('\n'), l => l.Contains("请求：not json"));
            }
        }

        [Fact]
        public void SendMsg_ReachesOnlyThePhoneConnection_ViewListsConnections()
        {
            // Runs inside the test process, so log events go to a queue instead of the log file.
            PrintServer server = new PrintServer();
            ConcurrentQueue<string> log = new ConcurrentQueue<string>();
            server.OnLog += log.Enqueue;
            server.Start();
            // The server is disposed in finally through its private server field, which frees
            // 16660 for the next test.
            try
            {
                using (Client phone = new Client("/?isphone=1"))
                using (Client page = new Client("/"))
                {
                    // Waits until both connections are registered, so that SendMsg cannot run
                    // before the phone is known.
                    Assert.True(WaitFor(() => server.Sockets.Count == 2));
                    server.SendMsg("收款成功");
                    string got;
                    Assert.True(phone.Got.TryTake(out got, 10000) && got == "收款成功");
                    // The page connection gets one second to show that nothing reached it.
                    Assert.False(page.Got.TryTake(out got, 1000));
                    // View logs the count and one line per connection; with two connections one
                    // line starts with 1：.
                    server.View();
                    Assert.Contains("当前连接数：2", log);
                    Assert.Contains(log, l => l.StartsWith("1："));
                }
            }
            finally
            {
                ((IDisposable)typeof(PrintServer).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).Dispose();
            }
        }

        [Fact]
        public void SendMsg_WhilePagesConnectAndClose()
        {
            PrintServer server = new PrintServer();
            server.Start();
            bool done = false;
            // 页面不断连上又关闭，同时发消息
            Thread pages = new Thread(() => { while (!done) try { new Client("/").Dispose(); } catch (Exception) { } });
            try
            {
                using (new Client("/"))
                {
                    pages.Start();
                    // Sends in a tight loop for five seconds while the connection set keeps
                    // changing. The test passes if nothing throws and the server can still be
                    // disposed.
                    for (Stopwatch watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 5;) server.SendMsg("收款成功");
                }
            }
            finally
            {
                // Ends the loop after its current client, and Join waits for that before the
                // server is disposed.
                done = true;
                pages.Join();
                ((IDisposable)typeof(PrintServer).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).Dispose();
            }
        }

        [Fact]
        public void TrayMenu_ViewsConnections_OpensPingAndSoundList_ExitEndsTheService_StartAgainServes()
        {
            Process service = Service();
            using (Client phone = new Client("/?isphone=1"))
            {
                // 托盘菜单：0 查看连接，2 电话录音清单，3 网络监测，4 退出
                Assert.True(Tray("click 3", () => Log().Contains("当前连接数：1") && Log().Contains("0：") && Log().Contains("未建立任何远程监听连接"), 0), Log());
                Assert.True(Tray("click 3", () => Shown("网络监测"), 3));
                // 录音库在启动时建好：清单打开时没有 SQL 错误报到服务端
                int seen = TestEnv.SoaLog.Count;
                Assert.True(Tray("click 3", () => Shown("电话录音清单"), 2));
                // Read under the same lock that these tests use wherever SoaLog is read.
                lock (TestEnv.SoaLog) Assert.DoesNotContain(TestEnv.SoaLog.Skip(seen), l => l.Contains("CCBll.GetCalls"));
                // Item 4 must end the process, log the exit line and leave nothing answering on
                // 16660.
                Assert.True(Tray("click 3", () => service.HasExited, 4), "退出 left the process running");
                Assert.Contains("退出打印服务程序！", Log());
                Assert.False(TestEnv.Answers(16660));
            }
            // 退出后马上再启动：16660 上只剩 TIME_WAIT 的旧连接，不算占用
            Service();
            // Service has already waited for the port, and the log must hold no port-taken
            // message.
            Assert.DoesNotContain("端口16660已被占用", Log());
        }

        [Fact]
        public void PaymentNotice_ShowsNoticeWithThePayment()
        {
            // 端口被占用：窗口不在测试进程里启动打印服务
            TcpListener taken = new TcpListener(IPAddress.Loopback, 16660);
            taken.Start();
            // 启动时建录音库：安装目录里有 sound 文件夹
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "sound"));
            Exception error = null;
            // FrmMain is built on its own STA thread. Any exception is stored in error and
            // rethrown on the test thread so that xUnit reports it.
            Thread ui = new Thread(() =>
            {
                try
                {
                    using (FrmMain main = new FrmMain())
                    {
                        // Calls the private OnReceive of the paymentNotification object directly,
                        // as if this queue message had arrived.
                        object payment = Field(main, "paymentNotification");
                        payment.GetType().GetMethod("OnReceive", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(payment, new object[] {
                            new QueueMessage() { Msg = "{\"doc_type\":\"SS\",\"doc_docno\":\"SS20260001\",\"money\":\"12.50\",\"cust_name\":\"张三\",\"chain_name\":\"一店\"}" } });
                        // The notice is found by form name, and its only Label must name the
                        // customer from the message.
                        using (Form notice = Application.OpenForms["FrmNotice"])
                        {
                            Assert.NotNull(notice);
                            Assert.Contains("客户：张三", notice.Controls.OfType<Label>().Single().Text);
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Join is bounded so that a blocking form cannot hang the run. The listener is stopped
            // before the asserts, so 16660 is freed either way.
            bool ended = ui.Join(60000);
            taken.Stop();
            Assert.True(ended, "the main window hung");
            // The UI thread's exception is kept as InnerException along with its stack trace.
            if (error != null) throw new Exception(error.Message, error);
        }

        [Fact]
        public void Start_AppliesNonEmptyUpdatesFolder_LeavesEmptyOneAlone()
        {
            string log = dir + "/Log/JalnoVan.log";
            // Copies the contents of TestEnv.Dir into dir (the /. suffix copies what is inside,
            // not the folder itself). The service is then launched here with mono directly, not
            // through Start.
            HelperTests.Sh("cp -r " + TestEnv.Dir + "/. " + dir);
            // Mono opens a URL only through xdg-open, absent here (Process.Start throws and Main ends), so
            // use.login names a program, which Process.Start runs directly.
            File.WriteAllText(dir + "/JalnoVan.exe.config", File.ReadAllText(dir + "/JalnoVan.exe.config")
                .Replace("http://127.0.0.1:18080/Logins/Login?isclient=1", "/bin/true").Replace("127.0.0.1:18080", "127.0.0.1:" + HelperTests.FreePort())
                .Replace("\"use.start.url\" value=\"0\"", "\"use.start.url\" value=\"1\""));
            // updates holds only a subfolder, which alone makes it non-empty.
            File.WriteAllText(dir + "/Config/old.txt", "v1");
            // updates/Config mirrors Config: old.txt should be overwritten with v2 and
            // sub/added.txt created.
            Directory.CreateDirectory(dir + "/updates/Config/sub");
            File.WriteAllText(dir + "/updates/Config/old.txt", "v2");
            File.WriteAllText(dir + "/updates/Config/sub/added.txt", "new");

            // First run: a non-empty updates folder must be applied and then removed. Second run:
            // an empty one must still exist after the start line.
            foreach (bool empty in new[] { false, true })
            {
                // The log is deleted so that the second run's start line cannot be one left by the
                // first run.
                if (empty) { Directory.CreateDirectory(dir + "/updates"); File.Delete(log); }
                var p = Process.Start(new ProcessStartInfo("mono", "JalnoVan.exe") { WorkingDirectory = dir, UseShellExecute = false });
                try
                {
                    if (!empty)
                    {
                        // Removal of updates is taken as the sign that the update step finished.
                        Assert.True(HelperTests.WaitFor(() => !Directory.Exists(dir + "/updates"), 30000));
                        Assert.Equal("v2", File.ReadAllText(dir + "/Config/old.txt"));
                        Assert.Equal("new", File.ReadAllText(dir + "/Config/sub/added.txt"));
                    }
                    else
                    {
                        Assert.True(HelperTests.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("启动打印服务程序！"), 30000));
                        // Gives a later update step time to act before the folder is checked.
                        Thread.Sleep(500);
                        Assert.True(Directory.Exists(dir + "/updates"));
                    }
                }
                finally { if (!p.HasExited) p.Kill(); p.WaitForExit(5000); }
            }
        }

        [Fact]
        public void Start_UpdateFileInUse_KeepsUpdatesFolder()
        {
            // 更新文件的目标正被本程序打开：复制不了，更新目录留到下次启动
            string app = Application.StartupPath, update = app + "/updates/inuse.txt";
            // Runs CheckUpdates in the test process, against the test's own startup folder.
            Directory.CreateDirectory(app + "/updates");
            File.WriteAllText(update, "v2");
            try
            {
                // inuse.txt is held open for writing, with only read sharing, for the whole
                // CheckUpdates call.
                using (new FileStream(app + "/inuse.txt", FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    typeof(FrmMain).Assembly.GetType("JalnoVan.Program").GetMethod("CheckUpdates", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                // The update file must remain for the next start.
                Assert.True(File.Exists(update), "the update that could not be copied is gone");
            }
            finally
            {
                if (Directory.Exists(app + "/updates")) Directory.Delete(app + "/updates", true);
                File.Delete(app + "/inuse.txt");
            }
        }

        /// <summary>
        /// Starts the service like the README and waits until it serves port 16660.
        /// </summary>
        private Process Service()
        {
            Process service = Start();
            // Both the log line and an answer on 16660 are required, so a start that logs but does
            // not bind fails.
            Assert.True(WaitFor(() => Log().Contains("打印服务已启动") && TestEnv.Answers(16660)), Log());
            return service;
        }

        private Process Start()
        {
            // The copy, config rewrite, Xvfb and tray are set up on the first call only. Later
            // calls reuse the same copy, so a second instance competes with the first.
            if (display == null)
            {
                // dir does not exist yet, so cp -r creates it as the copy.
                Process.Start("cp", "-r " + TestEnv.Dir + " " + dir).WaitForExit(60000);
                Directory.CreateDirectory(Path.Combine(dir, "sound"));   // 录音库的文件夹，安装目录里有
                string config = Path.Combine(dir, "JalnoVan.exe.config");
                File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:18080", "127.0.0.1:" + TestEnv.SoaPort));
                // -displayfd 1 makes Xvfb pick a free display and write its number on stdout; a
                // line reading 5 gives :5.
                Process xvfb = Run("Xvfb", "-displayfd 1 -screen 0 1024x768x24 -nolisten tcp");
                var line = xvfb.StandardOutput.ReadLineAsync();
                Assert.True(line.Wait(10000) && line.Result != null, "Xvfb did not start");
                display = ":" + line.Result.Trim();
                // trayer started too early on the new display ends at once: start it again
                Process trayer = null;
                Assert.True(WaitFor(() =>
                {
                    // Polls every 200 ms, restarting trayer whenever it has ended, until a window
                    // named panel exists.
                    if (trayer == null || trayer.HasExited) trayer = Run("trayer", "--edge top --align left --widthtype pixel --width 100 --heighttype pixel --height 24");
                    return Tool("xwininfo", "-name panel") != "";
                }), "no tray");
            }
            Process service = Run("mono", "JalnoVan.exe");
            // Drains the service's stdout so that it cannot block on a full pipe.
            service.BeginOutputReadLine();
            return service;
        }

        private Process Run(string file, string args)
        {
            // Every process runs in dir with both outputs redirected. MONO_IOMAP=all lets Mono
            // match paths case-insensitively and with either slash.
            ProcessStartInfo info = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (display != null) info.EnvironmentVariables["DISPLAY"] = display;
            Process p = Process.Start(info);
            // stderr is read and discarded; stdout is left to the caller.
            p.ErrorDataReceived += (s, e) => { };
            p.BeginErrorReadLine();
            started.Add(p);
            return p;
        }

        /// <summary>
        /// Clicks the tray icon (right-click: and then menu item "item") until done holds; the icon
        /// docks a moment after the server starts.
        /// </summary>
        private bool Tray(string click, Func<bool> done, int item = -1)
        {
            return WaitFor(() =>
            {
                // a menu left open by the try before would take the click
                Tool("xdotool", "key Escape");
                // The icon sits near 12,12 at the tray's top-left. click is the xdotool click
                // command, for example click 3 to open the menu.
                Tool("xdotool", "mousemove 12 12 " + click);
                if (item >= 0)
                {
                    Thread.Sleep(1000);
                    // Menu items are taken as 24 px tall starting at y 26, so item 2 is clicked at
                    // y 74.
                    Tool("xdotool", "mousemove 70 " + (26 + 24 * item) + " click 1");
                }
                // done gets 5 s per attempt, and the outer WaitFor repeats the whole click for up
                // to 30 s.
                return WaitFor(done, 5);
            });
        }

        // xdotool does not match the titles that Mono sets
        private bool Shown(string title)
        {
            // A mapped window's xwininfo output contains IsViewable.
            return Tool("xwininfo", "-name " + title).Contains("IsViewable");
        }

        private string Tool(string file, string args)
        {
            // Runs a tool to completion and returns its trimmed stdout. Run also records the
            // process in started.
            Process p = Run(file, args);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(10000);
            return output.Trim();
        }

        private string Log()
        {
            string file = Path.Combine(dir, "Log", "JalnoVan.log");
            if (!File.Exists(file)) return "";
            // ReadWrite and Delete sharing let the service keep writing, or the test delete the
            // file, while it is read. A missing file reads as empty.
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
        }

        private static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        /// <summary>
        /// Returns true as soon as the condition holds, checking every 200 ms. It returns false
        /// once more than the given seconds have passed with the condition still false.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose()
        {
            // Kills processes newest first, so the service goes before trayer and Xvfb.
            // InvalidOperationException from a process already gone is ignored.
            for (int i = started.Count - 1; i >= 0; i--)
            {
                try { if (!started[i].HasExited) { started[i].Kill(); started[i].WaitForExit(10000); } } catch (InvalidOperationException) { }
            }
            // An IOException, such as a file still held, leaves the folder behind.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// A web page's WebSocket connection to the service.
        /// </summary>
        private class Client : IDisposable
        {
            /// <summary>
            /// Every incoming message lands here, unasked ones included, so Ask returns whatever
            /// message comes next.
            /// </summary>
            public readonly BlockingCollection<string> Got = new BlockingCollection<string>();
            private readonly WebSocket ws;

            public Client(string path)
            {
                ws = new WebSocket("ws://127.0.0.1:16660" + path);
                // Silences WebSocketSharp's log output.
                ws.Log.Output = (data, file) => { };
                ws.OnMessage += (s, e) => Got.Add(e.Data);
                ws.Connect();
                // A connection that did not open fails the test at construction.
                Assert.Equal(WebSocketState.Open, ws.ReadyState);
            }

            public string Ask(string message)
            {
                string reply;
                ws.Send(message);
                // Waits up to 30 s for a reply and returns null if none arrives.
                return Got.TryTake(out reply, 30000) ? reply : null;
            }

            public void Dispose()
            {
                ws.Close();
            }
        }
    }
}
