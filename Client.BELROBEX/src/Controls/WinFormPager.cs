/*
 * Pager bar whose four links call GoPage with the first, previous, next or last page. GoPage
 * clamps the target to 1..PageCount and raises PageChanged only when the page actually changes.
 * Nothing refreshes the label or link states by itself: after loading data the host sets
 * RecordCount and calls InitPageInfo, and it must call InitPageInfo again after every page change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Client.BELROBEX.Controls
{
    /// <summary>
    /// 分页导航栏：首页、上一页、下一页、末页与页数
    /// </summary>
    public class WinFormPager : UserControl
    {
        private readonly Label lblInfo = new Label() { AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly LinkLabel lnkFirst = new LinkLabel() { Text = "首页", AutoSize = true };
        private readonly LinkLabel lnkPrev = new LinkLabel() { Text = "上一页", AutoSize = true };
        private readonly LinkLabel lnkNext = new LinkLabel() { Text = "下一页", AutoSize = true };
        private readonly LinkLabel lnkLast = new LinkLabel() { Text = "末页", AutoSize = true };

        /// <summary>
        /// 页码改变
        /// </summary>
        public event PageChangedEventHandler PageChanged;

        public WinFormPager()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, WrapContents = false };
            panel.Controls.AddRange(new Control[] { lblInfo, lnkFirst, lnkPrev, lnkNext, lnkLast });
            Controls.Add(panel);
            lnkFirst.Click += (s, e) => GoPage(1);
            lnkPrev.Click += (s, e) => GoPage(CurrentPage - 1);
            lnkNext.Click += (s, e) => GoPage(CurrentPage + 1);
            lnkLast.Click += (s, e) => GoPage(PageCount);
            PageSize = 20;
            CurrentPage = 1;
        }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 当前页，从1开始
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// 总记录数
        /// </summary>
        public int RecordCount { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            // Ceiling division: 45 records at 20 per page gives (45+19)/20 = 3. Zero records still
            // counts as 1 page. PageSize must be above zero.
            get { return Math.Max(1, (RecordCount + PageSize - 1) / PageSize); }
        }

        /// <summary>
        /// 刷新页数信息
        /// </summary>
        public void InitPageInfo()
        {
            lblInfo.Text = string.Format("共{0}条 第{1}/{2}页", RecordCount, CurrentPage, PageCount);
            // Disabling the links at either end keeps a click from targeting the page already
            // shown.
            lnkFirst.Enabled = lnkPrev.Enabled = CurrentPage > 1;
            lnkNext.Enabled = lnkLast.Enabled = CurrentPage < PageCount;
        }

        /// <summary>
        /// 转到第 page 页
        /// </summary>
        public void GoPage(int page)
        {
            page = Math.Max(1, Math.Min(page, PageCount));
            // For example, Next on the last page clamps back to the current page, so no event is
            // raised.
            if (page == CurrentPage) return;
            CurrentPage = page;
            PageChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
