/*
 * Shows the print report styles for one bill type in a grid and lets the user print with, add,
 * edit, rename, copy, delete or set as default a style. The constructor reads the form arguments
 * into BillType, BillId, IsView, PrintFlag and ParameterId, decrypting the type and id when
 * isencrypt is "1". Those values are then passed to the BLLBarCode calls and to the StyleEdit and
 * PrintBill dialogs. On Load the user token is checked before Bindata fills the grid. Each action
 * handler reads the chosen row by column position, calls the server and, on success, rebinds or
 * updates the grid.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Client.BELROBEX.BLL;
using Zenberex.BelreMex.Contract.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XFrame.Util;
using Client.BELROBEX.Forms.Common;

namespace Client.BELROBEX.Forms
{
    public partial class BrowserStyleList : BaseForm
    {
        private string BillType { get; set; }
        private string BillId { get; set; }
        /// <summary>
        /// "1" means flagid and orderid arrive encrypted; the constructor then decrypts BillType
        /// and BillId with Security.DecryptQueryString.
        /// </summary>
        private string ParamsIsEncrypted { get; set; }
        private string PrintFlag { get; set; }
        private string ParameterId { get; set; }
        /// <summary>
        /// Mode string handed to the server and child forms: it starts as "0", becomes "1" when a
        /// print flag is supplied, and can be overridden by an explicit isview argument; the value
        /// 3 triggers the id remapping at the end of the constructor.
        /// </summary>
        private string IsView { get; set; }

        /// <summary>
        /// Set by Bindata when the source table has a printername column; the rename handler uses
        /// it to know whether the grid row carries the extra 默认打印机 column.
        /// </summary>
        public bool HasPrinterNameColumn { get; private set; }

        /// <summary>
        /// XML text of the style table, taken from the "rdlcstyle" entry of the tabledata argument
        /// and parsed with DataTable.ReadXml on every Bindata call.
        /// </summary>
        public string rdlcstyle { get; set; }

        /// <summary>
        /// False until the first Bindata call; from then on Bindata replaces the parsed rdlcstyle
        /// table with one fetched from the server.
        /// </summary>
        private bool IsBound { get; set; }


        public BrowserStyleList(FrmArgs args)
            : base(args)
        {
            InitializeComponent();
            BillType = args.GetKeyValue("flagid");
            BillId = args.GetKeyValue("orderid");
            ParamsIsEncrypted = args.GetKeyValue("isencrypt");
            IsView = "0";
            // tabledata is parsed as JSON and each entry's Key is read; only the entry keyed
            // "rdlcstyle" is kept, and if none exists rdlcstyle stays unset.
            var tabledata = XFrame.Util._c.IfNull(args.GetKeyValue("tabledata"));

            var tablejson = JToken.Parse(tabledata);
            foreach (JToken entry in tablejson)
            {
                var column = entry.Value<string>("Key");
                switch (column)
                {
                    case "rdlcstyle":
                        this.rdlcstyle = entry.Value<string>("Value");
                        break;
                    default:
                        break;
                }
            }


            // Print mode needs more than seven arguments and a printflag key; in that mode a
            // parameterid is required.
            if (args.KeyValues.Count > 7 && args.KeyValues.ContainsKey("printflag"))
            {
                IsView = "1";

                PrintFlag = XFrame.Util._c.IfNull(args.GetKeyValue("printflag"));
                ParameterId = XFrame.Util._c.IfNull(args.GetKeyValue("parameterid"));

                // Without a parameterid the form shows a message, closes and returns at once, so
                // the isview override, the decryption and the mode 3 remapping below are all
                // skipped.
                if (string.IsNullOrEmpty(ParameterId))
                {
                    MessageBox.Show("请先查询！");
                    Close();
                    return;
                }
            }

            // An explicit isview argument wins over the "0" or "1" chosen above.
            if (args.KeyValues.ContainsKey("isview"))
            {
                IsView = args.GetKeyValue("isview");
            }


            // Decryption runs before the mode 3 block, so flagType there holds the decrypted type.
            // If a decrypt throws, only the message is shown; a value already decrypted keeps its
            // new text and the other keeps its raw text.
            if (!string.IsNullOrEmpty(ParamsIsEncrypted) && "1".Equals(ParamsIsEncrypted))
            {
                try
                {
                    var s = new Security();
                    if (!string.IsNullOrEmpty(BillType))
                    {
                        BillType = s.DecryptQueryString(BillType);
                    }

                    if (!string.IsNullOrEmpty(BillId))
                    {
                        BillId = s.DecryptQueryString(BillId);
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            }

            // In view mode 3 the id comes from parameterid, and flagid (as decrypted above), read
            // after moduleid, wins when both are present.
            if (XFrame.Util._c.ToInt(IsView) == 3)
            {
                string flagType = BillType;
                BillId = ParameterId = XFrame.Util._c.IfNull(args.GetKeyValue("parameterid"));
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

        /// <summary>
        /// Rebuilds the grid source from either the passed XML (first call) or the server (later
        /// calls). Source rows are reduced to distinct combinations of the listed columns, then
        /// mapped into a new table whose column order the action handlers depend on. When the
        /// source is null or empty, only a message is shown and the grid keeps its previous
        /// DataSource.
        /// </summary>
        public void Bindata()
        {
            StringReader reader = null;
            XmlTextReader xmlReader = null;
            var dt = new DataTable();

            // rdlcstyle must hold a readable table here on every call, since it is parsed even
            // when the server result replaces it.
            reader = new StringReader(rdlcstyle);
            xmlReader = new XmlTextReader(reader);
            dt.ReadXml(xmlReader);
            // 页面传来的 rdlcstyle 只用于首次显示；之后的刷新(增删改后)从服务端重取样式列表
            if (IsBound)
            {
                // An empty PrintFlag is sent as "3". The "table" item is cast with as, so a
                // missing or non-table result becomes null and leads to the 暂无数据 message.
                dt = new BLLBarCode().GetPrintStyles(IsView, BillType, string.IsNullOrEmpty(PrintFlag) ? "3" : PrintFlag).GetResultItemValue("table") as DataTable;
            }
            // Set even when no rows came back, so every later refresh goes to the server.
            IsBound = true;
            var destDt = new DataTable();
            // The handlers read Cells[0] as the style id, Cells[1] as its name, Cells[2] as the
            // default flag and Cells[3] as the category, so this column order must be kept.
            destDt.Columns.Add(new DataColumn("编号", Type.GetType("System.Int32")));
            destDt.Columns.Add(new DataColumn("报表样式", Type.GetType("System.String")));
            destDt.Columns.Add(new DataColumn("是否默认样式", Type.GetType("System.String")));
            destDt.Columns.Add(new DataColumn("样式类别", Type.GetType("System.String")));
            destDt.Columns.Add(new DataColumn("备注", Type.GetType("System.String")));

            // 增加绑定默认打印机名称列
            this.HasPrinterNameColumn = false;


            // HasPrinterNameColumn was reset just above, so an empty result leaves it false even
            // when the previous bind had the printer column.
            if (dt != null && dt.Rows.Count > 0)
            {
                // 增加绑定默认打印机名称列
                this.HasPrinterNameColumn = dt.Columns.Contains("printername");

                DataTable viewtable = null;
                if (!this.HasPrinterNameColumn)
                {
                    // ToTable(true, ...) keeps only distinct rows over these columns, so two
                    // source rows that differ only in other columns appear once. The source must
                    // contain every listed column, spelled as here.
                    viewtable = dt.DefaultView.ToTable(true, "reportid", "reportname", "isdefalutname", "rentid", "remarks");
                }
                else
                {
                    viewtable = dt.DefaultView.ToTable(true, "reportid", "reportname", "isdefalutname", "rentid", "remarks", "printername");
                    destDt.Columns.Add(new DataColumn("默认打印机", Type.GetType("System.String")));
                }
                foreach (DataRow row in viewtable.Rows)
                {
                    DataRow dr = destDt.NewRow();

                    // A rentid of "-1" marks a system style; any other value, including an empty
                    // one, is shown as private. For example rentid -1 gives 系统样式 and rentid 12
                    // gives 私有样式.
                    if (_c.IfNull(row["rentid"]) != "-1")
                    {
                        dr["样式类别"] = "私有样式";
                    }
                    else
                    {
                        dr["样式类别"] = "系统样式";
                    }
                    dr["编号"] = _c.ToInt(row["reportid"]);
                    dr["报表样式"] = _c.IfNull(row["reportname"]);
                    dr["是否默认样式"] = _c.IfNull(row["isdefalutname"]);
                    dr["备注"] = _c.IfNull(row["remarks"]);

                    if (HasPrinterNameColumn)
                    {
                        dr["默认打印机"] = _c.IfNull(row["printername"]);
                    }

                    destDt.Rows.Add(dr);
                }
                // The new table replaces the grid source only when the source had rows.
                this.dGridView.DataSource = destDt;
            }
            else
            {
                MessageBox.Show("暂无数据！");
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Deletes the chosen style on the server and, on success, removes its grid row without
        /// rebinding; the server's message is shown whether or not the delete succeeded.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            // A full row selection is preferred; otherwise the row of the current cell is used.
            // The same fallback appears in every row-based handler below.
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
            }
            else
            {
                string code = "";
                string ownertype = string.Empty;
                int rindex = 0;

                if (dGridView.SelectedRows.Count == 0)
                {
                    code = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                    ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();

                    // The row index is remembered so the same grid row can be removed after the
                    // server call.
                    rindex = dGridView.CurrentCell.OwningRow.Index;
                }
                else
                {
                    code = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                    ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();
                    rindex = dGridView.SelectedRows[0].Index;
                }
                // The category text compared here is the one Bindata wrote into column 3, so
                // system styles are refused before any server call.
                if (!string.IsNullOrEmpty(ownertype))
                {
                    if (ownertype.Equals("系统样式", StringComparison.CurrentCultureIgnoreCase))
                    {
                        MessageBox.Show("系统样式不允许删除！");
                        return;
                    }
                }

                var bll = new BLLBarCode();
                ResponsePacket result = bll.PrintStyleOperation("delete", BillType, "", code, "", "", null, 0, "");
                // A State above zero is treated as success.
                if (result.State > 0)
                {
                    dGridView.Rows.RemoveAt(rindex);
                }
                MessageBox.Show(result.Message);
            }

        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            Bindata();
        }

        /// <summary>
        /// Opens StyleEdit in add mode with an empty RdlcId, then rebinds from the server after the
        /// dialog closes, whatever the dialog's result.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            StyleEdit frmEdit = new StyleEdit(this.CurrentFrmArgs);
            frmEdit.BillId = BillId;
            frmEdit.BillType = BillType;
            frmEdit.RdlcId = string.Empty;
            frmEdit.IsView = IsView;
            frmEdit.ParameterId = ParameterId;
            // The optional billtype argument is passed on as the dialog's BillName.
            if (CurrentFrmArgs.KeyValues.ContainsKey("billtype"))
            {
                frmEdit.BillName = CurrentFrmArgs.GetKeyValue("billtype");
            }
            frmEdit.Action = "add";
            frmEdit.ShowDialog();
            frmEdit.Dispose();
            Bindata();
        }

        /// <summary>
        /// Opens StyleEdit in edit mode for the chosen style; an empty id or a system style stops
        /// before the dialog opens, and the grid is rebound from the server once it closes.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
            }
            else
            {
                string code = string.Empty;
                string ownertype = string.Empty;

                if (dGridView.SelectedRows.Count == 0)
                {
                    code = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                    ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();
                }
                else
                {
                    code = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                    ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();
                }
                if (string.IsNullOrEmpty(code.Trim()))
                {
                    MessageBox.Show("编号不存在！");
                }
                else if (!string.IsNullOrEmpty(ownertype) && ownertype.Equals("系统样式", StringComparison.CurrentCultureIgnoreCase))
                {
                    MessageBox.Show("系统样式不允许编辑修改！");
                }
                else
                {
                    StyleEdit frmEdit = new StyleEdit(this.CurrentFrmArgs);
                    frmEdit.BillId = BillId;
                    frmEdit.BillType = BillType;
                    frmEdit.IsView = IsView;
                    frmEdit.RdlcId = code.Trim();
                    frmEdit.ParameterId = ParameterId;
                    // BillType and BillId are handed over after any decryption done in the
                    // constructor, and the flag given to the dialog is "0".
                    frmEdit.ParamsIsEncrypted = "0";
                    if (CurrentFrmArgs.KeyValues.ContainsKey("billtype"))
                    {
                        frmEdit.BillName = CurrentFrmArgs.GetKeyValue("billtype");
                    }
                    frmEdit.Action = "edit";
                    frmEdit.ShowDialog();
                    frmEdit.Dispose();
                    Bindata();
                }
            }
        }

        /// <summary>
        /// Renames the chosen style and its default printer through the StyleName dialog, refusing
        /// empty ids and system styles, and rebinds only when the server reports success.
        /// </summary>
        private void btnEditName_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
            }
            else
            {
                string code = string.Empty;
                string styleName = string.Empty;
                string isdefalt = string.Empty;
                string ownertype = string.Empty;

                string printerName = string.Empty;

                if (dGridView.SelectedRows.Count == 0)
                {
                    code = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                    styleName = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
                    isdefalt = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[2].Value);
                    ownertype = _c.IfNull(dGridView.CurrentCell.OwningRow.Cells[3].Value).Trim();

                    if (this.HasPrinterNameColumn)
                    {
                        // The printer column exists only when HasPrinterNameColumn is true, so it
                        // is read by name through the bound DataRowView rather than by cell
                        // position.
                        printerName = _c.IfNull(((DataRowView)dGridView.CurrentCell.OwningRow.DataBoundItem)["默认打印机"]);
                    }

                }
                else
                {
                    code = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                    styleName = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
                    isdefalt = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[2].Value);
                    ownertype = _c.IfNull(dGridView.SelectedRows[0].Cells[3].Value).Trim();

                    if (this.HasPrinterNameColumn)
                    {
                        printerName = _c.IfNull(((DataRowView)dGridView.SelectedRows[0].DataBoundItem)["默认打印机"]);
                    }
                }
                if (string.IsNullOrEmpty(code.Trim()))
                {
                    MessageBox.Show("编号不存在！");
                }
                else if (!string.IsNullOrEmpty(ownertype) && ownertype.Equals("系统样式", StringComparison.CurrentCultureIgnoreCase))
                {
                    MessageBox.Show("系统样式不允许编辑！");
                }
                else
                {
                    StyleName frmName = new StyleName();
                    frmName.ReportName = styleName.Trim();
                    frmName.PrinterName = printerName;
                    frmName.ShowDialog();
                    if (frmName.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        // Single quotes are stripped from the new name, so "A'4" is sent as "A4".
                        string name = frmName.ReportName.Replace("'", "");

                        string _printerName = frmName.PrinterName;

                        frmName.Close();
                        frmName.Dispose();
                        var bll = new BLLBarCode();
                        // The default flag read from the grid is sent back unchanged: "是" becomes
                        // 1 and any other text 0. The printer name goes in the slot where other
                        // operations pass BillId.
                        ResponsePacket result = bll.PrintStyleOperation("rename", BillType, _printerName, code, name, "", null, isdefalt.Equals("是", StringComparison.CurrentCultureIgnoreCase) ? 1 : 0, "");
                        if (result.State > 0)
                        {
                            Bindata();
                        }
                    }
                    frmName.Dispose();
                }
            }
        }

        /// <summary>
        /// Marks the chosen style as default for this bill type, then rebinds on success. System
        /// styles are not refused here, and no server message is shown.
        /// </summary>
        private void btnDefault_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
            }
            else
            {
                string code = string.Empty;
                string name = string.Empty;
                if (dGridView.SelectedRows.Count == 0)
                {
                    code = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                    name = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
                }
                else
                {
                    code = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                    name = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
                }
                if (string.IsNullOrEmpty(code.Trim()))
                {
                    MessageBox.Show("编号不存在！");
                }
                else
                {
                    var bll = new BLLBarCode();
                    // The flag 1 is passed, unlike delete and copyadd, which pass 0.
                    ResponsePacket result = bll.PrintStyleOperation("setdefault", BillType, BillId, code, name, "", null, 1, "");
                    if (result.State > 0)
                    {
                        Bindata();
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to create a copy of the chosen style, then rebinds on success; system
        /// styles may be copied, and no server message is shown.
        /// </summary>
        private void btnCopyAdd_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
            }
            else
            {
                string code = string.Empty;
                string name = string.Empty;
                if (dGridView.SelectedRows.Count == 0)
                {
                    code = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                    name = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[1].Value);
                }
                else
                {
                    code = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                    name = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[1].Value);
                }
                if (string.IsNullOrEmpty(code.Trim()))
                {
                    MessageBox.Show("编号不存在！");
                }
                else
                {
                    var bll = new BLLBarCode();
                    ResponsePacket result = bll.PrintStyleOperation("copyadd", BillType, BillId, code, name, "", null, 0, "");
                    if (result.State > 0)
                    {
                        Bindata();
                    }
                }
            }
        }

        /// <summary>
        /// Opens PrintBill with the print dialog enabled for the chosen style, passing the current
        /// view mode and parameter id.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (dGridView.SelectedRows.Count == 0 && dGridView.CurrentCell == null)
            {
                MessageBox.Show("请选择一行样式！");
            }
            else
            {
                string rdlcId = string.Empty;

                if (dGridView.SelectedRows.Count == 0)
                {
                    rdlcId = XFrame.Util._c.IfNull(dGridView.CurrentCell.OwningRow.Cells[0].Value);
                }
                else
                {
                    rdlcId = XFrame.Util._c.IfNull(dGridView.SelectedRows[0].Cells[0].Value);
                }
                if (string.IsNullOrEmpty(rdlcId.Trim()))
                {
                    MessageBox.Show("编号不存在！");
                }
                else
                {
                    // The style id reaches PrintBill through the "rdlcid" key written into
                    // CurrentFrmArgs before the form is built from them.
                    CurrentFrmArgs.KeyValues["rdlcid"] = rdlcId;
                    var frm = new PrintBill(CurrentFrmArgs) { ShowPrintDialog = true, IsView = IsView, ParameterId = ParameterId };
                    frm.ShowDialog();
                    frm.Dispose();
                }
            }
        }

        /// <summary>
        /// A token check result of 0 counts as failure: a message is shown, the form is closed and
        /// the grid is never bound.
        /// </summary>
        private void StyleList_Load(object sender, EventArgs e)
        {
            bool rst = true;
            if (new BLLBarCode().CheckUserByToken(this.CurrentFrmArgs) == 0)
            {
                rst = false;
                MessageBox.Show("验证失败，请重试？");
                btnClose_Click(null, null);
            }
            if (rst)
            {
                Bindata();
            }
        }

        /// <summary>
        /// Disposes the form as soon as it has closed.
        /// </summary>
        private void StyleList_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Dispose();
        }
    }
}
