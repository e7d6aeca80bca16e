/*
 * Prints a business document from a report template: the constructor reads the caller's argument
 * dictionary into bill type, bill id, template id and view mode, and Load replaces the viewer's
 * print button before running BillPrint. BillPrint fetches template bytes and data tables through
 * BLLPrint along one of two paths chosen by IsRdlcPrint, registers the tables with a StiReport,
 * and renders it. It then either prints silently with PrintNumber copies or shows a preview and
 * opens the print dialog. Each completed print goes through PrintCountAdd, and isPintNumber in the
 * shared DictionaryArgs records the outcome for the caller. FrmPing separately pings once a second
 * and puts each result at the top of a text box.
 */
using Client.BELROBEX.BLL;
using Stimulsoft.Base.Localization;
using Stimulsoft.Controls.Win.DotNetBar;
using Stimulsoft.Report;
using Stimulsoft.Report.Viewer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Zenberex.BelreMex.Contract.Data;
using XFrame.Util;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using Client.BELROBEX.Forms.Common;

namespace Client.BELROBEX.Forms
{
    public class PrintBill : BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private StiViewerControl stiViewerControl1;
        /// <summary>
        /// report is built and printed by BillPrint; currentReport only backs the Report property
        /// used by the older Showreport and Printreport helpers.
        /// </summary>
        private StiReport report;
        private StiReport currentReport;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hides nearly every viewer toolbar control and hooks Load, Shown and KeyPress; KeyPreview
        /// lets the form see key presses before the focused viewer does.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintBill));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.stiViewerControl1 = new StiViewerControl();
            this.SuspendLayout();
            // 
            // stiViewerControl1
            // 
            this.stiViewerControl1.AllowDrop = true;
            this.stiViewerControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.stiViewerControl1.Location = new System.Drawing.Point(1, 0);
            this.stiViewerControl1.Name = "stiViewerControl1";
            this.stiViewerControl1.Report = null;
            this.stiViewerControl1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.stiViewerControl1.ShowBookmarksPanel = false;
            this.stiViewerControl1.ShowCloseButton = false;
            this.stiViewerControl1.ShowComboBoxZoom = false;
            this.stiViewerControl1.ShowContextMenu = false;
            this.stiViewerControl1.ShowDotMatrixModeButton = false;
            this.stiViewerControl1.ShowEditor = false;
            this.stiViewerControl1.ShowFind = false;
            this.stiViewerControl1.ShowFirstPage = false;
            this.stiViewerControl1.ShowFullScreen = false;
            this.stiViewerControl1.ShowHorScrollBar = false;
            this.stiViewerControl1.ShowLastPage = false;
            this.stiViewerControl1.ShowNextPage = false;
            this.stiViewerControl1.ShowOpen = false;
            this.stiViewerControl1.ShowPageControl = false;
            this.stiViewerControl1.ShowPageDelete = false;
            this.stiViewerControl1.ShowPageDesign = false;
            this.stiViewerControl1.ShowPageNew = false;
            this.stiViewerControl1.ShowPageSize = false;
            this.stiViewerControl1.ShowPageViewMode = false;
            this.stiViewerControl1.ShowPreviousPage = false;
            this.stiViewerControl1.ShowSendEMail = false;
            this.stiViewerControl1.ShowSendEMailDocumentFile = false;
            this.stiViewerControl1.ShowSliderZoom = false;
            this.stiViewerControl1.ShowStatusBar = false;
            this.stiViewerControl1.ShowThumbsPanel = false;
            this.stiViewerControl1.ShowViewModeContinuous = false;
            this.stiViewerControl1.ShowViewModeMultiplePages = false;
            this.stiViewerControl1.ShowViewModeSinglePage = false;
            this.stiViewerControl1.ShowZoom = false;
            this.stiViewerControl1.ShowZoomMultiplePages = false;
            this.stiViewerControl1.ShowZoomOnePage = false;
            this.stiViewerControl1.ShowZoomPageWidth = false;
            this.stiViewerControl1.ShowZoomTwoPages = false;
            this.stiViewerControl1.Size = new System.Drawing.Size(590, 372);
            this.stiViewerControl1.TabIndex = 0;
            this.stiViewerControl1.ThumbsPanelEnabled = false;
            // 
            // PrintBill
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.stiViewerControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "PrintBill";
            this.Text = "打印预览";
            this.Load += new System.EventHandler(this.PrintBill_Load);
            this.Shown += new System.EventHandler(this.PrintBill_Shown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PrintBill_KeyPress);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Reads all settings from the caller's KeyValues dictionary; GetDictionaryValue returns an
        /// empty string for a missing key, so absent arguments do not throw here.
        /// </summary>
        public PrintBill(FrmArgs currentArgs)
            : base(currentArgs)
        {
            this.InitializeComponent();

            WindowState = FormWindowState.Maximized;
            this.DictionaryArgs = this.CurrentFrmArgs.KeyValues;

            IsRdlcPrint = _c.ToInt(GetDictionaryValue(this.DictionaryArgs, "IsRDLCPrint"));
            // IsRDLCPrint of 2 selects the newer path, which takes the bill type from billtype and
            // fixes BillId to -1, since BillPrint's newer branch reads DictionaryArgs rather than
            // BillId.
            if (IsRdlcPrint == 2)
            {
                this.BillType = _c.IfNull(GetDictionaryValue(this.DictionaryArgs, "billtype"));
                this.BillId = "-1";
            }
            else
            {
                // On the older path, flagid and orderid identify the bill.
                this.BillType = _c.IfNull(GetDictionaryValue(this.DictionaryArgs, "flagid"));
                this.BillId = _c.IfNull(GetDictionaryValue(this.DictionaryArgs, "orderid"));
            }
            this.PrintNumber = _c.ToInt(GetDictionaryValue(this.DictionaryArgs, "num"));
            ModuleId = _c.IfNull(GetDictionaryValue(this.DictionaryArgs, "moduleid"));
            Action = _c.IfNull(GetDictionaryValue(this.DictionaryArgs, "action"));
            this.RdlcId = _c.IfNull(GetDictionaryValue(this.DictionaryArgs, "rdlcid"));
            // isencrypt defaults to "0" when missing; a value of 1 marks parameterid, BillType and
            // BillId as arriving encrypted.
            ParamsIsEncrypted = _c.IfNull(DictionaryArgs.ContainsKey("isencrypt") ? DictionaryArgs["isencrypt"] : "0");
            if (DictionaryArgs.ContainsKey("parameterid"))
            {
                if (_c.ToInt(ParamsIsEncrypted) == 1)
                {
                    // The encrypted parameterid is passed through DecryptQueryString, while the
                    // plain branch keeps it as given.
                    ParameterId = new Security().DecryptQueryString(GetDictionaryValue(this.DictionaryArgs, "parameterid"));
                }
                else
                {
                    ParameterId = _c.IfNull(GetDictionaryValue(this.DictionaryArgs, "parameterid"));
                }
            }
            if (DictionaryArgs.ContainsKey("isview"))
            {
                // IsView stays null when the key is absent; BillPrint compares it with 3, -1 and 0
                // to choose the fetch call and the data layout.
                IsView = GetDictionaryValue(this.DictionaryArgs, "isview");//直接打印的方式：0关闭.2.打印预览3.窗口全屏。
            }
            // BillType and BillId are decrypted last, after the branch above has chosen which keys
            // they come from.
            if ("1".Equals(ParamsIsEncrypted))
            {
                Security security = new Security();
                BillType = security.DecryptQueryString(BillType);
                BillId = security.DecryptQueryString(BillId);
            }
        }
        /// <summary>
        /// Bill identity and fetch parameters, all filled once by the constructor and then read by
        /// BillPrint.
        /// </summary>
        private string BillType { get; set; }
        private string BillId { get; set; }
        private string RdlcId { get; set; }
        private string ModuleId { get; set; }
        private string Action { get; set; }
        private string ParamsIsEncrypted { get; set; }//接收的Dictionary<string, string> DictionaryArgs值是否已加密，重要信息。

