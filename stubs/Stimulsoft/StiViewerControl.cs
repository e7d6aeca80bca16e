// Stand-in for Stimulsoft.Report.Viewer.StiViewerControl: shows what the report would print as text,
// under a toolbar whose "tbPrint" button prints the report.
using System.Windows.Forms;
using Stimulsoft.Controls.Win.DotNetBar;

namespace Stimulsoft.Report.Viewer
{
    /// <summary>
    /// Setting Report calls FirstPage, which reloads the read-only text box from GetPrintText with
    /// carriage returns dropped, or empties it when the report is null.
    /// </summary>
    public class StiViewerControl : UserControl
    {
        StiReport report;
        readonly TextBox text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };

        public Bar ToolBar { get; } = new Bar { Dock = DockStyle.Top };

        public StiViewerControl()
        {
            var print = new ButtonItem { Name = "tbPrint", Text = "Print" };
            print.Click += (s, e) => report?.Print();
            ToolBar.Items.Add(print);
            Controls.Add(ToolBar);
            Controls.Add(text);
            text.BringToFront();
        }

        public StiReport Report
        {
            get { return report; }
            set { report = value; FirstPage(); }
        }

        public void FirstPage()
        {
            text.Lines = report == null ? new string[0] : report.GetPrintText().Replace("\r", "").Split('\n');
            text.Select(0, 0);
        }

        /// <summary>
        /// These flags are only stored here and change nothing on screen, unlike Stimulsoft, where
        /// they show or hide parts of the viewer.
        /// </summary>
        public bool ShowBookmarksPanel { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowComboBoxZoom { get; set; }
        public bool ShowContextMenu { get; set; }
        public bool ShowDotMatrixModeButton { get; set; }
        public bool ShowEditor { get; set; }
        public bool ShowFind { get; set; }
        public bool ShowFirstPage { get; set; }
        public bool ShowFullScreen { get; set; }
        public bool ShowHorScrollBar { get; set; }
        public bool ShowLastPage { get; set; }
        public bool ShowNextPage { get; set; }
        public bool ShowOpen { get; set; }
        public bool ShowPageControl { get; set; }
        public bool ShowPageDelete { get; set; }
        public bool ShowPageDesign { get; set; }
        public bool ShowPageNew { get; set; }
        public bool ShowPageSize { get; set; }
        public bool ShowPageViewMode { get; set; }
        public bool ShowPreviousPage { get; set; }
        public bool ShowSendEMail { get; set; }
        public bool ShowSendEMailDocumentFile { get; set; }
        public bool ShowSliderZoom { get; set; }
        public bool ShowStatusBar { get; set; }
        public bool ShowThumbsPanel { get; set; }
        public bool ShowViewModeContinuous { get; set; }
        public bool ShowViewModeMultiplePages { get; set; }
        public bool ShowViewModeSinglePage { get; set; }
        public bool ShowZoom { get; set; }
        public bool ShowZoomMultiplePages { get; set; }
        public bool ShowZoomOnePage { get; set; }
        public bool ShowZoomPageWidth { get; set; }
        public bool ShowZoomTwoPages { get; set; }
        public bool ThumbsPanelEnabled { get; set; }
    }
}
