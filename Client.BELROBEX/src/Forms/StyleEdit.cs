/*
 * Lets the user design a print template for a bill or query in an embedded Stimulsoft designer and
 * save it to the server. On load it applies the Chinese designer localization if that file exists
 * and decrypts BillType and BillId when ParamsIsEncrypted is "1". InitReport then fetches the
 * print data through BLLPrint, registers it as report data sources according to IsView and, when
 * editing, loads the stored template. Saving sends the serialized template through BLLBarCode, and
 * after a first successful add the form switches to edit mode with the returned id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Client.BELROBEX.BLL;
using Client.BELROBEX.Helpers;
using Zenberex.BelreMex.Contract.Data;
using Stimulsoft.Report;
using Stimulsoft.Base.Licenses;
using Stimulsoft.Base.Forms;
using XFrame.Util;
using System.Data.SqlClient;
using System.Data.OleDb;
using Stimulsoft.Report.Design;
using Stimulsoft.Base.Localization;
using System.IO;
using Client.BELROBEX.Forms.Common;

namespace Client.BELROBEX.Forms
{  
    public partial class StyleEdit : BaseForm
    {
        public StyleEdit(FrmArgs args)
            : base(args)
        {
            InitializeComponent();
        }
        public string Action { get; set; }
        public string BillName { get; set; }
        public string BillType { get; set; }
        public string BillId { get; set; }
        public string RdlcId { get; set; }
        //区分单据与查询单据标识，解决单据ddl获取冲突
        public string ParameterId { get; set; }

        public string ParamsIsEncrypted { get; set; }
        public string IsView { get; set; }
        #region 报表
        public void InitReport()
        {
            // Only add and edit modes build a report; any other Action leaves the designer empty.
            // ToLower makes the check ignore case.
            if (Action.ToLower() == "add" || Action.ToLower() == "edit")
            {
                // IsView chooses the fetch: 4 with a bill name uses the dictionary-based call, 3
                // uses GetPrintInfoByNew, and anything else, including 4 without a bill name, uses
                // GetPrintInfo with ParameterId.
                ResponsePacket packet = new ResponsePacket(ResultMark.no, "未执行查询");
                if (_c.ToInt(IsView) == 4 && !string.IsNullOrEmpty(BillName))
                {
                    packet = new BLLPrint().GetPrintInfoByNewMethods(new Dictionary<string, string> { { "FlagId", BillType }, { "billType", BillName }, { "isView", IsView }, { "id", BillId }, { "rdlcid", RdlcId } });
                }
                else
                {
                    if (_c.ToInt(IsView) == 3)
                    {
                        packet = new BLLPrint().GetPrintInfoByNew(BillType, Action, IsView, BillId,RdlcId);
                    }
                    else
                    {
                        packet = new BLLPrint().GetPrintInfo(BillType, BillId, RdlcId, string.Empty, IsView, ParameterId);
                    }
                    
                }
                
                // A State of zero or less means the fetch failed. Its message is shown and the
                // designer gets no report.
                if (packet.State <= 0)
                {
                    MessageBox.Show(packet.Message);
                    return;
                }

                StiReport report = new StiReport();
                // Data registration follows the same IsView split. Mode 0 registers the main and
                // body tables under names sent in the packet, and a third table only when
                // third_name is non-empty.
                if (_c.ToInt(IsView) == 0)
                {
                    DataTable dt = packet.GetResultItemValue("main_data") as DataTable; ;
                    DataTable dtbody = packet.GetResultItemValue("body_data") as DataTable;
                    report.RegData(_c.ToString(packet.GetResultItemValue("main_name")), dt);
                    report.RegData(_c.ToString(packet.GetResultItemValue("body_name")), dtbody);

                    if (!string.IsNullOrEmpty(packet.GetStringItemValue("third_name")))
                    {
                        report.RegData(_c.ToString(packet.GetResultItemValue("third_name")), packet.GetResultItemValue("third_data") as DataTable);
                    }
                }
                else if (_c.ToInt(IsView) == 3)
                {
                    DataSet ds = packet.GetResultItemValue("dsReport") as DataSet;
                    report.RegData(ds);
                }
                else if (_c.ToInt(IsView) == 4 && !string.IsNullOrEmpty(BillName))
                {
                    DataSet ds = packet.GetResultItemValue("dsReport") as DataSet;
                    // The first row of the Style table names the data sources for Table1, Table
                    // and Table2. Each named table is registered as a copy and then removed, so
                    // the final RegData(ds) only picks up unclaimed tables. For example, with
                    // Style, Table, Table1 and Table2, and headerdata and bodydata filled but
                    // childname empty, only Table2 is left for that bulk registration.
                    if (ds.Tables.Contains("Style"))
                    {
                        if (ds.Tables["Style"].Rows.Count > 0)
                        {
                            DataRow styleRow = ds.Tables["Style"].Rows[0];
                            if (!string.IsNullOrEmpty(_c.IfNull(styleRow["headerdata"])))
                            {
                                report.RegData(_c.IfNull(styleRow["headerdata"]), ds.Tables["Table1"].Copy());
                                ds.Tables.Remove("Table1");
                            }
                            if (!string.IsNullOrEmpty(_c.IfNull(styleRow["bodydata"])))
                            {
                                report.RegData(_c.IfNull(styleRow["bodydata"]), ds.Tables["Table"].Copy());
                                ds.Tables.Remove("Table");
                            }
                            if (!string.IsNullOrEmpty(_c.IfNull(styleRow["childname"])))
                            {
                                report.RegData(_c.IfNull(styleRow["childname"]), ds.Tables["Table2"].Copy());
                                ds.Tables.Remove("Table2");
                            }
                        }
                        // Style is removed even when it has no rows, so it never becomes a report
                        // data source.
                        ds.Tables.Remove("Style");
                    }

                    if (ds.Tables.Count > 0)
                    {
                        report.RegData(ds);
                    }
                }
                else
                {
                    // The first table is registered as Datatable_Report, and later tables get
                    // their index appended. Three tables give Datatable_Report, Datatable_Report1
                    // and Datatable_Report2.
                    DataSet ds = packet.GetResultItemValue("ds") as DataSet;
                    report.RegData("Datatable_Report", ds.Tables[0]);
                    //此处为了兼容其他应用端
                    for (int i = 1; i < ds.Tables.Count; i++)
                    {
                        report.RegData("Datatable_Report" + i, ds.Tables[i]);
                    }
                }
                #region 添加针对data传入数据源的样式编辑
                // In edit mode the stored template and its name come from the first report_style
                // row. The name box is locked, so a save keeps the existing name.
                if (Action.Equals("edit", StringComparison.CurrentCultureIgnoreCase))
                {
                    DataTable style = packet.GetResultItemValue("report_style") as DataTable;
                    textBox1.Text = _c.IfNull(style.Rows[0]["reportname"]);
                    textBox1.Enabled = false;
                    report.Load((byte[])style.Rows[0]["reports"]);
                }
                #endregion
                //注册其他系统的数据集
                if (packet.GetResultItemValue("currentSystem") != null)
                {
                    // currentSystem is registered in every IsView mode whenever the packet carries
                    // it.
                    report.RegData("currentSystem", packet.GetDataTableItemValue("currentSystem"));
                }
                report.Render(true);//修改导致打印样式字体变型的问题
                // btnSave_Click later serializes this same report object from the designer.
                stiDesignerControl1.Report = report;
            }
        }
        #endregion
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name stops the save before anything is sent.
            if (string.IsNullOrEmpty(textBox1.Text.Trim()))
            {
                MessageBox.Show("请输入名称！");
                return;
            }
            byte[] arrOutByte = stiDesignerControl1.Report.SaveToByteArray();
            // The template bytes go out with the current Action and RdlcId, so the same button
            // sends an add in add mode and an edit of the loaded style in edit mode.
            ResponsePacket packet = new BLLBarCode().PrintStyleOperation(Action, BillType, BillId, RdlcId, textBox1.Text, stiDesignerControl1.Report.ReportGuid, arrOutByte, 0, IsView.ToString());
            if (packet.State > 0)
            {
                if (Action.Equals("add", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The result carries the new id after a "1:" prefix; for example, "1:57" gives
                    // RdlcId "57". Switching Action to edit makes later saves go out as edits of
                    // that id instead of new adds. The message below is shown whether or not the
                    // save succeeded.
                    RdlcId = _c.IfNull(packet.GetResultItemValue("result")).Replace("1:", "").Trim();
                    Action = "edit";
                }


            }
            MessageBox.Show(packet.Message);
        }

        private void SaveDataFile(byte[] fileData)
        {
            // An empty array writes nothing. The file name comes from BillType and RdlcId:
            // BillType SO and RdlcId 12 give ReportStyle\SO-12.mrt under the startup folder, and
            // the folder is created if missing.
            if (fileData.Length > 0)
            {

                string filename = string.Format("{0}-{1}.mrt", BillType.Trim(), RdlcId.Trim());
                string savePath = Application.StartupPath + "\\ReportStyle\\" + filename;
                if (!System.IO.Directory.Exists(Application.StartupPath + "\\ReportStyle\\"))
                {
                    System.IO.Directory.CreateDirectory(Application.StartupPath + "\\ReportStyle\\");
                }

                System.IO.MemoryStream ms = new System.IO.MemoryStream(fileData);
                // Create truncates an existing file, so a shorter template leaves no old tail bytes.
                System.IO.FileStream fop = new System.IO.FileStream(savePath, System.IO.FileMode.Create);
                ms.WriteTo(fop);
                ms.Close();
                fop.Close();
                ms = null;
                fop = null;
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(savePath);
                // The creation time is set after writing, so an overwritten file shows the time of
                // this save and not the time it was first created.
                fileinfo.CreationTime = DateTime.Now;
            }
        }

        private void StyleEdit_Load(object sender, EventArgs e)
        {

            //新增报表语言包归类
            string xmlFileName = FrmHelper.CurrAppStartupPath + "Localization/zh-CHS.xml";//读xml路径  
            // If the localization file is missing, this step is skipped and the designer keeps its
            // default language.
            if (File.Exists(xmlFileName))
            {
                //加载语言包
                StiLocalization.Load(xmlFileName);
            }
            
            //增加对id进行解密
            if ("1".Equals(ParamsIsEncrypted))
            {
                // A decryption failure is logged and shown, but loading goes on to InitReport with
                // BillType and BillId as they stood when the failure happened.
                try
                {
                    Security security = new Security();
                    if (!string.IsNullOrEmpty(BillType))
                    {
                        BillType = security.DecryptQueryString(BillType);
                    }
                    if (!string.IsNullOrEmpty(BillId))
                    {
                        BillId = security.DecryptQueryString(BillId);
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteServerLog(ex.Message, "StyleEdit.StyleEdit_Load", ex);
                    MessageBox.Show(ex.Message);
                }
            }

            InitReport();


        }
    }
}
