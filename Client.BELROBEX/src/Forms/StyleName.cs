/*
 * A small modal dialog that asks for a style name and returns it through ReportName once OK is
 * accepted. It also carries a printer picker, filled with the installed printers but hidden, whose
 * value PrinterName still reads and sets.
 */
using System;
using System.Windows.Forms;
using Util = XFrame.Util;

namespace Client.BELROBEX.Forms
{
    public partial class StyleName : Form
    {
        public StyleName()
        {
            InitializeComponent();
            // The combo is filled before it is hidden, so PrinterName can still resolve a printer
            // chosen in code.
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cbPrinterName.Items.Add(printer);
            }
            lbPrint.Visible = false;
            cbPrinterName.Visible = false;

        }

        private void btnok_Click(object sender, EventArgs e)
        {
            // Only a name with visible characters sets DialogResult to OK, which closes a modal
            // dialog; whitespace-only input keeps it open. ReportName still returns the untrimmed
            // text.
            if (!string.IsNullOrEmpty(txtname.Text.Trim()))
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show("请输入名称！");
            }
        }

        public string ReportName
        {
            get
            {
                return txtname.Text;
            }
            set { txtname.Text = value; }
        }

        public string PrinterName
        {
            get
            {
                // Tries the shown Text, then SelectedText, then the selected item's string, and
                // returns an empty string when all are blank.
                if (!string.IsNullOrEmpty(cbPrinterName.Text))
                {
                    return cbPrinterName.Text;
                }
                else if(!string.IsNullOrEmpty(cbPrinterName.SelectedText))
                {
                    return cbPrinterName.SelectedText;
                }
                else if (!string.IsNullOrEmpty(Util._c.IfNull(cbPrinterName.SelectedItem)))
                {
                    return Util._c.IfNull(cbPrinterName.SelectedItem);
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // Sets both SelectedText and Text so that the getter's first branch sees the
                // value.
                cbPrinterName.SelectedText = value;
                cbPrinterName.Text = value;
            }
        }
    }
}
