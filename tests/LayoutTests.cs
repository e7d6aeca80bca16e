/*
 * Drives the print-layout list windows end to end: each test sends a page request through
 * Printer.ClientInfo on the test thread, while a Screen script on a background thread waits for
 * StyleList, BrowserStyleList, StyleEdit, StyleName or FrmPrintSet to appear. The script fills
 * fields, clicks buttons and answers message boxes on each form's own thread. Results are read
 * back as grid rows, message texts, designer text or printed files and compared with what the back
 * end stores. The SOA back end is restarted before and after every test, so each test starts from
 * the seeded layouts. Screen.Run returns only after ClientInfo returns, and its driver thread
 * closes forms a script left open so that ClientInfo can finish.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Client.BELROBEX.BLL;
using Client.BELROBEX.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalnoVan.Tests
{
    // 样式列表：请求经 Printer.ClientInfo 打开 StyleList / BrowserStyleList，各按钮对后端样式的操作
    public class LayoutTests : IDisposable
    {
        // 每个测试从 seed 的样式开始，结束后再还原，别的测试看不到这里的改动
        public LayoutTests() { Restart(); }
        public void Dispose()
        {
            Restart();
            // Mono 读 HTTP 响应留下上千个作废的 Timer，计时线程醒来才清掉；卸载测试域时它若正给这张表排序，
            // 卸载就卡住。叫醒它清一次
            using (new System.Threading.Timer(_ => { }, null, 0, Timeout.Infinite)) Thread.Sleep(200);
        }

        static void Restart()
        {
            TestEnv.StopSoa();
            // StopSoa is followed by polling the port up to 50 times at 100 ms, about 5 s, until
            // it stops answering; StartSoa then runs only once the previous instance no longer
            // holds SoaPort, or once the 5 s have passed.
            for (int i = 0; i < 50 && TestEnv.Answers(TestEnv.SoaPort); i++) Thread.Sleep(100);
            TestEnv.StartSoa();
        }

        // 页面的请求：rdlcid 0，单据 1(SS 9001) 或 2(PS 9002)
        static string Service(string token, string flagid, string isview = "", string parameter = "", string tabledata = "", int isweb = 0)
        {
            // Tenant 1001 and chain 2001 are sent DES-encrypted through BLLBarCode.DesEncrypt,
            // while userid goes in plain text; flagid "2" maps to bill 9002 and any other value to
            // 9001.
            string request = new JObject
            {
                ["rentid"] = BLLBarCode.DesEncrypt("1001"), ["chainid"] = BLLBarCode.DesEncrypt("2001"), ["userid"] = "7", ["token"] = token,
                ["flagid"] = flagid, ["id"] = flagid == "2" ? "9002" : "9001", ["rdlcid"] = "0", ["isview"] = isview, ["parameter"] = parameter,
            }.ToString();
            // The reply of ClientInfo becomes the value of Screen.Run, which the tests check as
            // text such as "0:1:9001" for flagid 1 and "0:2:9002" for flagid 2.
            return new Printer().ClientInfo(request, tabledata, isweb);
        }

        [Fact]
        public void LayoutList_OpensForValidTokenWithLayoutsFromBackEnd_NotForBadTokenOrMissingQuery()
        {
            List<string> rows = null;
            // A valid token opens StyleList with the two seeded layouts; grid cells joined with
            // '|' give rows such as the system layout 1 and the shop's own layout 2.
            Assert.Equal("0:1:9001", Screen.Run(() => Service("tok-demo-7", "1"), s =>
            {
                StyleList list = s.Wait<StyleList>();
                rows = s.Rows(list);
                s.Close(list);
            }));
            Assert.Equal(new[] { "1|销售单(系统)|否|系统样式||否||系统样式", "2|销售单(本店)|是|私有样式||否||" }, rows);

            // isview 0 没有查询条件(parameterid)只提示，不打开列表
            bool opened = true;
            string message = null;
            // isview "0" without a parameter should raise exactly one message box and no list;
            // Appears gives up once ClientInfo has returned.
            Assert.Equal("0:1:9001", Screen.Run(() => Service("tok-demo-7", "1", "0"), s =>
            {
                message = s.Answer();
                opened = s.Appears<StyleList>();
            }));
            Assert.Equal("请先查询！", message);
            Assert.False(opened);

            // With an unknown token ClientInfo still answers "0:1:9001", but no list appears
            // before it returns.
            Assert.Equal("0:1:9001", Screen.Run(() => Service("no-such-token", "1"), s => opened = s.Appears<StyleList>()));
            Assert.False(opened);
        }

        [Fact]
        public void LayoutList_AddAndEditInStyleEdit_FirstSaveAddsLaterSavesEdit_EmptyNameRefused()
        {
            var messages = new List<string>();
            string addView = null, editView = null;
            List<string> rows = null;
            // The first valid save adds layout 11, and the second save, made under a different
            // name in the same editor, edits 11 instead of adding again, so the list ends with 3
            // rows, not 4.
            Screen.Run(() => Service("tok-demo-7", "1"), s =>
            {
                StyleList list = s.Wait<StyleList>();
                s.Click(list, "btnAdd");
                StyleEdit edit = s.Wait<StyleEdit>();
                addView = Designer(s, edit);
                // The blank name " " is refused with "请输入名称！" and nothing is stored; the next two
                // names each answer "操作成功".
                foreach (string name in new[] { " ", "新样式", "新样式二" })
                {
                    s.Set(edit, "textBox1", name);
                    s.Click(edit, "btnSave");
                    messages.Add(s.Answer());
                }
                s.Closes(edit, "btnClose");
                // The list refreshes from the back end asynchronously, so the test polls for up to
                // 15 s until it shows three rows.
                s.Until(() => s.Rows(list), r => r.Count == 3);

                s.Select(list, 11);
                s.Click(list, "btnEdit");
                edit = s.Wait<StyleEdit>();
                // Editing layout 11 shows its name in a disabled textBox1, which becomes the
                // "False" in editView, and loads the designer with the Datatable_Detail source.
                editView = s.On(edit, () => edit.Controls["textBox1"].Text + edit.Controls["textBox1"].Enabled) + "\n" + Designer(s, edit);
                s.Click(edit, "btnSave");
                messages.Add(s.Answer());
                s.Closes(edit, "btnClose");

                // Layout 1 is a system layout, so btnEdit answers a message box instead of opening
                // StyleEdit.
                s.Select(list, 1);
                s.Click(list, "btnEdit");
                messages.Add(s.Answer());
                rows = s.Rows(list);
                s.Close(list);
            });
            Assert.Equal(new[] { "请输入名称！", "操作成功", "操作成功", "操作成功", "系统样式不允许编辑修改！" }, messages);
            // A new layout starts in the designer with an empty template and the bill's main table
            // of one row.
            Assert.Contains("Template: 0 bytes", addView);
            Assert.Contains("DataSource: Datatable_Main (1 rows)", addView);
            Assert.StartsWith("新样式二False\nTemplate: ", editView);
            Assert.Contains("DataSource: Datatable_Detail", editView);
            Assert.Equal(3, rows.Count);
            Assert.Equal("11|新样式二|否|私有样式||否||", rows[2]);
        }

        [Fact]
        public void LayoutList_RenameCopyDefaultDeleteAndPictureShare_StoredByBackEnd()
        {
            var messages = new List<string>();
            string shownName = null;
            List<string> rows = null;
            Screen.Run(() => Service("tok-demo-7", "1"), s =>
            {
                StyleList list = s.Wait<StyleList>();
                // Layout 2 is renamed through StyleName: the dialog first shows the current name,
                // a blank name is refused and the dialog stays open, and a real name closes it.
                s.Select(list, 2);
                s.Click(list, "btnEditName");
                StyleName dialog = s.Wait<StyleName>();
                shownName = s.On(dialog, () => dialog.ReportName);
                s.Set(dialog, "txtname", " ");
                s.Click(dialog, "btnok");
                messages.Add(s.Answer());
                s.Set(dialog, "txtname", "本店新版");
                s.Closes(dialog, "btnok");
                // r[1] is the second grid row; the wait ends once the renamed layout 2 shows its
                // new name.
                s.Until(() => s.Rows(list), r => r[1].StartsWith("2|本店新版|"));
                s.Select(list, 1);
                s.Click(list, "btnEditName");
                messages.Add(s.Answer());

                // 复制出 11 设为默认后删掉：2 不再是默认
                s.Select(list, 2);
                s.Click(list, "btnCopyAdd");
                s.Select(list, 11);
                s.Click(list, "btnDefault");
                // Layout 1 is refused as a system layout, while the copy 11, set as default just
                // before, can be deleted; afterwards no layout is default, so layout 2 shows "否"
                // in its default column.
                foreach (int id in new[] { 1, 11 })
                {
                    s.Select(list, id);
                    s.Click(list, "btnDelete");
                    messages.Add(s.Answer());
                }
                s.Click(list, "btnRefresh");
                s.Select(list, 2);
                s.Click(list, "btnPicture");
                // After btnPicture the sixth cell of row 2 reads "是"; because its default cell is
                // "否" by now, "|是|" can only match that sixth cell.
                rows = s.Until(() => s.Rows(list), r => r.Count == 2 && r[1].Contains("|是|"));
                s.Close(list);
            });
            Assert.Equal("销售单(本店)", shownName);
            Assert.Equal(new[] { "请输入名称！", "系统样式不允许编辑！", "系统样式不允许删除！", "操作成功" }, messages);
            Assert.Equal(new[] { "1|销售单(系统)|否|系统样式||否||系统样式", "2|本店新版|否|私有样式||是||" }, rows);
        }

        [Fact]
        public void LayoutList_PrinterSetupOffersRemoteMacsForBillType2_AndPrintUsesChosenLayout()
        {
            string refused = null, print = null;
            string[] macs = null;
            List<string> rows = null;
            // flagid "2" selects bill 9002, whose system layout is 3.
            Assert.Equal("0:2:9002", Screen.Run(() => Service("tok-demo-7", "2"), s =>
            {
                StyleList list = s.Wait<StyleList>();
                // System layout 3 refuses printer setup, so setup is tried again on its copy, 11.
                s.Select(list, 3);
                s.Click(list, "btnPrintset");
                refused = s.Answer();
                s.Click(list, "btnCopyAdd");
                s.Select(list, 11);
                s.Click(list, "btnPrintset");
                FrmPrintSet set = s.Wait<FrmPrintSet>();
                // The remote-printer combo lists an empty entry followed by two remote MAC
                // addresses, and the test picks the second.
                macs = s.On(set, () => ((ComboBox)set.Controls["cbPrintRemote"]).Items.Cast<object>().Select(o => o + "").ToArray());
                s.Set(set, "cbPrintRemote", "00-1A-2B-3C-4D-5F");
                s.Closes(set, "btnOk");
                // The chosen MAC is stored by the back end and shows in the seventh cell of the
                // copy's row, which the wait checks for.
                rows = s.Until(() => s.Rows(list), r => r[1].Contains("5F"));
                s.Select(list, 3);
                // Printing with system layout 3 uses its stored, non-empty template and the bill's
                // third data table.
                print = s.Print(list, "btnPrint");
                s.Close(list);
            }));
            Assert.Equal("系统样式不允许编辑！", refused);
            Assert.Equal(new[] { "", "00-1A-2B-3C-4D-5E", "00-1A-2B-3C-4D-5F" }, macs);
            Assert.Equal("11|批发单(系统)-副本|否|私有样式||否|00-1A-2B-3C-4D-5F|系统样式", rows[1]);
            Assert.DoesNotContain("Template: 0 bytes", print);
            Assert.Contains("DataSource: Datatable_Third (1 rows)", print);
        }

        [Fact]
        public void BrowserLayoutList_ListsRdlcstyleOfTabledata_AndItsButtonsReachBackEnd()
        {
            DataTable styles = new DataTable("rdlcstyle");
            foreach (string c in new[] { "reportid", "reportname", "isdefalutname", "rentid", "remarks" }) styles.Columns.Add(c);
            styles.Rows.Add("1", "页面系统样式", "否", "-1", "");
            styles.Rows.Add("2", "页面本店样式", "是", "1001", "网页");
            StringWriter xml = new StringWriter();
            styles.WriteXml(xml, XmlWriteMode.WriteSchema);
            // tabledata is a JSON array of Key/Value pairs; the "rdlcstyle" entry holds the layout
            // table as XML with schema, and the "other" entry before it is not listed.
            string tabledata = new JArray(new JObject { ["Key"] = "other", ["Value"] = "x" }, new JObject { ["Key"] = "rdlcstyle", ["Value"] = xml.ToString() }).ToString();

            var messages = new List<string>();
            List<string> rows = null, stored = null;
            string print = null;
            // isweb 1 opens BrowserStyleList, which takes its rows from tabledata rather than from
            // the back end.
            Assert.Equal("0:1:9001", Screen.Run(() => Service("tok-demo-7", "1", tabledata: tabledata, isweb: 1), s =>
            {
                BrowserStyleList list = s.Wait<BrowserStyleList>();
                // Rows with rentid -1 show as "系统样式" and those with 1001 as "私有样式", and the
                // remarks column is carried into the last cell.
                rows = s.Rows(list);
                s.Select(list, 2);
                s.Click(list, "btnEditName");
                StyleName dialog = s.Wait<StyleName>();
                s.Set(dialog, "txtname", "页面改名");
                s.Closes(dialog, "btnok");
                // The browser list does not show the back end's state, so the rename is checked by
                // polling the stored type-1 layouts.
                s.Until(Stored, r => r.Contains("2|页面改名|是"));
                s.Select(list, 2);
                s.Click(list, "btnCopyAdd");
                s.Select(list, 1);
                s.Click(list, "btnDefault");
                foreach (int id in new[] { 1, 2 })
                {
                    s.Select(list, id);
                    s.Click(list, "btnDelete");
                    messages.Add(s.Answer());
                }
                s.Click(list, "btnAdd");
                StyleEdit edit = s.Wait<StyleEdit>();
                s.Set(edit, "textBox1", "页面新增");
                s.Click(edit, "btnSave");
                messages.Add(s.Answer());
                s.Closes(edit, "btnClose");
                // Stored keeps the back end's own name for layout 1 and shows it as default after
                // btnDefault; the copy got id 11 and the new layout id 12, while deleting 2
                // succeeded.
                stored = s.Until(Stored, r => r.Count == 3);
                s.Select(list, 1);
                print = s.Print(list, "btnPrint");
                s.Click(list, "btnClose");
            }));
            Assert.Equal(new[] { "1|页面系统样式|否|系统样式|", "2|页面本店样式|是|私有样式|网页" }, rows);
            Assert.Equal(new[] { "系统样式不允许删除！", "操作成功", "操作成功" }, messages);
            // 改名后列表从后端重取，复制的是新名字
            Assert.Equal(new[] { "1|销售单(系统)|是", "11|页面改名-副本|否", "12|页面新增|否" }, stored);
            // The print uses the template bytes stored in the back end, whose first line is
            // written into the printed file.
            Assert.Contains("Template first line: StiReport template", print);
        }

        // 设计器里的报表(替身把报表显示成文字)
        static string Designer(Screen s, StyleEdit edit) { return s.On(edit, () => edit.Controls["stiDesignerControl1"].Controls[0].Text); }

        // 后端存的类型 1 样式："编号|名称|是否默认"
        static List<string> Stored()
        {
            // GetPrintStyles("", "1") returns a result whose "table" item is a DataTable with
            // reportid, reportname and isdefalutname columns.
            DataTable table = (DataTable)new BLLBarCode().GetPrintStyles("", "1").GetResultItemValue("table");
            return table.Rows.Cast<DataRow>().Select(r => r["reportid"] + "|" + r["reportname"] + "|" + r["isdefalutname"]).ToList();
        }

        static Form[] Open()
        {
            // Enumerating OpenForms while another thread opens or closes a form throws
            // InvalidOperationException; returning an empty array makes the caller's polling
            // simply try again.
            try { return Application.OpenForms.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { return new Form[0]; }
        }

        /// <summary>
        /// 界面脚本：另一线程上等窗体出现，到窗体线程上填值、点按钮、答消息框；等待都有时限，
        /// 脚本结束(或出错)后关掉还开着的窗体，ClientInfo 因而总会返回
        /// </summary>
        sealed class Screen
        {
            /// <summary>
            /// Message boxes already answered are skipped by Find, so the next Answer cannot pick
            /// up a box that is closing but still listed.
            /// </summary>
            readonly HashSet<Form> answered = new HashSet<Form>();
            /// <summary>
            /// Set by Run's finally once ClientInfo has returned; it is read by the driver thread
            /// and by Appears, hence volatile.
            /// </summary>
            volatile bool done;

            public static string Run(Func<string> call, Action<Screen> script)
            {
                Exception error = null;
                Screen screen = new Screen();
                // The driver runs the script, records a failure, and then cleans up: for up to 30
                // s it waits, and after 5 s it closes every open form every 300 ms, newest first,
                // waiting for each modal loop to end; exceptions here are swallowed because forms
                // can vanish between listing and closing.
                Thread driver = new Thread(() =>
                {
                    try { script(screen); }
                    catch (Exception ex) { error = ex; }
                    // 脚本自己关列表时不再关第二次；要关时从最上层的框关起
                    for (Stopwatch sw = Stopwatch.StartNew(); !screen.done && sw.ElapsedMilliseconds < 30000; Thread.Sleep(300))
                        if (sw.ElapsedMilliseconds > 5000) foreach (Form f in Enumerable.Reverse(Open())) try { screen.Close(f); screen.Ended(f); } catch (Exception) { }
                }) { IsBackground = true };
                driver.Start();
                // ClientInfo runs on the calling thread, which shows the forms and blocks in their
                // modal loops until the script or the driver closes them.
                try { return call(); }
                finally
                {
                    // Setting done stops the driver's cleanup loop and ends any Appears still
                    // waiting; a script error is rethrown only after ClientInfo has returned, so
                    // the test fails but does not hang.
                    screen.done = true;
                    driver.Join(30000);
                    if (error != null) throw new Exception("界面脚本失败: " + error.Message, error);
                }
            }

            public T Until<T>(Func<T> get, Func<T, bool> ok)
            {
                T value = get();
                // Polls every 100 ms for up to 15 s and returns the last value even when it never
                // satisfied ok; callers either assert on it or, as WaitForm does, turn null into
                // an exception.
                for (Stopwatch sw = Stopwatch.StartNew(); !ok(value) && sw.ElapsedMilliseconds < 15000; value = get()) Thread.Sleep(100);
                return value;
            }

            // Mono 的窗体先可见后 Load，Shown 之后再动它
            Form Find(Func<Form, bool> match)
            {
                return Open().FirstOrDefault(f => !f.IsDisposed && f.Visible && Field(f, "shown_raised") && !answered.Contains(f) && match(f));
            }

            /// <summary>
            /// Reads a non-public bool field of Form by name via reflection; if the running Windows
            /// Forms has no field of that name, GetField yields null and the call throws.
            /// </summary>
            static bool Field(Form f, string name) { return (bool)typeof(Form).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f); }

            // 等模态框的 ShowDialog 返回：Mono 下它还没退出时关外层窗体，外层的 ShowDialog 就再也不返回
            public void Ended(Form dialog) { Until(() => Field(dialog, "is_modal"), modal => !modal); }

            public void Closes(Form dialog, string button)
            {
                Click(dialog, button);
                // Used for buttons that close a modal dialog: Click only queues the press, so
                // waiting for is_modal to clear makes the next step run after ShowDialog has
                // returned.
                Ended(dialog);
            }

            Form WaitForm(Func<Form, bool> match) { return Until(() => Find(match), f => f != null) ?? throw new TimeoutException("窗体没有出现"); }

            public T Wait<T>() where T : Form { return (T)WaitForm(f => f is T); }

            // ClientInfo 返回之前 T 是否出现
            public bool Appears<T>() where T : Form { return Until(() => Find(f => f is T) != null, seen => seen || done); }

            // 等下一个消息框，关掉它并返回其文字
            public string Answer()
            {
                // The message box is matched by its type name, and its text is read from a private
                // field after it has closed.
                Form box = WaitForm(f => f.GetType().Name == "MessageBoxForm");
                answered.Add(box);
                Close(box);
                Ended(box);
                return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            }

            // 点打印按钮，打印对话框点确定，返回打印出的文件
            public string Print(Form list, string button)
            {
                string folder = Path.Combine(TestEnv.Dir, "prints");
                Directory.CreateDirectory(folder);
                // The folder is listed before the click, so exactly one new file must appear;
                // Single throws if there are none or several.
                string[] before = Directory.GetFiles(folder);
                Click(list, button);
                Form dialog = WaitForm(f => f.Text == "Print");
                // PrintBill is taken while the Print dialog is up, so the test can then wait for
                // its own modal loop to end after OK.
                PrintBill bill = Open().OfType<PrintBill>().First();
                Closes(dialog, "OK");
                Ended(bill);
                return File.ReadAllText(Directory.GetFiles(folder).Except(before).Single());
            }

            public R On<R>(Form form, Func<R> f)
            {
                // BeginInvoke with a 15 s wait is used so that a UI thread that never answers
                // fails the test with TimeoutException instead of blocking it.
                IAsyncResult call = form.BeginInvoke(f);
                if (!call.AsyncWaitHandle.WaitOne(15000)) throw new TimeoutException("窗体线程不答");
                return (R)form.EndInvoke(call);
            }

            // 异步点：按钮可能打开模态框
            public void Click(Form form, string button) { form.BeginInvoke((Action)(() => Control<Button>(form, button).PerformClick())); }

            public void Close(Form form) { form.BeginInvoke((Action)form.Close); }

            /// <summary>
            /// Set runs synchronously on the form's thread, so the text is in place before the next
            /// Click is queued.
            /// </summary>
            public void Set(Form form, string name, string text) { On(form, () => Control<Control>(form, name).Text = text); }

            static T Control<T>(Control parent, string name) where T : Control
            {
                // The search is depth first and matches either Name or Text, so buttons such as
                // "OK" or "Cancel" are found by caption; the first match in control order wins,
                // and it returns null when none match.
                return parent.Controls.Cast<Control>().Select(c => c.Name == name || c.Text == name ? c as T : Control<T>(c, name)).FirstOrDefault(c => c != null);
            }

            // 列表各行，格子用 | 连起来
            public List<string> Rows(Form list)
            {
                // Null cells join as empty text, which produces the "||" seen in rows such as
                // "1|销售单(系统)|否|系统样式||否||系统样式".
                return On(list, () => Control<DataGridView>(list, "dGridView").Rows.Cast<DataGridViewRow>()
                    .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToList());
            }

            // 当前单元格放到编号为 id 的行上
            public void Select(Form list, int id)
            {
                On(list, () =>
                {
                    DataGridView grid = Control<DataGridView>(list, "dGridView");
                    // The first cell must hold a boxed int equal to id, otherwise the cast or
                    // First throws, and EndInvoke in On rethrows that exception on the script
                    // thread.
                    return grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => (int)r.Cells[0].Value == id).Cells[0];
                });
            }
        }
    }
}