        /// <summary>
        /// 参数Id
        /// </summary>
        public string ParameterId { get; set; }
        /// <summary>
        /// 查看与打印标志，是用来查看，还是用来直接打印。预览是为了打印中的预览。
        /// </summary>
        public string IsView { get; set; }

        /// <summary>
        /// 打印份数
        /// </summary>
        public int PrintNumber { get; set; }

        /// <summary>
        /// 打印样式，区分rdlc和新方式。
        /// </summary>
        public int IsRdlcPrint { get; set; }//2为新方式，其它rdlc方式。

        public string nuber { get; set; } //单号

        /// <summary>
        /// 是否显示打印对话框，如果不显示，就直接打印
        /// </summary>
        public bool ShowPrintDialog { get; set; }
        /// <summary>
        /// 前一个窗体的参数值。
        /// </summary>
        public Dictionary<string, string> DictionaryArgs { get; set; }

        /// <summary>
        /// 复制类属性值
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public void CopyProperties(object source, object target)
        {
            // Copies each public property of source's runtime type onto the same-named property of
            // target by reflection.
            Type sType = source.GetType();
            Type tType = target.GetType();
            PropertyInfo[] sPropertyInfo = sType.GetProperties();
            for (int i = 0; i < sPropertyInfo.Length; ++i)
            {
                PropertyInfo item = sPropertyInfo[i];
                PropertyInfo targetProperty = tType.GetProperty(item.Name);
                // The null check skips properties the target type lacks, and CanWrite skips
                // get-only ones.
                if (targetProperty != null && targetProperty.CanWrite)
                {
                    // Values are assigned as-is, so a reference-type value ends up shared by
                    // source and target.
                    object value = item.GetValue(source, null);
                    targetProperty.SetValue(target, value, null);
                }
            }
        }

