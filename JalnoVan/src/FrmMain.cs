/*
 * The service's main window. It lives in the tray: the window holds a log box and stays hidden
 * until the tray icon is double-clicked. On start it creates the WebSocket print server (unless
 * port 16660 is taken) and hands each message to the remote printer, the payment listener or
 * Printer.ClientInfo by its "cmd"; the reply goes back on the same socket. Payment notices show
 * in a small notice window and make the tray icon flash until it is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fleck;
using Newtonsoft.Json.Linq;
using XFrame.Data;
using XFrame.Util;

namespace JalnoVan
{
    public class FrmMain : Form
    {
        private PrintServer printServer;
        private RemotePrinter remotePrinter = new RemotePrinter();
        private PaymentNotification paymentNotification = new PaymentNotification();
        private Printer printer = new Printer();
        private TrayFlasher trayFlasher;
        /// <summary>
        /// 双击托盘图标后才显示窗口
        /// </summary>
        private bool allowShow = false;

        public FrmMain()
        {
            InitializeComponent();
            // Built after InitializeComponent because the flasher needs the tray icon to exist.
            trayFlasher = new TrayFlasher(notifyIcon);
            // 窗口隐藏时也要有句柄，打印窗口经它在界面线程打开
            CreateHandle();
            StartServer();
        }

        #region 启动服务
        private void StartServer()
        {
            Client.BELROBEX.DBer.CheckFile();
            printServer = new PrintServer();
            // Handlers are attached before the port check, so they stay wired even when the server
            // is never started.
            printServer.OnLog += ShowLog;
            printServer.OnReceive += PrintServer_OnReceive;
            remotePrinter.OnReceiveEvent += ShowLog;
            paymentNotification.OnReceiveEvent += ShowNotice;
            // A busy port ends startup here with a log line, and the server object is left created
            // but not started.
            if (new PortHelper().portInUse(16660, PortType.TCP))
            {
                ShowLog("端口16660已被占用，打印服务未启动！");
                return;
            }
            printServer.Start();
            ShowLog("打印服务已启动：ws://127.0.0.1:16660");
        }

        /// <summary>
        /// 收到页面请求：按 cmd 分派，结果发回同一连接
        /// </summary>
        private void PrintServer_OnReceive(IWebSocketConnection socket, string message)
        {
            string result;
            try
            {
                // Malformed JSON throws and is reported back as the exception message.
                JObject jobj = JObject.Parse(message);
                // A missing cmd becomes an empty string, which falls through to the print branch.
                string cmd = _c.IfNull(jobj.Value<string>("cmd"));
                if (cmd == "remoteprint")
                {
                    result = remotePrinter.PrintListen(message);
                }
                else if (cmd == "payment")
                {
                    result = paymentNotification.Listen(message);
                }
                else
                {
                    // 打印窗口在界面线程打开
                    result = (string)this.Invoke(new Func<string>(() => printer.ClientInfo(message, _c.IfNull(jobj["tabledata"]), _c.ToInt(jobj["isweb"]))));
                }
            }
            catch (Exception ex)
            {
                // The error text itself becomes the reply, so the page still gets an answer.
                result = ex.Message;
                JLogger.Current.Error("打印请求处理失败:" + message, ex);
            }
            // This runs on both the success and the error path.
            ShowLog("请求：" + message + " 结果：" + result);
            socket.Send(result);
        }
        #endregion

        #region 日志与通知
        private void ShowLog(string msg)
        {
            JLogger.Current.Info(msg);
            string line = DateTime.Now.ToString("HH:mm:ss ") + msg + Environment.NewLine;
            // ShowLog is wired to server and listener events, so it can be called off the UI
            // thread. In that case the append is posted to the UI thread without waiting.
            if (txtLog.InvokeRequired)
            {
                txtLog.BeginInvoke(new Action<string>(txtLog.AppendText), line);
                return;
            }
            txtLog.AppendText(line);
        }

        /// <summary>
        /// 收款通知："消息&_&播报文字&_&播报域"
        /// </summary>
        private void ShowNotice(string notice)
        {
            // Re-enters itself on the UI thread so the notice form is created and owned there.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<string>(ShowNotice), notice);
                return;
            }
            // parts[0] is the text shown. A notice without any separator yields one part holding
            // the whole text.
            string[] parts = notice.Split(new string[] { "&_&" }, StringSplitOptions.None);
            // Newlines are flattened so each log entry stays on one line.
            ShowLog("收款通知：" + parts[0].Replace(Environment.NewLine, " "));
            Form frmNotice = new Form()
            {
                Name = "FrmNotice",
                FormBorderStyle = FormBorderStyle.None,
                Size = new Size(300, 180),
                StartPosition = FormStartPosition.Manual,
                TopMost = true,
                ShowInTaskbar = false,
            };
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Puts the notice at the bottom-right of the primary screen's working area, above the
            // taskbar: a 1920x1040 area gives (1620, 860).
            frmNotice.Location = new Point(area.Right - frmNotice.Width, area.Bottom - frmNotice.Height);
            // 背景透明：标题文字落在渐变上
            GradientPanel title = new GradientPanel(Color.SteelBlue, Color.LightSkyBlue) { Title = "收款通知", Dock = DockStyle.Top, Height = 30, BackColor = Color.Transparent };
            // The close button closes only this notice window.
            title.CloseButtonClicked += (s, e) => frmNotice.Close();
            Label lblMessage = new Label() { Text = parts[0], Dock = DockStyle.Fill, Padding = new Padding(10) };
            frmNotice.Controls.Add(lblMessage);
            // Added last so its Top dock is laid out before the Fill label, which keeps the label
            // from covering the title.
            frmNotice.Controls.Add(title);
            frmNotice.Show();
            trayFlasher.StartFlashing();
        }
        #endregion

        #region 托盘菜单
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            trayFlasher.StopFlashing();
        }

        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Must be set before Show, because SetVisibleCore refuses to show the window while it
            // is false.
            allowShow = true;
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        private void menuView_Click(object sender, EventArgs e)
        {
            printServer.View();
            remotePrinter.ShowConnections();
        }

        private void menuRestConn_Click(object sender, EventArgs e)
        {
            remotePrinter.RestConn();
        }

        private void menuSoundList_Click(object sender, EventArgs e)
        {
            new Client.BELROBEX.CC301.SoundList().Show();
        }

        private void menuPing_Click(object sender, EventArgs e)
        {
            new Client.BELROBEX.Forms.FrmPing().Show();
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            // Listeners and the socket server are stopped first. Hiding the tray icon before exit
            // keeps a stale icon from lingering in the tray.
            paymentNotification.StopListen();
            RemotePrinter.Cleanup();
            printServer.Close();
            notifyIcon.Visible = false;
            JLogger.Current.Info("退出打印服务程序！");
            Application.Exit();
            // Environment.Exit ends the process even if other threads are still running.
            Environment.Exit(0);
        }
        #endregion

        protected override void SetVisibleCore(bool value)
        {
            // Keeps the form hidden at startup, even when Application.Run makes it visible, until
            // a double-click sets allowShow.
            base.SetVisibleCore(allowShow && value);
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 关闭窗口只隐藏到托盘，退出用托盘菜单
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Only user closing is cancelled; Application.Exit and Windows shutdown close the
                // form normally.
                e.Cancel = true;
                this.Hide();
            }
        }

        #region InitializeComponent
        private System.ComponentModel.IContainer components = null;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip menuTray;
        private TextBox txtLog;

        protected override void Dispose(bool disposing)
        {
            // The tray icon and menu were created in components, so disposing it removes them as
            // well.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tray menu and icon, and a read-only, scrolling log box that fills the window.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuTray = new ContextMenuStrip(this.components);
            this.menuTray.Items.Add("查看连接", null, menuView_Click).Name = "menuView";
            this.menuTray.Items.Add("重新连接", null, menuRestConn_Click).Name = "menuRestConn";
            this.menuTray.Items.Add("电话录音清单", null, menuSoundList_Click).Name = "menuSoundList";
            this.menuTray.Items.Add("网络监测", null, menuPing_Click).Name = "menuPing";
            this.menuTray.Items.Add("退出", null, menuExit_Click).Name = "menuExit";
            this.notifyIcon = new NotifyIcon(this.components);
            this.notifyIcon.Icon = Properties.Resources.im_ico;
            this.notifyIcon.Text = "打印服务";
            this.notifyIcon.ContextMenuStrip = this.menuTray;
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new MouseEventHandler(this.notifyIcon_MouseClick);
            this.notifyIcon.MouseDoubleClick += new MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            this.txtLog = new TextBox();
            this.txtLog.Dock = DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Name = "txtLog";
            this.ClientSize = new Size(600, 400);
            this.Controls.Add(this.txtLog);
            this.Icon = Properties.Resources.im_ico;
            this.Name = "FrmMain";
            this.Text = "打印服务";
            this.FormClosing += new FormClosingEventHandler(this.FrmMain_FormClosing);
        }
        #endregion
    }
}
