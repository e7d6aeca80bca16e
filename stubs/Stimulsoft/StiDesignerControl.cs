// Stand-in for Stimulsoft.Report.Design.StiDesignerControl: shows the report it is given as text.
using System.Windows.Forms;

namespace Stimulsoft.Report.Design
{
    public class StiDesignerControl : UserControl
    {
        StiReport report;
        /// <summary>
        /// The report is shown as read-only text and cannot be edited, unlike in Stimulsoft's
        /// designer.
        /// </summary>
        readonly TextBox text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };

        public StiDesignerControl()
        {
            Controls.Add(text);
        }

        public StiReport Report
        {
            get { return report; }
            set { report = value; text.Lines = value == null ? new string[0] : value.GetPrintText().Replace("\r", "").Split('\n'); }
        }

        public bool ShowMainMenu { get; set; }
        public bool ShowToolbarBorders { get; set; }
        public bool ShowToolbarFormatting { get; set; }
        public bool ShowToolbarLayout { get; set; }
        public bool ShowToolbarStyle { get; set; }
    }
}