        /// <summary>
        /// Finds the viewer's built-in print button by name, copies its appearance into a new
        /// ButtonItem and gives the copy its own click handler; the break ensures only one copy is
        /// made.
        /// </summary>
        private void PrintBill_Load(object sender, EventArgs e)
        {
            Boolean printButtonFound = false;
            ButtonItem newPrint = new ButtonItem();
            foreach (BaseItem item in this.stiViewerControl1.ToolBar.Items)
            {
                if (item.Name.Equals("tbPrint", StringComparison.OrdinalIgnoreCase))
                {
                    ButtonItem bt = this.stiViewerControl1.ToolBar.Items[item.Name] as ButtonItem;
                    CopyProperties(bt, newPrint);
                    // The replacement handler shows a plain PrintDialog and, on OK, prints the
                    // report field on the chosen printer with the chosen copies, without the
                    // library's own dialog, and records the print. Cancel prints nothing.
                    newPrint.Click += (s, a) =>
                    {
                        PrintDialog pd = new PrintDialog();
                        if (pd.ShowDialog() == DialogResult.OK)
                        {
                            report.CompiledReport.PrinterSettings.PrinterName = pd.PrinterSettings.PrinterName;
                            report.PrinterSettings.Copies = pd.PrinterSettings.Copies;
                            report.Print(false);
                            this.PrintCountAdd();
                        }
                    };
                    printButtonFound = true;
                    break;
                }
            }
            // Removal and insertion happen only when the original button was found, so a toolbar
            // without tbPrint keeps its default layout.
            if (printButtonFound)
            {
                this.stiViewerControl1.ToolBar.Items.Remove("tbPrint");
                newPrint.Enabled = true;
                this.stiViewerControl1.ToolBar.Items.Insert(0, newPrint);
            }
            // BillPrint runs after the swap, so the viewer already carries the new button when the
            // report appears.
            BillPrint();

        }

        /// <summary>
        /// Frees the viewer and then the given report, each inside its own catch so a failure in
        /// one does not stop the other; BillPrint calls it just before Close.
        /// </summary>
        private void Dispose(StiReport report)
        {
            if (stiViewerControl1 != null && !stiViewerControl1.IsDisposed)
            {
                try
                {
                    stiViewerControl1.Dispose();
                }
                catch { }
            }
            if (report != null)
            {
                try
                {
                    report.Dispose();
                }
                catch { }
            }
        }

