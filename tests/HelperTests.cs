/*
 * Tests the client's helper classes on a Unix host under Mono. The areas covered are directory
 * size, copy and cleanup; killing and starting processes; form lookup, ping and caps lock; HTTP
 * get, port checks, time and DES helpers; the barcode printer launcher; registry and config
 * writes; the image loader with its cache; and two small controls. A few private tools support
 * them: throwaway temp folders, a free loopback port, an HttpListener served on a background
 * thread, and a wait loop that keeps pumping window messages so timers and async completions in
 * the tested code can run. Tests that change shared places (registry key, config file, startup
 * folder) undo the change in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Xunit;

namespace JalnoVan.Tests
{
    public class HelperTests
    {
        internal static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jvh-" + Guid.NewGuid().ToString("N"))).FullName;

        static TcpListener Listen() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); return l; }

        /// <summary>
        /// Binding port 0 lets the system choose a free port; the listener is stopped at once so
        /// the caller can bind that port itself.
        /// </summary>
        internal static int FreePort() { var l = Listen(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port; }

        /// <summary>Pumps window messages until done() or the time is up.</summary>
        internal static bool WaitFor(Func<bool> done, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            // DoEvents lets messages for this thread run between checks. The last call to done()
            // decides the result, so a condition met just at the deadline still counts.
            while (!done() && sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(20); }
            return done();
        }

        /// <summary>HttpListener on 127.0.0.1; stops when disposed.</summary>
        static HttpListener Serve(Action<HttpListenerContext> handle, out string url)
        {
            var l = new HttpListener();
            l.Prefixes.Add(url = "http://127.0.0.1:" + FreePort() + "/");
            l.Start();
            // Requests are handled one at a time; closing the response after handle returns sends
            // it. Disposing the listener makes GetContext throw, and the empty catch ends the
            // thread.
            new Thread(() => { try { while (true) { var c = l.GetContext(); handle(c); c.Response.Close(); } } catch { } }) { IsBackground = true }.Start();
            return l;
        }

        /// <summary>
        /// signal sets a process-wide handler. 15 is SIGTERM, and handler 1 is SIG_IGN; the call
        /// returns the previous handler.
        /// </summary>
        [DllImport("libc")]
        static extern IntPtr signal(int sig, IntPtr handler);

        /// <summary>
        /// The command is wrapped in double quotes for sh -c, so commands given here must not
        /// contain double quotes of their own.
        /// </summary>
        internal static void Sh(string command) => Process.Start("sh", "-c \"" + command + "\"").WaitForExit();

        [Fact]
        public void FileHelper_MeasuresAndCopiesTree()
        {
            string src = NewDir(), dst = NewDir() + "/copy";
            Directory.CreateDirectory(src + "/sub/deep");
            foreach (var n in new[] { "/a.txt", "/sub/b.txt", "/sub/deep/c.txt" }) File.WriteAllText(src + n, n);
            // 31 is the byte total: each file holds its own name, 6 + 10 + 15 characters.
            Assert.Equal(31, FileHelper.GetDirectoryLength(src));
            // A folder that does not exist measures 0 instead of throwing.
            Assert.Equal(0, FileHelper.GetDirectoryLength(src + "/none"));
            Assert.True(FileHelper.CopyFilesToNew(src, dst));
            Assert.Equal("/sub/deep/c.txt", File.ReadAllText(dst + "/sub/deep/c.txt"));
            Assert.Equal(31, FileHelper.GetDirectoryLength(dst));
            // Copying from a folder that does not exist returns false.
            Assert.False(FileHelper.CopyFilesToNew(src + "/none", NewDir()));
        }

        [Fact]
        public void FileHelper_ClearsOnlyFilesOlderThanNMonths_ThenAll()
        {
            string dir = NewDir();
            Directory.CreateDirectory(dir + "/sub");
            foreach (var n in new[] { "/new.txt", "/sub/old.txt", "/sub/recent.txt" }) File.WriteAllText(dir + n, n);
            File.SetLastWriteTime(dir + "/sub/old.txt", DateTime.Now.AddMonths(-3));
            File.SetLastWriteTime(dir + "/sub/recent.txt", DateTime.Now.AddMonths(-1));
            // With 2 months, the file dated 3 months back is removed, while the one from 1 month
            // back and the fresh one stay; subfolders are searched too.
            FileHelper.ClearCacheFiles(dir, 2);
            Assert.False(File.Exists(dir + "/sub/old.txt"));
            Assert.True(File.Exists(dir + "/sub/recent.txt") && File.Exists(dir + "/new.txt"));
            // Deleting a file that does not exist must not throw.
            FileHelper.DeleteFile(dir + "/none.txt");
            FileHelper.ClearCacheAllFiles(dir);
            Assert.Empty(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            // Clearing everything removes files but keeps the folders.
            Assert.True(Directory.Exists(dir + "/sub"));
        }

        [Fact]
        public void KillProcess_EndsChildByName_EvenWhenItIgnoresCloseRequest()
        {
            // A copy of sleep under a random name lets GetProcessesByName find only this child.
            string name = "jvk" + new Random().Next(100000, 999999), exe = Path.Combine(NewDir(), name);
            File.Copy("/bin/sleep", exe);
            // Mono's CloseMainWindow sends SIGTERM; the child inherits SIGTERM ignored, so only Kill ends it.
            IntPtr term = signal(15, (IntPtr)1);
            var p = Process.Start(new ProcessStartInfo(exe, "30") { UseShellExecute = false });
            // The old handler is restored right after Start, so only the child keeps SIGTERM
            // ignored, not the test runner.
            signal(15, term);
            Assert.True(WaitFor(() => Process.GetProcessesByName(name).Length == 1));
            // An empty name must match nothing, so the child keeps running.
            FrmHelper.KillProcess("");
            Assert.False(p.HasExited);
            FrmHelper.KillProcess(name);
            Assert.True(p.WaitForExit(5000));
        }

        [Fact]
        public void StartProgram_StartsExe_AndSaysWhenStartFails()
        {
            string dir = NewDir();
            // StartProgram does not wait for the program, so the test waits for the file it
            // writes.
            FrmHelper.StartProgram("/bin/sh", "-c \"echo ok > " + dir + "/ran.txt\"");
            Assert.True(WaitFor(() => File.Exists(dir + "/ran.txt")));
            // A failed start is reported in a message box rather than as an exception.
            Assert.Equal(new[] { "IM程序启动失败" }, Ui.ClosingMessageBoxes(() => FrmHelper.StartProgram(dir + "/none.exe", "x")));
        }

        [Fact]
        public void DesktopCalls_FormByNamePingCapsLock()
        {
            using (var f = new Form { Name = "FrmProbe", ShowInTaskbar = false })
            {
                f.Show();
                // Matching by Name ignores case: lower-case frmprobe finds FrmProbe. After Close,
                // the form is no longer found.
                Assert.True(FrmHelper.CheckFormIsOpen("frmprobe"));
                f.Close();
            }
            Assert.False(FrmHelper.CheckFormIsOpen("FrmProbe"));
            Assert.Equal(System.Net.NetworkInformation.IPStatus.Success, FrmHelper.Ping("127.0.0.1").Status);
            // The caps lock state is set and then read back through GetState, once on and once
            // off.
            FrmHelper.SetCapsLock();
            Assert.True(FrmHelper.GetState(VirtualKeys.VK_CAPITAL));
            FrmHelper.SetCapsLockFalse();
            Assert.False(FrmHelper.GetState(VirtualKeys.VK_CAPITAL));
        }

        [Fact]
        public void SmallHelpers_HttpGetPortInUseUnixTimeSetLocalTimeDes()
        {
            string url;
            // The listener answers any path, so the Api path only has to be passed along
            // unchanged.
            using (Serve(c => c.Response.OutputStream.Write(new byte[] { 0x6f, 0x6b }, 0, 2), out url))
                Assert.Equal("ok", HttpHelper.GetResponStr(url + "Api/GetDateTimeNow"));
            // A port with no listener gives an empty string instead of an exception.
            Assert.Equal("", HttpHelper.GetResponStr("http://127.0.0.1:" + FreePort() + "/"));

            var tcp = Listen();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            Assert.True(new PortHelper().portInUse(port, PortType.TCP));
            tcp.Stop();
            // Once the listener is stopped, the same port reads as free.
            Assert.False(new PortHelper().portInUse(port, PortType.TCP));
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                Assert.True(new PortHelper().portInUse(((IPEndPoint)udp.Client.LocalEndPoint).Port, PortType.UDP));

            // One day is 86,400,000 ms; adding 123 ms gives 86400123.
            Assert.Equal(86400123L, DateHelper.ToUnixTimeMilliseconds(new DateTime(1970, 1, 2, 0, 0, 0, 123, DateTimeKind.Utc)));
            // Only checks that the call completes; nothing here reads the clock back.
            DateHelper.SetLocalTime(DateTime.UtcNow, "2026-12-18 10:00:05");

            // openssl enc -des-cbc -K 3132333435363738 -iv 1234567890ABCDEF -base64
            Assert.Equal("9IPDdrcMyt+j3jrx8Z4OLA==", BLLBarCode.DesEncrypt("hello打印", "12345678-rest"));
            // A key shorter than 8 characters gives an empty string instead of an exception.
            Assert.Equal("", BLLBarCode.DesEncrypt("hello", "1234567"));
        }

        [Fact]
        public void OpenPrinterProcess_SaysWhenToolMissing_StartsItWithJoinedArgs()
        {
            // The startup folder is the xunit runner's; the tool is put there only for this test.
            string barCode = FrmHelper.CurrPrinterPath.Replace('\\', '/'), outFile = NewDir() + "/args.txt";
            string up = Path.GetFullPath(Path.Combine(Application.StartupPath, "../../BarCode"));
            Assert.False(Directory.Exists(barCode));
            Assert.Equal(new[] { "未能找到条码打印程序！" }, Ui.ClosingMessageBoxes(() => FrmHelper.OpenPrinterProcess(new[] { "a" })));
            try
            {
                Directory.CreateDirectory(barCode);
                // The fake tool writes its argument count and arguments on one line, then its
                // working folder on a second line.
                File.WriteAllText(barCode + "BarCode.exe", "#!/bin/sh\necho \"$# $@\" > " + outFile + "; pwd >> " + outFile);
                Sh("chmod +x " + barCode + "BarCode.exe");
                FrmHelper.OpenPrinterProcess(new[] { "-p", "job 7" });
                Assert.True(WaitFor(() => File.Exists(outFile) && File.ReadAllLines(outFile).Length == 2));
                // "job 7" arrives as two arguments, 3 in all, so the array is joined with spaces
                // without quoting. The tool runs with its own folder as working directory.
                Assert.Equal(new[] { "3 -p job 7", barCode.TrimEnd('/') }, File.ReadAllLines(outFile));
                // A null array throws without any message box.
                Assert.Throws<NullReferenceException>(() => FrmHelper.OpenPrinterProcess(null));

                // 启动目录下没有时用上两级目录里的
                Directory.Move(barCode, up);
                File.Delete(outFile);
                // Found in the fallback folder, the tool starts without a message and runs in that
                // folder.
                Assert.Empty(Ui.ClosingMessageBoxes(() => FrmHelper.OpenPrinterProcess(new[] { "b" })));
                Assert.True(WaitFor(() => File.Exists(outFile) && File.ReadAllLines(outFile).Length == 2));
                Assert.Equal(new[] { "1 b", up }, File.ReadAllLines(outFile));
            }
            finally { foreach (string d in new[] { barCode, up }) if (Directory.Exists(d)) Directory.Delete(d, true); }
        }

        [Fact]
        public void Registry_SetThenGetDword_NonNumberFails()
        {
            const string path = "SOFTWARE\\JalnoVanHelperTests";
            try
            {
                // A numeric string is written and read back as "42". An empty value name reads as
                // an empty string.
                Assert.True(RegistryHelper.Self.SetRegistry(path, new Dictionary<string, string> { { "Copies", "42" } }));
                Assert.Equal("42", RegistryHelper.Self.GetRegistry(path, "Copies"));
                Assert.Equal("", RegistryHelper.Self.GetRegistry(path, ""));
                bool ok = true;
                // A non-numeric value makes SetRegistry show a message, which ClosingMessageBoxes
                // dismisses, and return false.
                Ui.ClosingMessageBoxes(() => ok = RegistryHelper.Self.SetRegistry(path, new Dictionary<string, string> { { "Bad", "abc" } }));
                Assert.False(ok);
            }
            finally { Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(path, false); }
        }

        [Fact]
        public void SaveConfig_WritesExeConfigFile_MissingKeyThrows()
        {
            // Under the runner the "exe config" is this AppDomain's config, JalnoVan.Tests.dll.config.
            string file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            Assert.Equal(Path.Combine(TestEnv.Dir, "JalnoVan.Tests.dll.config"), file);
            // Keeps the file's bytes so the finally block can restore it exactly.
            byte[] saved = File.ReadAllBytes(file);
            try
            {
                Assert.True(AppUtil.SaveConfig("WriteLine", "1"));
                Assert.Contains("key=\"WriteLine\" value=\"1\"", File.ReadAllText(file));
                // SaveConfig also refreshes AppSettings, so the new value reads back without a
                // restart.
                Assert.Equal("1", ConfigurationManager.AppSettings["WriteLine"]);
                // A key missing from appSettings throws NullReferenceException; message boxes
                // raised on the way are closed.
                Ui.ClosingMessageBoxes(() => Assert.Throws<NullReferenceException>(() => AppUtil.SaveConfig("no.such.key", "1")));
            }
            finally
            {
                // Setting the value back through SaveConfig resets the in-memory settings as well;
                // the byte restore alone would only fix the file.
                AppUtil.SaveConfig("WriteLine", "0");
                File.WriteAllBytes(file, saved);
            }
        }

        [Fact]
        public void AsyncImageLoader_DownloadsThenReadsCache_ReportsErrors()
        {
            byte[] png;
            using (var bmp = new Bitmap(4, 3))
            using (var ms = new MemoryStream()) { bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png); png = ms.ToArray(); }
            int hits = 0;
            string url, cache = NewDir();
            using (Serve(c =>
            {
                // Any other path gets 404 and is not counted as a hit.
                if (c.Request.Url.AbsolutePath != "/img/logo.png") { c.Response.StatusCode = 404; return; }
                hits++;
                c.Response.OutputStream.Write(png, 0, png.Length);
            }, out url))
            {
                var loader = new AsyncImageLoader(cache);
                ImageLoadCompletedEventArgs got = null;
                loader.LoadCompleted += (s, e) => got = e;
                // Clears the last result, starts a load, and waits until LoadCompleted has fired.
                Func<string, ImageLoadCompletedEventArgs> load = u => { got = null; loader.LoadImageAsync(url + u); Assert.True(WaitFor(() => got != null)); return got; };

                loader.LoadImageAsync(url + "img/logo.png");
                // A second load while the first is still running throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => loader.LoadImageAsync(url + "img/logo.png"));
                Assert.True(WaitFor(() => got != null));
                Assert.False(got.Result.IsFromCache);
                // The download is cached under the file name from the URL, logo.png.
                Assert.Equal(new Size(4, 3), Image.FromFile(Path.Combine(cache, "logo.png")).Size);
                Assert.True(load("img/logo.png").Result.IsFromCache);
                // hits stays 1, so the second load never reached the server.
                Assert.Equal(1, hits);
                // A 404 answer arrives as a WebException in Error rather than being thrown.
                Assert.IsType<WebException>(load("img/missing.png").Error);
                loader.ClearCache();
                // ClearCache empties the folder but keeps it.
                Assert.True(Directory.Exists(cache) && Directory.GetFileSystemEntries(cache).Length == 0);
            }
        }

        [Fact]
        public void GradientPanel_TitleCloseEventAndButtonKeptTopRight()
        {
            using (var f = new Form { ShowInTaskbar = false })
            {
                var panel = new GradientPanel(Color.Red, Color.Blue) { Title = "收款通知", Size = new Size(200, 30) };
                int closed = 0;
                panel.CloseButtonClicked += (s, e) => closed++;
                f.Controls.Add(panel);
                f.Show();
                Assert.Equal("收款通知", panel.Controls.OfType<Label>().Single().Text);
                var x = panel.Controls.OfType<Button>().Single();
                x.PerformClick();
                Assert.Equal(1, closed);
                panel.Width = 300;
                // At width 300 the button sits at x 275, 25 pixels in from the right edge, so it
                // follows that edge when the panel is resized.
                Assert.Equal(new Point(275, 5), x.Location);
            }
        }

        [Fact]
        public void TrayFlasher_FlashesAndStopRestoresIcon()
        {
            using (var icon = new Icon(SystemIcons.Application, 16, 16))
            using (var tray = new NotifyIcon { Icon = icon })
            {
                var flasher = new TrayFlasher(tray);
                flasher.StartFlashing();
                // The flashing timer swaps the icon within 3 s.
                Assert.True(WaitFor(() => tray.Icon != icon, 3000));
                flasher.StopFlashing();
                // StopFlashing puts back the same Icon object, not a copy.
                Assert.Same(icon, tray.Icon);
                Assert.False(flasher.Flashed);
                // Each SwitchFlash call toggles Flashed.
                flasher.SwitchFlash();
                Assert.True(flasher.Flashed);
                flasher.SwitchFlash();
                Assert.False(flasher.Flashed);
            }
        }
    }
}
