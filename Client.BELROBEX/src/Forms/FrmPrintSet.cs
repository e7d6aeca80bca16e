/*
 * Dialog for choosing a local printer name and, for bill type 2, a remote printer MAC address; the
 * caller reads them through PrintDefault and PrintRemote after OK sets DialogResult. The local
 * list is filled in the constructor from the installed printers, while the remote list is filled
 * on Load from BLLPrint().GetMacForPrint. Load needs the form's Owner to be a StyleList. StyleId
 * is only stored for the caller.
 */
using Client.BELROBEX.BLL;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;
using XFrame.Util;
namespace Client.BELROBEX.Forms
{
    public class FrmPrintSet : Form
    {
        private int styleId;
        public FrmPrintSet()
        {
            this.InitializeComponent();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                this.cbPrintDefault.Items.Add(printer);
            }
            // An empty entry is put first so that no printer can be chosen.
            this.cbPrintDefault.Items.Insert(0, "");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FrmPrintSet_Load(object sender, EventArgs e)
        {
            StyleList owner = base.Owner as StyleList;
            // If Owner is not a StyleList, owner is null and this line throws. Only BillType "2"
            // shows the remote MAC choice; other types hide its label and box.
            if ((_c.IfNull(owner.BillType)).Equals("2", StringComparison.OrdinalIgnoreCase))
            {
                DataTable macForPrint = new BLLPrint().GetMacForPrint();
                if (((macForPrint != null) && (macForPrint.Rows != null)) && (macForPrint.Rows.Count > 0))
                {
                    foreach (DataRow row in macForPrint.Rows)
                    {
                        // MAC values are added as raw row objects, not converted to strings.
                        this.cbPrintRemote.Items.Add(row["mac"]);
                    }
                }
                this.cbPrintRemote.Items.Insert(0, "");
            }
            else
            {
                this.lbRemote.Visible = false;
                this.cbPrintRemote.Visible = false;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPrintSet));
            this.lbDefault = new System.Windows.Forms.Label();
            this.lbRemote = new System.Windows.Forms.Label();
            this.cbPrintDefault = new System.Windows.Forms.ComboBox();
            this.cbPrintRemote = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbDefault
            // 
            this.lbDefault.AutoSize = true;
            this.lbDefault.Location = new System.Drawing.Point(8, 31);
            this.lbDefault.Name = "lbDefault";
            this.lbDefault.Size = new System.Drawing.Size(65, 12);
            this.lbDefault.TabIndex = 0;
            this.lbDefault.Text = "默认打印机";
            // 
            // lbRemote
            // 
            this.lbRemote.AutoSize = true;
            this.lbRemote.Location = new System.Drawing.Point(8, 62);
            this.lbRemote.Name = "lbRemote";
            this.lbRemote.Size = new System.Drawing.Size(95, 12);
            this.lbRemote.TabIndex = 1;
            this.lbRemote.Text = "远程打印机(mac)";
            // 
            // cbPrintDefault
            // 
            this.cbPrintDefault.FormattingEnabled = true;
            this.cbPrintDefault.Location = new System.Drawing.Point(109, 27);
            this.cbPrintDefault.Name = "cbPrintDefault";
            this.cbPrintDefault.Size = new System.Drawing.Size(227, 20);
            this.cbPrintDefault.TabIndex = 2;
            // 
            // cbPrintRemote
            // 
            this.cbPrintRemote.FormattingEnabled = true;
            this.cbPrintRemote.Location = new System.Drawing.Point(109, 58);
            this.cbPrintRemote.Name = "cbPrintRemote";
            this.cbPrintRemote.Size = new System.Drawing.Size(227, 20);
            this.cbPrintRemote.TabIndex = 3;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(89, 90);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "确定";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(180, 90);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FrmPrintSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 125);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.cbPrintRemote);
            this.Controls.Add(this.cbPrintDefault);
            this.Controls.Add(this.lbRemote);
            this.Controls.Add(this.lbDefault);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmPrintSet";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "打印机设置";
            this.Load += new System.EventHandler(this.FrmPrintSet_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal dialog with OK; Cancel only closes, which a
            // modal dialog reports as Cancel.
            base.DialogResult = DialogResult.OK;
        }
        public int StyleId
        {
            get
            {
                return this.styleId;
            }
            set
            {
                this.styleId = value;
            }
        }
        public string PrintDefault
        {
            get
            {
                // Typed text wins over the selection, so a name typed but not in the list is still
                // returned; the later checks apply only when Text is empty.
                if (!string.IsNullOrEmpty(this.cbPrintDefault.Text))
                {
                    return this.cbPrintDefault.Text;
                }
                if (!string.IsNullOrEmpty(this.cbPrintDefault.SelectedText))
                {
                    return this.cbPrintDefault.SelectedText;
                }
                if (!string.IsNullOrEmpty(_c.IfNull(cbPrintDefault.SelectedItem)))
                {
                    return _c.IfNull(cbPrintDefault.SelectedItem);
                }
                return string.Empty;
            }
            set
            {
                // Both SelectedText and Text are set, so the value shows even when it is not in
                // the list.
                this.cbPrintDefault.SelectedText = value;
                this.cbPrintDefault.Text = value;
            }
        }
        public string PrintRemote
        {
            get
            {
                if (!string.IsNullOrEmpty(this.cbPrintRemote.Text))
                {
                    return this.cbPrintRemote.Text;
                }
                if (!string.IsNullOrEmpty(this.cbPrintRemote.SelectedText))
                {
                    return this.cbPrintRemote.SelectedText;
                }
                if (!string.IsNullOrEmpty(_c.IfNull(cbPrintRemote.SelectedItem)))
                {
                    return _c.IfNull(cbPrintRemote.SelectedItem);
                }
                return string.Empty;
            }
            set
            {
                // Same pattern as PrintDefault, applied to the remote MAC box.
                this.cbPrintRemote.SelectedText = value;
                this.cbPrintRemote.Text = value;
            }
        }


        private System.ComponentModel.IContainer components = null;
        private Label lbDefault;
        private Label lbRemote;
        private ComboBox cbPrintDefault;
        private ComboBox cbPrintRemote;
        private Button btnOk;
        private Button btnCancel;
    }
}