        #region 重构后的打印方法
        /// <summary>
        /// Builds and prints the report in three stages: fetch template and data, register the data
        /// and load the template, then either print silently or preview and print. Any exception is
        /// logged, the form is closed and the exception is rethrown to the caller.
        /// </summary>
        public void BillPrint()
        {
            try
            {
                // An RdlcId that yields 0 means no template was chosen, so the form shows a
                // message and closes before any fetch.
                if (_c.ToInt(RdlcId) == 0)
                {
                    MessageBox.Show("单据信息不完整,打印样式信息为空,打印失败！");
                    Close();
                    return;
                }
                ResponsePacket rp;
                report = new StiReport();
                // Two extra assemblies are appended to the report's default references before
                // Load, so template scripts can use them when the report compiles.
                List<string> assemblyList = new List<string>(report.ReferencedAssemblies);
                assemblyList.AddRange(new string[] { "Zenberex.VCS_SAAS.BLL", "Zenberex.VCS_SAAS.Common" });
                report.ReferencedAssemblies = assemblyList.ToArray();
                DataTable report_style = new DataTable();
                string printername = string.Empty;
                // Newer path: one call with the whole DictionaryArgs returns report_style, holding
                // the template bytes and an optional printer name, and dsReport.
                if (IsRdlcPrint == 2)
                {
                    rp = new BLLPrint().GetPrintInfoByNewMethods(DictionaryArgs);//新的获取打印数据的方法
                    if (!(rp.State == ResultState.Success))
                    {
                        MessageBox.Show(rp.Message);
                        Close();
                        return;
                    }
                    report_style = rp.GetDataTableItemValue("report_style");
                    DataSet dsReport = rp.GetResultItemValue("dsReport") as DataSet;
                    // An empty or missing report_style ends the method silently, without a message
                    // and without closing the form.
                    if (null == report_style || report_style.Rows.Count <= 0)
                    {
                        return;
                    }
                    //新的加载方式
                    if (dsReport.Tables.Contains("Style"))
                    {
                        if (dsReport.Tables["Style"].Rows.Count > 0)
                        {
                            DataRow dr = dsReport.Tables["Style"].Rows[0];
                            if (!string.IsNullOrEmpty(_c.IfNull(dr["headerdata"])))
                            {
                                report.RegData(_c.IfNull(dr["headerdata"]), dsReport.Tables["Table1"].Copy());
                                dsReport.Tables.Remove("Table1");
                            }
                            if (!string.IsNullOrEmpty(_c.IfNull(dr["bodydata"])))
                            {
                                report.RegData(_c.IfNull(dr["bodydata"]), dsReport.Tables["Table"].Copy());
                                dsReport.Tables.Remove("Table");
                            }
                            if (!string.IsNullOrEmpty(_c.IfNull(dr["childname"])))
                            {
                                report.RegData(_c.IfNull(dr["childname"]), dsReport.Tables["Table2"].Copy());
                                dsReport.Tables.Remove("Table2");
                            }
                        }
                        dsReport.Tables.Remove("Style");
                    }
                    // currentSystem is registered only when the packet holds it, under a fixed
                    // name that templates can reference.
                    if ((!object.ReferenceEquals(rp.GetResultItemValue("currentSystem"), null)))
                    {
                        report.RegData("currentSystem", rp.GetDataTableItemValue("currentSystem"));
                    }

                    // Whatever tables remain after the Style handling are registered under their
                    // own names as one DataSet.
                    if (dsReport.Tables.Count > 0)
                    {
                        report.RegData(dsReport);
                    }

                    // The template bytes are loaded after the data is registered.
                    byte[] reports = (byte[])report_style.Rows[0]["reports"];
                    report.Load(reports);
                }
                else
                {
                    // Older path: IsView of 3 or -1 fetches by module, action and parameter, and
                    // any other value fetches by bill type and id.
                    rp = new ResponsePacket();
                    if (_c.ToInt(IsView) == 3 || _c.ToInt(IsView) == -1)//有参数时候，需要加载参数，默认的仓库、结算账户、价格分类、银行账号 
                    {
                        rp = new BLLPrint().GetPrintInfoByNew(ModuleId, Action, IsView, ParameterId, RdlcId);//新的获取打印数据的方法
                    }
                    else
                    {
                        rp = new BLLPrint().GetPrintInfo(BillType, BillId, RdlcId, string.Empty, IsView, ParameterId);
                    }
                    if (!(rp.State == ResultState.Success))
                    {
                        MessageBox.Show(rp.Message);
                        Close();
                        return;
                    }
                    report_style = rp.GetResultItemValue("report_style") as DataTable;
                    // reports starts empty and is filled only when the first style row has a
                    // non-empty reports cell; otherwise Load is skipped below.
                    byte[] reports = new byte[] { };
                    if (report_style != null)
                    {
                        if (report_style.Rows.Count > 0)
                        {
                            if (!report_style.Rows[0]["reports"].ToString().Equals(""))
                            {
                                reports = (byte[])report_style.Rows[0]["reports"];
                            }
                        }
                    }
                    // Because && binds tighter than ||, the whole dsReport set is registered when
                    // IsView is 3 with an empty BillType, or whenever BillType yields 235,
                    // whatever IsView is.
                    if (_c.ToInt(IsView) == 3 && _v.IsEmpty(BillType) || _c.ToInt(BillType) == 235)
                    {
                        DataSet ds = rp.GetResultItemValue("dsReport") as DataSet;
                        report.RegData(ds);

                    }
                    else if (_c.ToInt(IsView) == 0 && string.IsNullOrEmpty(this.ParameterId))
                    {
                        report.RegData(_c.ToString(rp.GetResultItemValue("main_name")), rp.GetResultItemValue("main_data") as DataTable);
                        report.RegData(_c.ToString(rp.GetResultItemValue("body_name")), rp.GetResultItemValue("body_data") as DataTable);
                        if (!string.IsNullOrEmpty(rp.GetStringItemValue("third_name")))
                        {
                            report.RegData(_c.ToString(rp.GetResultItemValue("third_name")), rp.GetResultItemValue("third_data") as DataTable);
                        }
                        //load the serial number data of order 
                        if (!string.IsNullOrEmpty(rp.GetStringItemValue("dataset_v_SerPreview")))
                        {
                            DataSet dsSerPreview = rp.GetResultItemValue("dataset_v_SerPreview") as DataSet;
                            report.RegData("dataset_v_SerPreview", dsSerPreview);
                        }
                    }
                    else
                    {

                        // Fallback layout prefers ds, else dsReport. Table 0 becomes
                        // Datatable_Report and each later table i becomes Datatable_Report plus i,
                        // so three tables give Datatable_Report, Datatable_Report1 and
                        // Datatable_Report2.
                        var dataset = rp.GetResultItemValue("ds") as DataSet;
                        if (dataset == null)
                        {
                            dataset = rp.GetResultItemValue("dsReport") as DataSet;
                        }
                        if (DataTableUtils.HasTables(dataset))
                        {
                            report.RegData("Datatable_Report", dataset.Tables[0]);

                            for (int i = 1; i < dataset.Tables.Count; i++)
                            {
                                report.RegData("Datatable_Report" + i, dataset.Tables[i]);
                            }
                        }
                    }

                    if ((!object.ReferenceEquals(rp.GetResultItemValue("currentSystem"), null)))
                    {
                        report.RegData("currentSystem", rp.GetDataTableItemValue("currentSystem"));
                    }
                    if (reports.Length > 0)
                    {
                        report.Load(reports);
                    }

                }

                if (report == null)
                {
                    return;
                }
                // Render receives ShowPrintDialog, which stays false unless a caller sets it
                // before Load, and false leads to the silent branch below.
                report.Render(ShowPrintDialog);
                // A printer name from the style row replaces the compiled report's printer only
                // when the column exists and the value is not empty; otherwise the default printer
                // is used.
                if (report_style != null && report_style.Columns.Contains("printername") && report_style.Rows.Count > 0)
                {
                    printername = _c.IfNull(report_style.Rows[0]["printername"]);
                    if (_v.IsNotEmpty(printername))
                    {
                        report.CompiledReport.PrinterSettings.PrinterName = printername;
                    }
                }
                // isPintNumber tells the caller whether a print happened: 0 before printing, 1
                // after a silent print or after PrintCountAdd's update succeeds.
                DictionaryArgs["isPintNumber"] = "0";
                // Silent path: copies come from num, so num=3 prints three copies with no dialog.
                // It then records the print, frees the viewer and report, and closes the form.
                if (!ShowPrintDialog)
                {
                    DictionaryArgs["isPintNumber"] = "1";
                    report.PrinterSettings.Copies = this.PrintNumber;
                    report.Print(false);
                    PrintCountAdd();
                    Dispose(report);
                    Close();
                    return;
                }
                // Preview path: shows the first page, then opens the print dialog with Print
                // below.
                stiViewerControl1.Report = report;
                stiViewerControl1.FirstPage();

                // On its own thread, Join(3000) simply waits three seconds; the task then looks up
                // a window titled 打印 and passes it to FrmHelper.ActiveWin if one is found, while
                // Print below holds this thread.
                Task.Factory.StartNew(() =>
                {
                    Thread.CurrentThread.Join(3000);
                    IntPtr ptrPrint = FrmHelper.FindWindow(null, "打印");
                    if (ptrPrint.ToInt32() > 0)
                    {
                        FrmHelper.ActiveWin(ptrPrint);
                    }
                });

                stiViewerControl1.Report.Print();

                // Only an OK in the dialog records the print and closes the form; Cancel leaves
                // the preview open.
                if (report.CompiledReport.PrinterSettings.PrintDialogResult == DialogResult.OK)
                {
                    PrintCountAdd();
                    Dispose(report);
                    Close();
                }
            }
            catch (Exception ex)
            {
                // The error is logged under a fixed method label, the form is closed, and the
                // exception is then rethrown to whoever called BillPrint.
                Loger.WriteServerLog(ex.Message, "PrintBill.PrintBill_Load", ex);
                this.Close();
                throw ex;
            }
        }

