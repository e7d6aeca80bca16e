/*
 * Makes a tray icon blink by swapping it every half second between the icon it had at construction
 * and a resource icon, using a Windows Forms timer whose ticks run on the UI thread. The
 * constructor captures the current icon, so the NotifyIcon's icon must be set before a TrayFlasher
 * is created. StartFlashing and StopFlashing check isFlashing first, so repeated calls do nothing,
 * and SwitchFlash just picks one of them.
 */
using NAudio.Wave;
using System.Threading;

namespace JalnoVan
{
    /// <summary>
    /// 托盘图标闪烁器
    /// </summary>
    public class TrayFlasher
    {
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.Timer flashTimer;
        private System.Drawing.Icon originalIcon;
        private System.Drawing.Icon flashIcon;
        public bool Flashed { get { return isFlashing; } }
        /// <summary>
        /// 托盘闪烁状态true:闪烁中,false:非闪烁中
        /// </summary>
        bool isFlashing = false;
        /// <summary>
        /// 依据提供的托盘icon初始化TrayFlasher
        /// </summary>
        /// <param name="nIcon">托盘icon</param>
        public TrayFlasher(System.Windows.Forms.NotifyIcon nIcon)
        {
            notifyIcon = nIcon;
            InitializeFlashTimer();
        }
        private void InitializeFlashTimer()
        {
            // Captured once here; a later change to notifyIcon.Icon is not picked up and is
            // overwritten by the next tick or stop.
            originalIcon = notifyIcon.Icon; // 保存原始图标
            flashIcon = Properties.Resources.empty; // 这里用empty,你可以替换为不同的图标

            flashTimer = new System.Windows.Forms.Timer();
            flashTimer.Interval = 500; // 设置闪烁间隔为0.5秒
            // Compares by reference: when the captured icon is showing, flashIcon replaces it, and
            // any other icon is turned back into the captured one.
            flashTimer.Tick += (sender, e) =>
            {
                // 切换图标
                if (notifyIcon.Icon == originalIcon)
                    notifyIcon.Icon = flashIcon;
                else
                    notifyIcon.Icon = originalIcon;
            };
        }
        /// <summary>
        /// 根据当前状态，切换托盘闪烁状态，
        /// 如果正在闪烁则停止闪烁，
        /// 如果不在闪烁，则开始闪烁
        /// </summary>
        public void SwitchFlash()
        {
            if (isFlashing)
            {// 正在闪烁则停止闪烁
                StopFlashing();
            }
            else
            {// 静止则开始闪烁
                StartFlashing();
            }
        }
        /// <summary>
        /// 开始托盘闪烁
        /// </summary>
        public void StartFlashing()
        {
            if (!isFlashing)
            {
                flashTimer.Start();
                isFlashing = true;
            }
        }
        /// <summary>
        /// 停止托盘闪烁
        /// </summary>
        public void StopFlashing()
        {
            if (isFlashing)
            {
                flashTimer.Stop();
                // Needed because the timer can stop while flashIcon is showing.
                notifyIcon.Icon = originalIcon; // 恢复原始图标
                isFlashing = false;
            }
        }

    }
}
