/*
 * Windows form that prints one bill through a Stimulsoft report. The constructor copies the
 * caller's key/value arguments into properties, decrypting some of them when "isencrypt" is "1",
 * and unpacks the "tabledata" JSON array into XML strings for the template table and the data. On
 * Load, BillPrint rebuilds DataTables and DataSets from that XML, registers them with the report
 * under names chosen by the print mode, loads the template bytes, renders the report, and then
 * either prints silently and closes or shows the viewer with a print dialog. Shown closes the form
 * once that dialog has been confirmed, and Escape disposes the form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Viewer;
using System.Xml;
using Zenberex.BelreMex.Contract.Data;
using System.Data;
using Newtonsoft.Json.Linq;
using Client.BELROBEX.BLL;
using Newtonsoft.Json;
using XFrame.Util;
using Client.BELROBEX.Forms.Common;

namespace Client.BELROBEX.Forms
{
    public partial class BrowserPrintBill : Form
    {
        
        /// <summary>
        /// report is the instance that BillPrint builds and that Shown inspects. The separate
        /// Report property is the one used by Showreport, Printreport and the background worker,
        /// and BillPrint never assigns it.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private StiViewerControl stiViewerControl1;
        private StiReport report;

        #region 参数

        /// <summary>
        /// Comes from "billtype" when IsRdlcPrint is 2 and from "flagid" otherwise, and is
        /// decrypted at the end of the constructor when isencrypt is "1".
        /// </summary>
        private string BillType //单据
        {
            get { return _BillType; }
            set { _BillType = value; }
        }

        /// <summary>
        /// Set to "-1" in mode 2 and to "orderid" otherwise.
        /// </summary>
        private string BillId// ID
        {
            get { return _BillId; }
            set { _BillId = value; }
        }

        /// <summary>
        /// BillPrint stops with a message and closes the form when this parses to 0.
        /// </summary>
        private string RdlcId //模板ID
        {
            get { return _RdlcId; }
            set { _RdlcId = value; }
        }
        private string ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }

        private string Action
        {
            get { return _Action; }
            set { _Action = value; }
        }

        /// <summary>
        /// Defaults to "0" when "isencrypt" is absent.
        /// </summary>
        private string ParamsIsEncrypted// 是否加密
        {
            get { return _ParamsIsEncrypted; }
            set { _ParamsIsEncrypted = value; }
        }

        public string ParameterId
        {
            get { return _ParameterId; }
            set { _ParameterId = value; }
        }

        /// <summary>
        /// Selects the data-registration branch in BillPrint (3, 0 or any other value) and is
        /// passed to UpdatePrintQty.
        /// </summary>
        public int IsView
        {
            get { return _IsView; }
            set { _IsView = value; }
        }

        /// <summary>
        /// Used as the copy count only on the silent print path.
        /// </summary>
        public int PrintNumber
        {
            get { return _PrintNumber; }
            set { _PrintNumber = value; }
        }

        /// <summary>
        /// A value of 2 means the template and all data come from dsReports and dtReportStyles; any
        /// other value uses main/body/third data.
        /// </summary>
        public int IsRdlcPrint
        {
            get { return _IsRdlcPrint; }
            set { _IsRdlcPrint = value; }
        }
        /// <summary>
        /// DataSet XML; in mode 2 it may hold a Style table that maps Table1, Table and Table2 to
        /// report data names.
        /// </summary>
        public string dsReports
        {
            get { return _dsReports; }
            set { _dsReports = value; }
        }
        /// <summary>
        /// XML for a table whose first row carries the template bytes in "reports" and, optionally,
        /// a printer name in "printername".
        /// </summary>
        public string dtReportStyles
        {
            get { return _dtReportStyles; }
            set { _dtReportStyles = value; }
        }
       
        public string tabledata
        {
            get { return _tabledata; }
            set { _tabledata = value; }
        }
        public string main_name
        {
            get { return _main_name; }
            set { _main_name = value; }
        }
        public string body_name
        {
            get { return _body_name; }
            set { _body_name = value; }
        }
        public string main_data
        {
            get { return _main_data; }
            set { _main_data = value; }
        }
        public string body_data
        {
            get { return _body_data; }
            set { _body_data = value; }
        }
        public string third_name
        {
            get { return _third_name; }
            set { _third_name = value; }
        }
        public string third_data
        {
            get { return _third_data; }
            set { _third_data = value; }
        }
        public string nuber
        {
            get { return _nuber; }
            set { _nuber = value; }
        }
        /// <summary>
        /// False by default, which sends BillPrint down the silent-print path; it has to be set
        /// before Load to reach the viewer.
        /// </summary>
        public bool ShowPrintDialog
        {
            get { return _ShowPrintDialog; }
            set { _ShowPrintDialog = value; }
        }
        /// <summary>
        /// Holds the same dictionary instance as the caller's FrmArgs.KeyValues, so the
        /// "isPintNumber" flag written in BillPrint is visible to the caller.
        /// </summary>
        public Dictionary<string, string> DictionaryArgs { get; set; }

        #endregion
        public BrowserPrintBill(FrmArgs currentArgs)
        {
            InitializeComponent();
            this.WindowState = FormWindowState.Maximized;
            // Must be assigned before any GetDictionaryValue call below, since they all read this
            // dictionary.
            DictionaryArgs = currentArgs.KeyValues;
            IsRdlcPrint = _c.ToInt(GetDictionaryValue(DictionaryArgs, "IsRDLCPrint"));
            if (IsRdlcPrint == 2)
            {
                BillType = _c.IfNull(GetDictionaryValue(DictionaryArgs, "billtype"));
                BillId = "-1";
            }
            else
            {
                BillType = _c.IfNull(GetDictionaryValue(DictionaryArgs, "flagid"));
                BillId = _c.IfNull(GetDictionaryValue(DictionaryArgs, "orderid"));
            }
            PrintNumber = _c.ToInt(GetDictionaryValue(DictionaryArgs, "num"));
            ModuleId = _c.IfNull(GetDictionaryValue(DictionaryArgs, "moduleid"));
            Action = _c.IfNull(GetDictionaryValue(DictionaryArgs, "action"));
            RdlcId = _c.IfNull(GetDictionaryValue(DictionaryArgs, "rdlcid"));
            dsReports = string.Empty;
            dtReportStyles = string.Empty;
            main_name = string.Empty;
            body_name = string.Empty;
            main_data = string.Empty; ;
            body_data = string.Empty;
            third_name = string.Empty;
            third_data = string.Empty;
            // Kept as a string because the checks below compare it both by parsed number and by
            // the literal "1".
            ParamsIsEncrypted = _c.IfNull(DictionaryArgs.ContainsKey("isencrypt") ? DictionaryArgs["isencrypt"] : "0");
            tabledata = _c.IfNull(GetDictionaryValue(DictionaryArgs, "tabledata"));
            // A missing "tabledata" becomes an empty string, which JToken.Parse rejects by
            // throwing, so the form cannot be built without it.
            JToken jsonArray = JToken.Parse(tabledata);
            // Each element is expected to carry "Key" and "Value"; unknown keys are ignored, and a
            // key that repeats keeps its last value. Fields whose keys are absent stay empty.
            foreach (JToken item in jsonArray)
            {
                switch (item.Value<string>("Key"))
                {
                    case "dsReport":
                        dsReports = item.Value<string>("Value");
                        break;
                    case "dtReportStyle":
                        dtReportStyles = item.Value<string>("Value");
                        break;
                    case "main_name":
                        main_name = item.Value<string>("Value");
                        break;
                    case "body_name":
                        body_name = item.Value<string>("Value");
                        break;
                    case "main_data":
                        main_data = item.Value<string>("Value");
                        break;
                    case "body_data":
                        body_data = item.Value<string>("Value");
                        break;
                    case "third_name":
                        third_name = item.Value<string>("Value");
                        break;
                    case "third_data":
                        third_data = item.Value<string>("Value");
                        break;
                    default:
                        break;
                }
            }
            if (DictionaryArgs.ContainsKey("parameterid"))
            {
                if (_c.ToInt(ParamsIsEncrypted) == 1)
                {
                    // Decryption applies only to "parameterid"; when the key is absent,
                    // ParameterId stays null, which BillPrint's IsNullOrEmpty test treats as
                    // empty.
                    ParameterId = new Security().DecryptQueryString(GetDictionaryValue(DictionaryArgs, "parameterid"));
                }
                else
                {
                    ParameterId = _c.IfNull(GetDictionaryValue(DictionaryArgs, "parameterid"));
                }
            }
            if (DictionaryArgs.ContainsKey("isview"))
            {
                IsView = _c.ToInt(GetDictionaryValue(DictionaryArgs, "isview"));
            }
            // Runs after both branches above, so in mode 2 the "-1" bill id also passes through
            // DecryptQueryString.
            if ("1".Equals(ParamsIsEncrypted))
            {
                Security sc = new Security();
                BillType = sc.DecryptQueryString(BillType);
                BillId = sc.DecryptQueryString(BillId);
            }
        }
        #region Private Fields
        private Stimulsoft.Report.StiReport _Report;
        #endregion

        #region Public Properties
        protected StiReport Report
        {
            get
            {
                return this._Report;
            }
            set
            {
                this._Report = value;
            }
        }
        #endregion

        private void PrintBill_Load(object sender, EventArgs e)
        {
            this.BillPrint();
        }

        /// <summary>
        ///  打印 单据  
        /// </summary>
        public void BillPrint()
        {
            try
            {
                // Any failure from here on is logged in the catch block below, the form is closed
                // and the exception is rethrown.
                if (_c.ToInt(RdlcId) == 0)
                {
                    MessageBox.Show("单据信息不完整,打印样式信息为空,打印失败！");
                    Close();
                    return;
                }
                report = new StiReport();
                string printerName = string.Empty;
                DataTable dt = new DataTable();
                StringReader stream = null;
                XmlTextReader reader = null;
                // XmlResolver is null so the reader resolves no external resources.
                // DataTable.ReadXml does not infer a schema, so this XML has to carry an inline
                // schema, whereas the DataSet read below can infer one.
                stream = new StringReader(dtReportStyles);
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                dt.ReadXml(reader);
                DataSet DsReports = new DataSet();
                StringReader streams = null;
                XmlTextReader readers = null;
                streams = new StringReader(dsReports);
                readers = new XmlTextReader(streams);
                readers.XmlResolver = null;
                DsReports.ReadXml(readers);
                if (IsRdlcPrint == 2)
                {
                    // Returns without printing or closing the form when there is no template row.
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        return;
                    }
                    // The Style row names the report data sources. A copy of each mapped table is
                    // registered, and the original is removed so that the bulk RegData below does
                    // not register it a second time. The Style table itself is removed for the
                    // same reason.
                    if (DsReports.Tables.Contains("Style"))
                    {
                        if (DsReports.Tables["Style"].Rows.Count > 0)
                        {
                            DataRow dtRow = DsReports.Tables["Style"].Rows[0];
                            if (!string.IsNullOrEmpty(_c.IfNull(dtRow["headerdata"])))
                            {
                                report.RegData(_c.IfNull(dtRow["headerdata"]), DsReports.Tables["Table1"].Copy());
                                DsReports.Tables.Remove("Table1");
                            }
                            if (!string.IsNullOrEmpty(_c.IfNull(dtRow["bodydata"])))
                            {
                                report.RegData(_c.IfNull(dtRow["bodydata"]), DsReports.Tables["Table"].Copy());
                                DsReports.Tables.Remove("Table");
                            }
                            if (!string.IsNullOrEmpty(_c.IfNull(dtRow["childname"])))
                            {
                                report.RegData(_c.IfNull(dtRow["childname"]), DsReports.Tables["Table2"].Copy());
                                DsReports.Tables.Remove("Table2");
                            }
                        }
                        DsReports.Tables.Remove("Style");
                    }
                    if (DsReports.Tables.Count > 0)
                    {
                        report.RegData(DsReports);
                    }
                    // The "reports" column must hold bytes; in this branch a row without them
                    // fails the cast.
                    byte[] src = (byte[])dt.Rows[0]["reports"];
                    report.Load(src);
                }
                else
                {
                    DataTable mdt = new DataTable();
                    StringReader mstream = null;
                    XmlTextReader mreader = null;
                    mstream = new StringReader(main_data);
                    mreader = new XmlTextReader(mstream);
                    mreader.XmlResolver = null;
                    mdt.ReadXml(mreader);

                    DataTable bdt = new DataTable();
                    StringReader bstream = null;
                    XmlTextReader breader = null;
                    bstream = new StringReader(body_data);
                    breader = new XmlTextReader(bstream);
                    breader.XmlResolver = null;
                    bdt.ReadXml(breader);

                    // The template is loaded after the data only when the "reports" cell is
                    // non-empty; otherwise the report keeps its empty initial template.
                    byte[] src = new byte[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        if (!dt.Rows[0]["reports"].ToString().Equals(""))
                        {
                            src = (byte[])dt.Rows[0]["reports"];
                        }
                    }
                    // Bill type 235, or view 3 with no bill type, registers every table of the
                    // whole DataSet at once.
                    if (((IsView == 3 && _v.IsEmpty(BillType)) || _c.ToInt(BillType) == 235))
                    {
                        report.RegData(DsReports);
                    }
                    else if (IsView == 0 && string.IsNullOrEmpty(ParameterId))
                    {
                        // View 0 with no parameter id registers the main and body tables under the
                        // names sent in tabledata, plus a third table when third_name is given.
                        report.RegData(main_name, mdt);
                        report.RegData(body_name, bdt);
                        if (!string.IsNullOrEmpty(third_name))
                        {
                            DataTable dt3 = new DataTable();
                            StringReader s3stream = null;
                            XmlTextReader s3reader = null;
                            s3stream = new StringReader(third_data);
                            s3reader = new XmlTextReader(s3stream);
                            s3reader.XmlResolver = null;
                            dt3.ReadXml(s3reader);
                            report.RegData(third_name, dt3);
                        }
                    }
                    else
                    {
                        // Otherwise tables are numbered by position; with three tables they become
                        // Datatable_Report, Datatable_Report1 and Datatable_Report2. At least one
                        // table is required.
                        report.RegData("Datatable_Report", DsReports.Tables[0]);
                        for (int j = 1; j < DsReports.Tables.Count; j++)
                        {
                            report.RegData("Datatable_Report" + j, DsReports.Tables[j]);
                        }
                    }
                    if (src.Length > 0)
                    {
                        report.Load(src);
                    }
                }

                #region 报表引擎打印操作
                if (report != null)
                {
                    report.Render(ShowPrintDialog);
                    // The printer name is applied to the compiled report after rendering, and only
                    // when the column exists and holds a non-empty value.
                    if (dt != null && dt.Columns.Contains("printername") && dt.Rows.Count > 0)
                    {
                        if (_v.IsNotEmpty(printerName = _c.IfNull(dt.Rows[0]["printername"])))
                            report.CompiledReport.PrinterSettings.PrinterName = printerName;
                    }
                    if (!ShowPrintDialog)
                    {
                        // Silent path: it prints PrintNumber copies without a dialog and closes
                        // the form at once.
                        report.PrinterSettings.Copies = PrintNumber;
                        report.Print(false);
                        this.Close();
                        return;
                    }
                    stiViewerControl1.Report = report;

                    stiViewerControl1.FirstPage();
                    // Shows the print dialog. The flag is reset to "0" and is raised to "1" only
                    // after a confirmed dialog, "confirm" equal to 1, bill type "SS" and a
                    // successful UpdatePrintQty call.
                    stiViewerControl1.Report.Print();
                    DictionaryArgs["isPintNumber"] = "0";
                    if (report.CompiledReport.PrinterSettings.PrintDialogResult == DialogResult.OK)
                    {
                        if (_c.ToInt(GetDictionaryValue(DictionaryArgs, "confirm")) == 1)
                        {
                            if (_c.ToString(GetDictionaryValue(DictionaryArgs, "billtype")) == "SS")
                            {
                                ResponsePacket resultNew = new BLLPrint().UpdatePrintQty(_c.ToString(GetDictionaryValue(DictionaryArgs, "billtype")), _c.ToInt(GetDictionaryValue(DictionaryArgs, "id")), _c.ToInt(GetDictionaryValue(DictionaryArgs, "userid")), IsView);
                                if (resultNew.State == ResultState.Success)
                                {
                                    //打印确认成功
                                    DictionaryArgs["isPintNumber"] = "1";
                                }
                                Close();
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog(ex.Message, "PrintBill.PrintBill_Load", ex);
                Close();
                throw ex;
            }
        }

        #region Protected Methods

        protected void Showreport()
        {

            if (this.Report != null)
            {
                try
                {
                    // Renders the Report property, not the report field that BillPrint fills.
                    this.Report.Render(true);
                    this.stiViewerControl1.Report = this.Report;
                    this.stiViewerControl1.FirstPage();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        protected void Printreport()
        {
            if (this.Report != null)
            {
                try
                {

                    this.Report.Print();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion

        #region Private Methods

        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            if (this.Report != null)
            {
                // Invoke is needed because DoWork runs on a worker thread, and the viewer control
                // may only be touched on the UI thread.
                this.stiViewerControl1.Invoke(new MethodInvoker(this.Showreport));
            }

        }


        private void PrintBill_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                // Escape disposes the form directly, without printing.
                Dispose();
            }
        }
        #endregion

        private bool _ShowPrintDialog = false;


        private string _BillType;//单据

        private string _BillId;// ID

        private string _RdlcId;//模板ID

        private string _ModuleId;

        private string _Action;

        private string _ParamsIsEncrypted;// 是否加密

        private string _ParameterId;

        private int _IsView;

        private int _PrintNumber;

        private int _IsRdlcPrint;

        private string _dsReports;

        private string _dtReportStyles;
        
        private string _tabledata;

        private string _main_name;

        private string _body_name;

        private string _main_data;

        private string _body_data;

        private string _third_name;

        private string _third_data;

        private string _nuber;

        /// <summary>
        /// Returns an empty string for a missing key, so callers' parsing sees "" rather than a
        /// KeyNotFoundException; dic itself must not be null.
        /// </summary>
        public string GetDictionaryValue(Dictionary<string, string> dic, string key)
        {
            if (!dic.ContainsKey(key))
            {
                return string.Empty;
            }
            return dic[key];
        }

        private void PrintBill_Shown(object sender, EventArgs e)
        {
            // Once the report has been rendered, the dialog result is read from the compiled
            // report; otherwise it is read from the report's own printer settings. In both cases a
            // confirmed dialog closes the form.
            if (report.CompiledReport != null)
            {
                if (report.CompiledReport.PrinterSettings.PrintDialogResult == DialogResult.OK)
                {
                    Close();
                }
            }
            else
            {
                if (report.PrinterSettings.PrintDialogResult == DialogResult.OK)
                {
                    Close();
                }
            }
        }
    }
}