        /// <summary>
        /// 打印次数加1
        /// </summary>
        private void PrintCountAdd()
        {
            // Updates the print count only when the caller passed confirm=1, with billtype, id
            // and userid as passed (empty or 0 when missing).
            if (_c.ToInt(DictionaryUtil.Get<string>(DictionaryArgs, "confirm")) == 1)
            {
                var rp = new BLLPrint().UpdatePrintQty(_c.ToString(DictionaryUtil.Get<string>(DictionaryArgs, "billtype"))
                    , _c.ToInt(DictionaryUtil.Get<string>(DictionaryArgs, "id")), _c.ToInt(DictionaryUtil.Get<string>(DictionaryArgs, "userid"))
                    , _c.ToInt(IsView));
                // isPintNumber is set to 1 only when the update reports state 1.
                if (rp.State == ResultState.Success)
                {
                    DictionaryArgs["isPintNumber"] = "1";
                }
            }

        }
        #endregion

        #region 旧的打印方法
        /// <summary>
        /// Renders Report with progress and shows its first page; it does nothing when Report is
        /// null.
        /// </summary>
        protected void Showreport()
        {
            if (null != Report)
            {
                try
                {
                    Report.Render(true);
                    stiViewerControl1.Report = Report;
                    stiViewerControl1.FirstPage();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Prints Report with the library's own print dialog; it does nothing when Report is null.
        /// </summary>
        protected void Printreport()
        {
            if (null != Report)
            {
                try
                {
                    Report.Print();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Runs on the worker thread and uses Invoke to marshal Showreport onto the viewer's UI
        /// thread, because Windows Forms controls may only be touched there.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (null != Report)
            {
                this.stiViewerControl1.Invoke(new MethodInvoker(Showreport));
            }
        }

        /// <summary>
        /// Backs onto currentReport, which is separate from the report field that BillPrint builds.
        /// </summary>
        protected StiReport Report
        {
            get { return this.currentReport; }
            set { currentReport = value; }
        }
        #endregion

        private void PrintBill_KeyPress(object sender, KeyPressEventArgs e)
        {
            // KeyPreview lets this handler see Esc (char 27) even when the viewer has focus.
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// 从字典中获取值
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetDictionaryValue(Dictionary<string, string> dic, string key)
        {
            // A missing key gives an empty string instead of throwing, while a null dic throws.
            if (!dic.ContainsKey(key))
            {
                return String.Empty;
            }
            else
            {
                return dic[key];
            }

        }

        /// <summary>
        /// After the form first appears, it closes the form when the print dialog already ended
        /// with OK. The compiled report is checked when it exists, and the template report
        /// otherwise.
        /// </summary>
        private void PrintBill_Shown(object sender, EventArgs e)
        {
            if (report.CompiledReport != null)
            {
                if (report.CompiledReport.PrinterSettings.PrintDialogResult == DialogResult.OK)
                {
                    this.Close();
                }
            }
            else
            {
                //如果打印的时候只有仓库需要选择
                if (report.PrinterSettings.PrintDialogResult == DialogResult.OK)
                {
                    this.Close();
                }

            }
        }
    }
    /// <summary>
    /// Network monitor: a one-second timer pings a host, and each result is placed at the top of a
    /// text box.
    /// </summary>
    public class FrmPing : Form
    {
        private System.Timers.Timer t;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// tickCount counts ticks; it numbers each line, picks the host and stops the timer.
        /// </summary>
        int tickCount = 0;
        public FrmPing()
        {
            InitializeComponent();
        }
        private void FrmPing_Load(object sender, EventArgs e)
        {
            // Elapsed is raised on this form's thread (SynchronizingObject), so ticks touch the
            // text box safely and run one after another; with AutoReset it repeats every 1000 ms
            // until disabled.
            t = new System.Timers.Timer(1000);
            t.SynchronizingObject = this;
            t.Elapsed += new System.Timers.ElapsedEventHandler(SetPingResult);
            t.AutoReset = true;
            t.Enabled = true;
        }
        private void SetPingResult(object sender, EventArgs e)
        {
            try
            {
                // Ticks 0 to 19 ping the loopback address and later ticks ping the login server,
                // so tickCount=20 is the first remote ping.
                string host = this.tickCount < 20 ? "127.0.0.1" : "login.service.example";
                var p = FrmHelper.Ping(host);
                // Success lines show the two-digit tick, host, reply size, round-trip time and
                // TTL, while failures show only the tick and status. New text goes in front, so
                // the newest line is on top.
                if (p.Status == System.Net.NetworkInformation.IPStatus.Success)
                    txtPing.Text = string.Format("{4}.来自 {0} 的回复：字节={1} 时间={2} TTL={3}\r\n", host, p.Buffer.Length, p.RoundtripTime, p.Options.Ttl, this.tickCount.ToString("00")) + this.txtPing.Text.Trim();
                else
                    this.txtPing.Text = string.Format("{0}.{1}", this.tickCount.ToString("00"), p.Status.ToString() + "\r\n") + txtPing.Text;
                // On the tick with tickCount=40 the counter reaches 41 and the timer is disabled,
                // giving 41 lines: 20 local and 21 remote.
                this.tickCount++;
                if (this.tickCount > 40)
                {
                    System.Timers.Timer tt = sender as System.Timers.Timer;
                    tt.Enabled = false;
                }
            }
            catch (Exception err)
            {
                // A failure is logged and the timer keeps ticking.
                Loger.WriteErrorLog(err.Message, err);
            }

        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPing));
            this.txtPing = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtPing
            // 
            this.txtPing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPing.Location = new System.Drawing.Point(0, 0);
            this.txtPing.Multiline = true;
            this.txtPing.Name = "txtPing";
            this.txtPing.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtPing.Size = new System.Drawing.Size(357, 351);
            this.txtPing.TabIndex = 0;
            // 
            // FrmPing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(357, 351);
            this.Controls.Add(this.txtPing);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmPing";
            this.Text = "网络监测";
            this.Load += new System.EventHandler(this.FrmPing_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.Windows.Forms.TextBox txtPing;

        /// <summary>
        /// Stops and frees the timer on close, so no further ticks are scheduled for a closed form.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (t != null)
            {
                t.Enabled = false;
                t.Dispose();

            }
            base.OnClosed(e);
        }
    }
}
