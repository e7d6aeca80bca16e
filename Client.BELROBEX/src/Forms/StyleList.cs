/*
 * Loads the print styles for one bill type through BLLBarCode, flattens them into a locally built
 * table shown in the grid, and lets the user add, edit, rename, copy, delete, print, set as
 * default, assign printers to, or change picture sharing for the selected style. The constructor
 * turns the form arguments into BillType, BillId, PrintFlag, ParameterId and IsView, which every
 * later server call and child dialog reuses. On load the token is checked before Bindata fills the
 * grid. Each button handler reads the chosen row by cell position (0 id, 1 name, 2 default flag, 3
 * category), which only holds because Bindata adds those four columns first. After a successful
 * operation most handlers call Bindata again; delete instead removes the row locally.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Client.BELROBEX.Forms.Common;
using Client.BELROBEX.BLL;
using XFrame.Util;
using Zenberex.BelreMex.Contract.Data;

namespace Client.BELROBEX.Forms
{
    /// <summary>
    /// 样式列表
    /// </summary>
    public partial class StyleList : BaseForm
    {
        /// <summary>
        /// Reads the flagid, orderid and isencrypt arguments, then settles the view mode. Later
        /// steps can overwrite BillType and BillId, so their final values depend on printflag,
        /// isview, isencrypt and moduleid together.
        /// </summary>
        public StyleList(FrmArgs args)
            : base(args)
        {
            InitializeComponent();
            BillType = args.GetKeyValue("flagid");
            BillId = args.GetKeyValue("orderid");
            ParamsIsEncrypted = args.GetKeyValue("isencrypt");

            // Normal list mode by default; the two checks below may replace it.
            IsView = "0";
            
            // Print-flag mode needs more than seven arguments and a printflag key. For example,
            // eight keys including printflag give IsView "1".
            if (args.KeyValues.Count > 7 && args.KeyValues.ContainsKey("printflag"))
            {
                IsView = "1";
                PrintFlag = _c.IfNull(args.GetKeyValue("printflag"));
                ParameterId = _c.IfNull(args.GetKeyValue("parameterid"));
                // Without a parameter id the user gets a message and the form is closed during
                // construction, so the fields below it stay unset.
                if (string.IsNullOrEmpty(ParameterId))
                {
                    MessageBox.Show("请先查询！");
                    this.Close();
                    return;
                }
            }
            // An explicit isview argument wins over the "1" set just above, whatever its value.
            if (args.KeyValues.ContainsKey("isview"))
            {
                IsView = args.GetKeyValue("isview");
            }

            //对URL传值参数解密
            if (!string.IsNullOrEmpty(ParamsIsEncrypted) && "1".Equals(ParamsIsEncrypted))
            {
                // A decryption failure is only shown to the user. Because the two calls run in
                // order, BillType may already be decrypted when BillId fails, and the failing
                // value keeps its encrypted text.
                try
                {
                    Common.Security sec = new Common.Security();
                    if (!string.IsNullOrEmpty(BillType))
                    {
                        BillType = sec.DecryptQueryString(BillType);
                    }
                    if (!string.IsNullOrEmpty(BillId))
                    {
                        BillId = sec.DecryptQueryString(BillId);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            // View mode 3 runs after decryption: BillId becomes the parameter id as passed, and
            // BillType the "moduleid" argument, or "flagid" as decrypted above, which wins when
            // both keys are present.
            if (_c.ToInt(IsView) == 3)
            {
                string flagType = BillType;
                BillId = ParameterId = _c.IfNull(args.GetKeyValue("parameterid"));
                if (!string.IsNullOrWhiteSpace(args.GetKeyValue("moduleid")))
                {
                    BillType = args.GetKeyValue("moduleid");
                }
                if (!string.IsNullOrWhiteSpace(args.GetKeyValue("flagid")))
                {
                    BillType = flagType;
                }
            }
        }

        #region 属性

        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType { get; set; }
        /// <summary>
        /// 单据id
        /// </summary>
        string BillId { get; set; }
        /// <summary>
        /// 参数是否进行了加密
        /// </summary>
        string ParamsIsEncrypted { get; set; }
        /// <summary>
        /// 打印标识
        /// </summary>
        string PrintFlag { get; set; }
        /// <summary>
        /// 参数Id
        /// </summary>
        string ParameterId { get; set; }
        /// <summary>
        /// 预览状态 1为预览
        /// </summary>
        string IsView { get; set; }

        /// <summary>
        /// 集合 是否有打印机中文名称列
        /// </summary>
        public bool HasPrinterNameColumn { get; private set; }

        #endregion
        
        /// <summary>
        /// 绑定数据
        /// </summary>
        public void Bindata()
        {
            // An empty PrintFlag is sent as "3", so the list loads even when the form was opened
            // without printflag.
            ResponsePacket rp = new BLLBarCode().GetPrintStyles(IsView, BillType, string.IsNullOrEmpty(PrintFlag) ? "3" : PrintFlag);
            DataTable dt = new DataTable();
            // These four columns must stay first and in this order: every button handler reads
            // cells 0 to 3 by position as id, name, default flag and category.
            dt.Columns.Add(new DataColumn("编号", typeof(int)));
            dt.Columns.Add(new DataColumn("报表样式", typeof(string)));
            dt.Columns.Add(new DataColumn("是否默认样式", typeof(string)));

            dt.Columns.Add(new DataColumn("样式类别", typeof(string)));
            DataTable dtlist;
            // Reset on every load so the handlers never look for a 默认打印机 column that the current
            // table lacks.
            HasPrinterNameColumn = false;
            // A positive State counts as success here. A failed call or a result without a "table"
            // DataTable falls to the message branch, and the grid keeps its old rows.
            if (rp.State > 0 && (dtlist=rp.GetResultItemValue("table") as DataTable) != null)
            {
                HasPrinterNameColumn = dtlist.Columns.Contains("printername");
                DataTable tempDt=null;
                if (!HasPrinterNameColumn)
                {
                    // ToTable with distinct set to true keeps one row per unique combination of
                    // the listed columns. Source rows that differ only in other columns collapse
                    // into a single grid row.
                    tempDt = dtlist.DefaultView.ToTable(true, new string[] { "reportid", "reportname", "isdefalutname", "rentid", "remarks", "REMOTEMAC", "ispicsharename" });
                }
                else
                {
                    tempDt = dtlist.DefaultView.ToTable(true, new string[] { "reportid", "reportname", "isdefalutname", "rentid", "remarks", "printername", "REMOTEMAC", "ispicsharename" });
                    // Added only when the source has printername. It sits after the first four
                    // columns, so the positional reads in the handlers are unaffected.
                    dt.Columns.Add(new DataColumn("默认打印机", typeof(string)));
                }
                // These three columns exist whenever a table was loaded. That is why btnPrintset
                // can read 远程打印机 without checking HasPrinterNameColumn.
                dt.Columns.Add(new DataColumn("图片分享", typeof(string)));
                dt.Columns.Add(new DataColumn("远程打印机", typeof(string)));
                dt.Columns.Add(new DataColumn("备注", typeof(string)));
                foreach (DataRow dr in tempDt.Rows)
                {
                    DataRow newRow = dt.NewRow();
                    // The category text is what later blocks delete, edit, rename and printer
                    // setup. For example, rentid "-1" gives 系统样式, while rentid "25" gives 私有样式.
                    if (_c.IfNull(dr["rentid"]) != "-1")
                    {
                        newRow["样式类别"] = "私有样式";
                    }
                    else
                    {
                        newRow["样式类别"] = "系统样式";
                    }
                    newRow["编号"] = _c.ToInt(dr["reportid"]);
                    newRow["报表样式"] = _c.IfNull(dr["reportname"]);
                    newRow["是否默认样式"] = _c.IfNull(dr["isdefalutname"]);
                    newRow["远程打印机"] = _c.IfNull(dr["REMOTEMAC"]);
                    newRow["图片分享"] = _c.IfNull(dr["ispicsharename"]);
                    newRow["备注"] = _c.IfNull(dr["remarks"]);
                    if (HasPrinterNameColumn)
                    {
                        newRow["默认打印机"] = _c.IfNull(dr["printername"]);
                    }
                    dt.Rows.Add(newRow);
                }
                // Replacing the DataSource drops any earlier selection, so handlers fall back to
                // the current cell the grid picks.
                dGridView.DataSource = dt;

            }
            else
            {
                MessageBox.Show(rp.Message.Trim());
            }
        }

        /// <summary>
        /// Deletes the selected private style on the server and, on success, removes its row from
        /// the grid without reloading.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Either a fully selected row or a current cell is accepted. When both exist, the
            // selected row below takes precedence.
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            string reportid = string.Empty;
            string ownertype = string.Empty;
            int currentindex = 0;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();
                // The row index is kept so the same row can be removed after the server call.
                currentindex = dGridView.CurrentCell.OwningRow.Index;
            }
            else
            {
                reportid = _c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();
                currentindex = dGridView.SelectedRows[0].Index;
            }

            // System styles are refused by matching the category text that Bindata wrote into cell
            // 3.
            if (!string.IsNullOrEmpty(ownertype) && ownertype.Equals("系统样式", StringComparison.CurrentCultureIgnoreCase))
            {
                MessageBox.Show("系统样式不允许删除！");
                return;
            }

            ResponsePacket rp = new BLLBarCode().PrintStyleOperation("delete", BillType, "", reportid, "", "", null, 0, "");

            if (rp.State > 0)
            {
                // The row is removed locally at the index captured before the call, instead of
                // reloading the whole list.
                dGridView.Rows.RemoveAt(currentindex);
            }
            // Shown on both success and failure, so the server's message is the only feedback
            // either way.
            MessageBox.Show(rp.Message);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            Bindata();
        }

        /// <summary>
        /// Opens StyleEdit in add mode with an empty RdlcId. The list is reloaded after the dialog
        /// closes, whatever its result.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            StyleEdit styleEdit = new StyleEdit(CurrentFrmArgs);
            styleEdit.BillId = BillId;
            styleEdit.BillType = BillType;
            styleEdit.RdlcId = string.Empty;
            styleEdit.IsView = IsView;
            styleEdit.ParameterId = ParameterId;
            // The billtype argument, if present, becomes the bill name shown by the edit dialog.
            if (CurrentFrmArgs.KeyValues.ContainsKey("billtype"))
            {
                styleEdit.BillName = CurrentFrmArgs.GetKeyValue("billtype");
            }
            styleEdit.Action = "add";
            styleEdit.ShowDialog();
            styleEdit.Dispose();
            Bindata();
        }

        /// <summary>
        /// Opens StyleEdit for the selected private style, then reloads the list once the dialog
        /// closes.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            string reportid = string.Empty;
            string ownertype = string.Empty;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();
            }
            else
            {
                reportid = _c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();
            }
            
            // A row whose id cell is empty or only spaces is rejected before any dialog opens.
            if (string.IsNullOrEmpty(reportid.Trim()))
            {
                MessageBox.Show("编号不存在！");
                return;
            }

            if (!string.IsNullOrEmpty(ownertype) && ownertype.Equals("系统样式", StringComparison.CurrentCultureIgnoreCase))
            {
                MessageBox.Show("系统样式不允许编辑修改！");
                return;
            }
            StyleEdit styleEdit = new StyleEdit(CurrentFrmArgs);
            styleEdit.BillId = BillId;
            styleEdit.BillType = BillType;
            styleEdit.IsView = IsView;
            styleEdit.RdlcId = reportid.Trim();
            styleEdit.ParameterId = ParameterId;
            // BillType and BillId handed to the dialog are the values the constructor left after
            // any decryption, so they are marked as not encrypted.
            styleEdit.ParamsIsEncrypted = "0";
            if (CurrentFrmArgs.KeyValues.ContainsKey("billtype"))
            {
                styleEdit.BillName = CurrentFrmArgs.GetKeyValue("billtype");
            }
            styleEdit.Action = "edit";
            styleEdit.ShowDialog();
            styleEdit.Dispose();
            Bindata();
        }

        /// <summary>
        /// Renames a private style and updates its default printer through the StyleName dialog,
        /// keeping the style's default flag as it was.
        /// </summary>
        private void btnEditName_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            string reportid = string.Empty;
            string ownertype = string.Empty;
            string reportname = string.Empty;
            string reportdefault = string.Empty;
            string printername = string.Empty;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                reportname = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
                reportdefault = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[2].Value);
                ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();
                // The printer name is read from the bound DataRowView by column name, because
                // 默认打印机 exists only when the server table had printername.
                if (HasPrinterNameColumn)
                {
                    printername = _c.IfNull((dGridView.CurrentCell.OwningRow.DataBoundItem as DataRowView)["默认打印机"]);
                }
            }
            else
            {
                reportid = _c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                reportname = _c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
                reportdefault = _c.IfNull(dGridView.SelectedRows[0].Cells[2].Value);
                ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();
                if (HasPrinterNameColumn)
                {
                    printername = _c.IfNull((dGridView.SelectedRows[0].DataBoundItem as DataRowView)["默认打印机"]);
                }
            }

            if (string.IsNullOrEmpty(reportid.Trim()))
            {
                MessageBox.Show("编号不存在！");
                return;
            }
            if (!string.IsNullOrEmpty(ownertype) && ownertype.Equals("系统样式", StringComparison.CurrentCultureIgnoreCase))
            { 
                MessageBox.Show("系统样式不允许编辑！");
                return;
            }

            StyleName frm = new StyleName();
            frm.ReportName = reportname.Trim();
            frm.PrinterName = printername;
            frm.ShowDialog();
            if (frm.DialogResult == DialogResult.OK)
            {
                // Single quotes are stripped from the new name before it is sent; for example,
                // O'Neil becomes ONeil.
                string ReportName = frm.ReportName.Replace("'", "");
                string printer = frm.PrinterName;
                frm.Close();
                frm.Dispose();


                // The current default flag is sent along so the rename keeps it: the text "是"
                // gives 1, anything else 0. The printer name goes in the third argument.
                ResponsePacket rp = new BLLBarCode().PrintStyleOperation("rename", BillType, printer, reportid, ReportName, "", null, reportdefault.Equals("是", StringComparison.CurrentCultureIgnoreCase) ? 1 : 0, "");

                if (rp.State > 0)
                {
                    // Reloaded only on success; a failed rename shows no message.
                    Bindata();
                }
            }
            frm.Dispose();
        }

        /// <summary>
        /// Marks the selected style as default for this bill. There is no category check, so system
        /// styles can be made default too.
        /// </summary>
        private void btnDefault_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            string reportid = string.Empty;
            string reportname = string.Empty;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                reportname = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
            }
            else
            {
                reportid = _c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                reportname = _c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
            }
            if (string.IsNullOrEmpty(reportid.Trim()))
            {
                MessageBox.Show("编号不存在！");
                return;
            }

            // Sends BillId together with flag 1. The grid shows the new default only after the
            // reload below.
            ResponsePacket rp = new BLLBarCode().PrintStyleOperation("setdefault", BillType, BillId, reportid, reportname, "", null, 1, "");

            if (rp.State > 0)
            {
                Bindata();
            }

        }

        /// <summary>
        /// Asks the server to copy the selected style, system or private, into a new style, then
        /// reloads to show the copy.
        /// </summary>
        private void btnCopyAdd_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            string reportid = string.Empty;
            string reportname = string.Empty;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                reportname = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
            }
            else
            {
                reportid = _c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                reportname = _c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
            }

            if (string.IsNullOrEmpty(reportid.Trim()))
            {
                MessageBox.Show("编号不存在！");
                return;
            }

            ResponsePacket rp = new BLLBarCode().PrintStyleOperation("copyadd", BillType, BillId, reportid, reportname, "", null, 0, "");
            if (rp.State > 0)
            {
                Bindata();
            }
        }
        /// <summary>
        /// Opens PrintBill for the selected style with the print dialog enabled and the current
        /// view mode and parameter id.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            string reportid = string.Empty;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
            }
            else
            {
                reportid = _c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
            }

            if (string.IsNullOrEmpty(reportid.Trim()))
            {
                MessageBox.Show("编号不存在！");
                return;
            }
            // PrintBill receives the chosen style through the rdlcid key of CurrentFrmArgs, not
            // through a property.
            CurrentFrmArgs.KeyValues["rdlcid"] = reportid;
            
            PrintBill frm = new PrintBill(CurrentFrmArgs);
            frm.ShowPrintDialog = true;
            //预览
            frm.IsView = IsView;
            frm.ParameterId = ParameterId;

            frm.ShowDialog();
            frm.Dispose();
        }
     
        /// <summary>
        /// The token check runs before any data is loaded. A result of 0 closes the form without
        /// calling Bindata.
        /// </summary>
        private void StyleList_Load(object sender, EventArgs e)
        {
            if (new BLLBarCode().CheckUserByToken(CurrentFrmArgs) == 0)
            {
                MessageBox.Show("验证失败，请重试？");
                this.Close();
                return;
            }
            Bindata();
        }

        private void StyleList_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The form disposes itself once it is closed, so it cannot be shown again after
            // closing.
            this.Dispose();
        }

        /// <summary>
        /// Sets the default and remote printers of a private style through FrmPrintSet and saves
        /// them with RemoteMacSet.
        /// </summary>
        private void btnPrintset_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            // Here the id is parsed as a number. An empty or non-numeric cell becomes 0 and fails
            // the check below, instead of the string check the other handlers use.
            int reportid = 0;
            string ownertype = string.Empty;
            string reportname = string.Empty;
            string reportdefault = string.Empty;
            string printdefault = string.Empty;
            string printremote = string.Empty;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.ToInt(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                reportname = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
                reportdefault = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[2].Value);
                ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();
                if (HasPrinterNameColumn)
                {
                    printdefault = _c.IfNull((dGridView.CurrentCell.OwningRow.DataBoundItem as DataRowView)["默认打印机"]);
                }
                // Read without checking HasPrinterNameColumn, since Bindata adds 远程打印机 whenever a
                // table was loaded.
                printremote = _c.IfNull((dGridView.CurrentCell.OwningRow.DataBoundItem as DataRowView)["远程打印机"]);
            }
            else
            {
                reportid = _c.ToInt(dGridView.SelectedRows[0].Cells[0].Value);
                reportname = _c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
                reportdefault = _c.IfNull(dGridView.SelectedRows[0].Cells[2].Value);
                ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();
                if (HasPrinterNameColumn)
                {
                    printdefault = _c.IfNull((dGridView.SelectedRows[0].DataBoundItem as DataRowView)["默认打印机"]);
                }
                printremote = _c.IfNull((dGridView.SelectedRows[0].DataBoundItem as DataRowView)["远程打印机"]);
            }

            if (!(reportid > 0))
            {
                MessageBox.Show("编号不存在！");
                return;
            }

            if (!string.IsNullOrEmpty(ownertype) && ownertype.Equals("系统样式", StringComparison.CurrentCultureIgnoreCase))
            {
                MessageBox.Show("系统样式不允许编辑！");
                return;
            }
            FrmPrintSet frm = new FrmPrintSet();
            frm.PrintDefault = printdefault;
            frm.PrintRemote = printremote;
            frm.Owner = this;
            frm.ShowDialog();
            if (frm.DialogResult == DialogResult.OK)
            {
                // Quotes are stripped from both printer names before they are sent, the same way
                // the rename handler strips them.
                string printerdef = frm.PrintDefault.Replace("'", "");
                string printerremo = frm.PrintRemote.Replace("'", "");
                frm.Close();
                frm.Dispose();

                // Saved by numeric id. On failure nothing is reloaded and no message is shown.
                ResponsePacket rp = new BLLBarCode().RemoteMacSet(reportid, printerdef, printerremo);

                if (rp.State > 0)
                {
                    Bindata();
                }
                
            }
            frm.Dispose();
        }


        /// <summary>
        /// Asks the server to change the picture-share setting of the selected style. This applies
        /// to system styles too, since the category is not checked.
        /// </summary>
        private void btnPicture_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
                return;
            }
            int reportid = 0;
            string ownertype = string.Empty;
            string reportname = string.Empty;
            string reportdefault = string.Empty;
            string printdefault = string.Empty;
            string printremote = string.Empty;
            if (dGridView.SelectedRows.Count == 0)
            {
                reportid = _c.ToInt(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                reportname = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
                reportdefault = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[2].Value);
                ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();
                if (HasPrinterNameColumn)
                {
                    printdefault = _c.IfNull((dGridView.CurrentCell.OwningRow.DataBoundItem as DataRowView)["默认打印机"]);
                    printremote = _c.IfNull((dGridView.CurrentCell.OwningRow.DataBoundItem as DataRowView)["远程打印机"]);
                }
            }
            else
            {
                reportid = _c.ToInt(dGridView.SelectedRows[0].Cells[0].Value);
                reportname = _c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
                reportdefault = _c.IfNull(dGridView.SelectedRows[0].Cells[2].Value);
                ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();
                if (HasPrinterNameColumn)
                {
                    printdefault = _c.IfNull((dGridView.SelectedRows[0].DataBoundItem as DataRowView)["默认打印机"]);
                    printremote = _c.IfNull((dGridView.SelectedRows[0].DataBoundItem as DataRowView)["远程打印机"]);
                }
            }

            // Only the parsed id is sent; a value of 0 or less means the id cell was empty or not
            // a number.
            if (!(reportid > 0))
            {
                MessageBox.Show("编号不存在！");
                return;
            }

            ResponsePacket rp = new BLLBarCode().EditStylePictureDefault(reportid);

            if (rp.State > 0)
            {
                // Reloading refreshes the 图片分享 column. A failure shows the server's message
                // instead.
                Bindata();
            }
            else
            {
                MessageBox.Show(rp.Message);
            }

        }
    }
}
