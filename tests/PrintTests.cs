/*
 * Sends print requests to Printer.ClientInfo as JSON and checks the reply string, the list of
 * windows the run recorded, the back end's print count for bill SS 9001, and the text files
 * written to the prints folder. Request merges defaults (tenant 1001, chain 2001, token
 * tok-demo-7, user 7) with per-test fields, clears the prints folder, runs ClientInfo through
 * Ui.Run with an optional callback for the windows that appear, and returns the printed files. The
 * reply and the recorded window list are kept in instance fields for the assertions that follow.
 * Count itself adds one print to the counter it reads, so a counted print shows as count + 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Newtonsoft.Json.Linq;
using XFrame.Util;
using Xunit;

namespace JalnoVan.Tests
{
    /// <summary>
    /// Print requests as the service hands them to Printer.ClientInfo; what is printed is read from the
    /// report stand-in's files in StiPrintFolder.
    /// </summary>
    public class PrintTests
    {
        static readonly string Prints = Path.Combine(TestEnv.Dir, "prints");
        /// <summary>
        /// Bill SS 9001 under flagid 1, printed with layout 2 unless a test merges in another
        /// rdlcid.
        /// </summary>
        static readonly object Ss9001 = new { flagid = 1, billtype = "SS", id = 9001, rdlcid = 2 };
        /// <summary>
        /// Static, so the printer layout is added to the back end once and reused by later runs of
        /// the test in the same process.
        /// </summary>
        static string printerLayout;
        static readonly Func<Form, bool> Ok = f => Ui.Click(f, "OK");
        List<string> seen;
        string reply;

        public PrintTests()
        {
            TestEnv.StartSoa();
        }

        /// <summary>Sends a request (plain ids, tok-demo-7, + fields + more); returns the files printed.</summary>
        string[] Request(object fields, object more = null, Func<Form, bool> answer = null, string tabledata = "", int isweb = 0)
        {
            string json = Json(fields, more);
            // Deleting the folder first makes Printed return only the files written by this
            // request.
            if (Directory.Exists(Prints)) Directory.Delete(Prints, true);
            seen = Ui.Run(() => reply = new Printer().ClientInfo(json, tabledata, isweb), answer);
            return Printed();
        }

        static string Json(object fields, object more)
        {
            // Merge lets later values replace these defaults, for example token "no-such-token" or
            // an empty localrentid with encrypted rentid and chainid.
            JObject json = JObject.FromObject(new { localrentid = 1001, localchainid = 2001, rentid = "-", chainid = "-", token = "tok-demo-7", userid = 7 });
            json.Merge(JObject.FromObject(fields));
            if (more != null) json.Merge(JObject.FromObject(more));
            return json.ToString();
        }

        static string[] Printed()
        {
            // Files are sorted by name, and CR is removed so assertions can use "\n" line ends.
            return Directory.Exists(Prints) ? Directory.GetFiles(Prints).OrderBy(f => f).Select(f => File.ReadAllText(f).Replace("\r", "")).ToArray() : new string[0];
        }

        /// <summary>The back end's print count of bill SS 9001 (asking adds one).</summary>
        static int Count()
        {
            // RentId and the token check are set up before UpdatePrintQty; asking with 0 returns
            // the quantity after the one increment the call adds.
            AppUtil.RentId = 1001;
            new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "tok-demo-7" });
            return _c.ToInt(new BLLPrint().UpdatePrintQty("SS", 9001, 7, 0).GetResultItemValue("qty"));
        }

        [Fact]
        public void DirectPrint_PrintsCopiesSilentlyOnLayoutPrinterAndCounts()
        {
            if (printerLayout == null)
            {
                // Count runs first so RentId and the token are in place before the layout calls;
                // "add" returns text whose part after ':' is the new layout id.
                Count();
                printerLayout = new BLLBarCode().PrintStyleOperation("add", "PRINTTEST", "", "", "打印机样式", "", Encoding.UTF8.GetBytes("StiReport template"), 0).GetStringItemValue("result").Split(':')[1];
                // The rename puts "Printer-A" in the layout, which the printed file then reports
                // as its printer.
                new BLLBarCode().PrintStyleOperation("rename", "PRINTTEST", "Printer-A", printerLayout, "打印机样式", "", null, 0);
            }
            int count = Count();
            // ispopup 1 prints without any window, num 3 asks for three copies, and confirm 1
            // counts the print; for example count 5 becomes 7, one for the print and one for the
            // second Count.
            string[] files = Request(Ss9001, new { rdlcid = printerLayout, ispopup = 1, num = 3, confirm = 1 });
            Assert.Equal("1:SS:9001", reply);
            Assert.Empty(seen);
            Assert.Contains("Printer: Printer-A\nCopies: 3\n", Assert.Single(files));
            Assert.Contains("9001 | SS20261218001", files[0]);
            Assert.Equal(count + 2, Count());
        }

        [Fact]
        public void DirectPrint_DecryptsIdsCountsOnlyConfirmedAndRefusesBadRequests()
        {
            int count = Count();
            // Encrypted ids with an empty localrentid still print; without confirm only Count's
            // own increment shows, giving count + 1.
            var encrypted = new { localrentid = "", rentid = BLLBarCode.DesEncrypt("1001"), chainid = BLLBarCode.DesEncrypt("2001"), ispopup = 1 };
            Assert.Contains("9001 | SS20261218001", Assert.Single(Request(Ss9001, encrypted)));
            Assert.Equal("1:SS:9001", reply);
            Assert.Equal(count + 1, Count());

            // An unknown token prints nothing, opens no window and replies "0:SS:9001"; an empty
            // token is refused as incomplete.
            Assert.Empty(Request(Ss9001, new { token = "no-such-token", ispopup = 0 }));
            Assert.Empty(seen);
            Assert.Equal("0:SS:9001", reply);
            Assert.Empty(Request(Ss9001, new { token = "" }));
            Assert.StartsWith("参数不完整", reply);
        }

        [Fact]
        public void PreviewPrint_OkInPrintDialogPrintsCountsAndCloses()
        {
            int count = Count();
            // ispopup 0 opens the preview and then the Print dialog; Ok presses OK there, which
            // prints one file and counts it.
            string[] files = Request(Ss9001, new { ispopup = 0, confirm = 1 }, Ok);
            Assert.Equal("1:SS:9001", reply);
            Assert.Equal(new[] { "打印预览", "Print" }, seen.Select(s => s.Split('|')[0]));
            Assert.Contains("9001 | SS20261218001", Assert.Single(files));
            Assert.Equal(count + 2, Count());
        }

        [Fact]
        public void PreviewPrint_CancelKeepsPreviewWhosePrintButtonPrints()
        {
            bool cancelled = false, clicked = false;
            int printedOnCancel = -1;
            // The callback cancels the first Print dialog, then presses the preview's Print button
            // once while no file exists yet, sets 2 copies and OK in the second dialog, and closes
            // the preview once a file exists, giving three recorded windows.
            string[] files = Request(Ss9001, new { ispopup = 0, confirm = 1 }, f =>
            {
                if (f.Text == "Print" && cancelled)
                {
                    // 预览的打印按钮：对话框里选 2 份
                    NumericUpDown copies = Ui.All(f).OfType<NumericUpDown>().FirstOrDefault();
                    if (copies == null) return false;
                    Ui.Do(f, () => copies.Value = 2);
                    return Ui.Click(f, "OK");
                }
                if (f.Text == "Print") return cancelled = Ui.Click(f, "Cancel");
                if (!cancelled || Ui.Forms().Any(d => d.Text == "Print")) return false;
                if (!clicked) { printedOnCancel = Printed().Length; clicked = Ui.Click(f, "Print"); return false; }
                if (Printed().Length == 0) return false;
                Ui.Do(f, f.Close);
                return true;
            });
            Assert.Equal(0, printedOnCancel);
            Assert.Contains("Copies: 2\n", Assert.Single(files));
            Assert.Equal("1:SS:9001", reply);
            Assert.Equal(3, seen.Count);
        }

        [Fact]
        public void OtherFetchPaths_NewMethodsForIsview4AndByNewForIsview3AndMinus1()
        {
            // isview 4 with billtype "ss" replies with "SS" and fills the main table with 1 row
            // and the detail table with 2.
            string file = Request(new { isview = 4, billtype = "ss", id = 9001, rdlcid = 2, ispopup = 1 }).Single();
            Assert.Equal("1:SS:9001", reply);
            Assert.Contains("DataSource: Datatable_Main (1 rows)", file);
            Assert.Contains("DataSource: Datatable_Detail (2 rows)", file);

            // isview 3 replies with an empty bill type and prints a single Table1 source.
            file = Request(new { isview = 3, moduleid = "SS", parameter = 9001, id = 9001, rdlcid = 2, ispopup = 1 }).Single();
            Assert.Equal("1::9001", reply);
            Assert.Contains("DataSource: Table1 (1 rows)", file);

            // isview -1 with flagid 9 prints bill 9002 with layout 3, and the payment rows come
            // out in Datatable_Report2.
            file = Request(new { isview = -1, flagid = 9, moduleid = "PS", parameter = 9002, id = 9002, rdlcid = 3, ispopup = 1 }).Single();
            Assert.Equal("1:9:9002", reply);
            Assert.Contains("DataSource: Datatable_Report2 (1 rows)\n  payname | payamount\n  现金 | 120", file);
        }

        static string Xml(DataTable table)
        {
            var w = new StringWriter();
            table.WriteXml(w, XmlWriteMode.WriteSchema);
            return w.ToString();
        }

        [Fact]
        public void WebPrint_PrintsTabledataSilentlyAndFromPreview()
        {
            var style = new DataTable("report_style");
            style.Columns.Add("reports", typeof(byte[]));
            style.Columns.Add("printername");
            style.Rows.Add(Encoding.UTF8.GetBytes("StiReport template"), "Printer-W");
            var main = new DataTable("m");
            main.Columns.Add("docno");
            main.Rows.Add("WEB-1");
            // Web print takes everything from tabledata: dtReportStyle supplies the template bytes
            // and printer name, while main_name/main_data and body_name/body_data name and fill
            // the data sources.
            string data = JArray.FromObject(new[] { new { Key = "dtReportStyle", Value = Xml(style) }, new { Key = "dsReport", Value = Xml(main) },
                new { Key = "main_name", Value = "Web_Main" }, new { Key = "main_data", Value = Xml(main) }, new { Key = "body_name", Value = "Web_Body" }, new { Key = "body_data", Value = Xml(main) } }).ToString();

            // Silent web print uses the layout's printer Printer-W, 2 copies, and the sources
            // named by main_name and body_name.
            string file = Request(Ss9001, new { ispopup = 1, num = 2 }, null, data, 1).Single();
            Assert.Contains("Printer: Printer-W\nCopies: 2\nDataSource: Web_Main (1 rows)\n  docno\n  WEB-1\nDataSource: Web_Body", file);

            int count = Count();
            // The preview followed by OK records two windows and counts one print, plus Count's
            // own increment.
            Assert.Single(Request(Ss9001, new { ispopup = 0, confirm = 1 }, Ok, data, 1));
            Assert.Equal("1:SS:9001", reply);
            Assert.Equal(2, seen.Count);
            Assert.Equal(count + 2, Count());
        }

        static object Barcodes(string xml, int rdlcid = 10)
        {
            return new { billtype = "BARCODE_PRODUCT", rentid = BLLBarCode.DesEncrypt("1001"), chainid = BLLBarCode.DesEncrypt("2001"), rdlcid, xid = 3001, datas = xml };
        }

        [Fact]
        public void BarcodePrint_PrintsQrRowsPerCopyWithLayout10()
        {
            // The 打印张数 column sets copies per row: 2 for 101, 0 for 102 and 1 for 103, so the
            // report holds 2 + 0 + 1 = 3 rows and P-0002 never appears.
            var t = new DataTable("Datatable_Report");
            foreach (string c in new[] { "prodid", "prodcode", "whid", "stkid", "打印张数" }) t.Columns.Add(c);
            t.Rows.Add(101, "P-0001", 1, 11, 2);
            t.Rows.Add(102, "P-0002", 1, 12, 0);
            t.Rows.Add(103, "P-0003", 1, 13, 1);
            var w = new StringWriter();
            // The data is serialized with XmlSerializer rather than DataTable.WriteXml.
            new System.Xml.Serialization.XmlSerializer(typeof(DataTable)).Serialize(w, t);

            string file = Request(Barcodes(w.ToString())).Single();
            Assert.Equal("1:1:PRODUCT", reply);
            Assert.Contains("DataSource: Datatable_Report (3 rows)", file);
            // Each row gains two link columns built from prodid, prodcode and xid 3001, and
            // product 101's row appears twice.
            Assert.Equal(2, file.Split(new[] { "101 | P-0001 | 1 | 11 | 2 | https://r.shopcode.example?a=p&pcd=P-0001&pid=101&x=3001 | http://3001.shop" }, 0).Length - 1);
            Assert.DoesNotContain("P-0002", file);

            // WriteLine 1 (read from the config file): a request in a domain with that setting
            string config = Path.Combine(TestEnv.Dir, "WriteLine1.config");
            // A config file is read once per AppDomain, so the WriteLine 1 setting needs a new
            // domain with an edited copy of the current config.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"WriteLine\" value=\"0\"", "\"WriteLine\" value=\"1\""));
            AppDomain domain = AppDomain.CreateDomain("WriteLine1", null, new AppDomainSetup() { ApplicationBase = TestEnv.Dir, ConfigurationFile = config });
            Directory.Delete(Prints, true);
            // The JSON is passed with SetData because the callback runs in the other domain and
            // reads it with GetData, capturing nothing itself.
            domain.SetData("json", Json(Barcodes(w.ToString()), null));
            domain.DoCallBack(() => new Printer().ClientInfo((string)AppDomain.CurrentDomain.GetData("json")));
            AppDomain.Unload(domain);
            File.Delete(config);
            file = Printed().Single();
            Assert.Contains("DataSource: Datatable_Report (4 rows)", file);
            // With WriteLine 1 the report gains a fourth row whose cells are all empty, the last
            // line of the file.
            Assert.Equal("", file.TrimEnd().Split('\n').Last().Replace("|", "").Trim());
        }

        [Fact]
        public void BarcodePrint_RefusesMissingDataOrLayout()
        {
            // Empty datas is refused as a missing data source, and layout 0 or an unknown 99 as a
            // missing layout; each shows one message window, titled 提示信息, and prints nothing.
            Assert.Empty(Request(Barcodes(""), null, Ok));
            Assert.StartsWith("提示信息|数据源不存在", Assert.Single(seen));
            Assert.Empty(Request(Barcodes("<DataTable />", 0), null, Ok));
            Assert.StartsWith("提示信息|打印样式不存在", Assert.Single(seen));
            Assert.Empty(Request(Barcodes("<DataTable />", 99), null, Ok));
            Assert.StartsWith("提示信息|打印样式不存在", Assert.Single(seen));
        }
    }
}
