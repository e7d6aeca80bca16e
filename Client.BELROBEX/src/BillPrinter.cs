/*
 * Prints a bill through a Stimulsoft report. Print checks the request in a BillPrinterData,
 * fetches the report layout for its style id from the server, and binds row data to that layout.
 * Before binding, GenBarCodePrintTable copies the rows and fills in QR-code link columns built
 * from each row's product, warehouse and location ids plus ZenberexId. It then repeats each row
 * once per copy to be printed. BillPrinterData holds the ids, the style id and the XML row data
 * that Print reads.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Configuration;

using Client.BELROBEX;
using Stimulsoft.Report;
using Zenberex.BelreMex.Contract.Data;
using XFrame.Data;
using XFrame.Util;
using XFrame.Json;

namespace Client.BELROBEX
{
    public class BillPrinter
    {
        /// <summary>
        /// Any exception is logged to the server by Loger.WriteServerLog and then thrown again to
        /// the caller. This covers a failed server call and a source that lacks the print-count
        /// column. The logging step may also show a message box with the log id.
        /// </summary>
        public static void Print(BillPrinterData data)
        {
            try
            {
                // Empty row data or a non-positive style id stops printing with a message box
                // instead of an exception.
                if (string.IsNullOrEmpty(data.XmlDatas))
                {
                    MessageBox.Show("数据源不存在", "提示信息"); return;
                }

                if (data.RdlcId <= 0)
                {
                    MessageBox.Show("打印样式不存在", "提示信息"); return;
                }

                StiReport srt = new StiReport();

                var getRentPrintStyle = new RequestPacket("PlatformConfigAction.GetRentPrintStyleByStyleId");

                getRentPrintStyle.SetParameter("rentid", data.RentId);
                getRentPrintStyle.SetParameter("chainid", data.ChainId);
                getRentPrintStyle.SetParameter("userid", data.UserId);
                getRentPrintStyle.SetParameter("id", data.RdlcId);

                // Any State other than 1, including a failed call, is treated as a missing style.
                var getRentPrintStyleRsp = new DataCenterServerCaller().Entrance(getRentPrintStyle);
                if (getRentPrintStyleRsp.State != 1)
                {
                    MessageBox.Show("打印样式不存在", "提示信息"); return;
                }

                DataTable dtRentPrintStyle = getRentPrintStyleRsp.GetDataTableItemValue("table");

                // Only the first row of the returned table is used. Its layout text is turned into
                // UTF-8 bytes because StiReport.Load is given a byte array here.
                byte[] reportContent = Encoding.UTF8.GetBytes(_c.IfNull(dtRentPrintStyle.Rows[0]["style_contrent"]));
                srt.Load(reportContent);

                DataTable reportDT = _c.XmlString2Object<DataTable>(data.XmlDatas);

                // The report receives the expanded table rather than reportDT, so each copy of a
                // row appears as its own record.
                srt.RegData(GenBarCodePrintTable(reportDT, data));
                // Rendering must finish before Print. Passing false skips the progress window and
                // the print dialog.
                srt.Render(false);
                srt.Print(false);
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog(ex.Message, "BillPrinter.Print", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns null for a null source; otherwise all work happens on a copy, so the caller's
        /// table is not changed. Each QR column is added only when the columns it is built from
        /// exist and it is not already present.
        /// </summary>
        public static DataTable GenBarCodePrintTable(DataTable source, BillPrinterData data)
        {
            string batchcode = "";
            if (source == null) return null;

            source = source.Copy();
            bool prodcode = source.Columns.Contains("prodcode");
            bool prodid = source.Columns.Contains("prodid");
            bool whid = source.Columns.Contains("whid");
            bool stkid = source.Columns.Contains("stkid");
            if (prodcode && !source.Columns.Contains("汽配云统一二维码"))
            {
                source.Columns.Add(new DataColumn("汽配云统一二维码", typeof(string)));
            }

            if (prodcode && prodid && !source.Columns.Contains("本店电商二维码"))
            {
                source.Columns.Add(new DataColumn("本店电商二维码", typeof(string)));
            }
            if (whid && stkid && !source.Columns.Contains("仓位统一二维码"))
            {
                source.Columns.Add(new DataColumn("仓位统一二维码", typeof(string)));
            }

            if (prodid && !source.Columns.Contains("小程序二维码"))
            {
                source.Columns.Add(new DataColumn("小程序二维码", typeof(string)));
            }

            // A WriteLine setting of 1 turns on padding of odd copy counts to an even number with
            // a blank row.
            int doubleFlag = _c.ToInt(ConfigurationManager.AppSettings["WriteLine"]);
            // Clone copies only the schema, so ret starts empty but already has the QR columns
            // added above.
            DataTable ret = source.Clone();
            decimal printnumber;
            foreach (DataRow item in source.Rows)
            {
                if (prodid && prodcode)
                {
                    // The try covers a source without the batch-barcode column; batchcode then
                    // stays empty and the plain link is kept.
                    try
                    {
                        batchcode = _c.ToString(item["批次条码"]);
                    }
                    catch { }
                    item["汽配云统一二维码"] = string.Format("https://r.shopcode.example?a=p&pcd={0}&pid={1}&x={2}", item["prodcode"], item["prodid"], data.ZenberexId);
                    // With a batch code, the link is rebuilt with that code appended as an extra
                    // query parameter.
                    if (!string.IsNullOrEmpty(batchcode))
                    {
                        item["汽配云统一二维码"] = string.Format("https://r.shopcode.example?a=p&pcd={0}&pid={1}&x={2}&batchcode={3}", item["prodcode"], item["prodid"], data.ZenberexId, batchcode);
                    }
                    item["本店电商二维码"] = string.Format("http://{0}.shopcode.example?pcd={1}&pid={2}", data.ZenberexId, item["prodcode"], item["prodid"]);
                }
                if (whid && stkid)
                {
                    item["仓位统一二维码"] = string.Format("https://r.shopcode.example?a=hj&id={0}&c={1}&x={2}", item["whid"], item["stkid"], data.ZenberexId);
                }
                if (prodid)
                {
                    item["小程序二维码"] = string.Format("https://{0}.shopcode.example/weidian/Product/MiniProductDetailPage?pid={1}", data.ZenberexId, item["prodid"]);
                }

                // The copy count is the row's print-count value rounded up: 2.3 gives 3, and 0 or
                // a negative value skips the row entirely.
                printnumber = Math.Ceiling(_c.ToDecimal(item["打印张数"]));
                if (printnumber <= 0)
                { continue; }

                // ImportRow copies the row's values, including the QR columns just filled in.
                for (int i = 0; i < printnumber; i++)
                {
                    ret.ImportRow(item);
                }
                // Example: with WriteLine set to 1 and 3 copies, the row is imported three times
                // and one empty row follows, giving 4 rows. With 2 copies nothing is added.
                if (doubleFlag == 1
                   && (printnumber % 2) != 0)
                {
                    ret.Rows.Add(ret.NewRow());
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Carries a print request into BillPrinter.Print. XmlDatas and RdlcId are checked there,
    /// RentId, ChainId and UserId go with the style request, and ZenberexId goes into every
    /// generated link.
    /// </summary>
    public class BillPrinterData
    {
       int _ZenberexId;

        public int ZenberexId
        {
            get { return _ZenberexId; }
            set { _ZenberexId = value; }
        }

        int _rentid;

        public int RentId
        {
            get { return _rentid; }
            set { _rentid = value; }
        }
        int _chainid;

        public int ChainId
        {
            get { return _chainid; }
            set { _chainid = value; }
        }

        int _userid;

        public int UserId
        {
            get { return _userid; }
            set { _userid = value; }
        }

        string _billType;

        public string BillType
        {
            get { return _billType; }
            set { _billType = value; }
        }

        int _billid = 0;

        public int BillId
        {
            get { return _billid; }
            set { _billid = value; }
        }

        int _rdlcId;

        public int RdlcId
        {
            get { return _rdlcId; }
            set { _rdlcId = value; }
        }

        int _printNumber = 0;

        /// <summary>
        /// GenBarCodePrintTable takes copy counts from each row's print-count column, not from this
        /// property.
        /// </summary>
        public int PrintNumber
        {
            get { return _printNumber; }
            set { _printNumber = value; }
        }

        string _loginToken;

        public string LoginToken
        {
            get { return _loginToken; }
            set { _loginToken = value; }
        }

        string _xmlDatas;

        public string XmlDatas
        {
            get { return _xmlDatas; }
            set { _xmlDatas = value; }
        }
    }
}
