/*
 * Runs the client's call-recording flow against local doubles. CCBll.AddCall stores calls in the
 * SoundList table, and the SoundList form pages and plays those rows. CCBll.SoundsPost uploads
 * each unsent wav through AliUploader and reports the record to the backend double; AliUploader is
 * also checked on its own. Uploaded objects land as files under Bucket, and SavedRecords parses
 * the backend's request log, TestEnv.SoaLog, to see what was sent. The tests share the database
 * file, the bucket folder and the CCBll.Uploading flag, so the constructor resets the database and
 * the public-read marker before each test, and the upload test puts the flag back itself.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Client.BELROBEX.CC301;
using Client.BELROBEX.Controls;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalnoVan.Tests
{
    public class CallRecordTests
    {
        // 测试运行器下 Application.StartupPath 是运行器的文件夹，DBer.fileName 指向那里的 sound\sounds.db
        static readonly string SoundDir = Path.Combine(Application.StartupPath, "sound");
        /// <summary>
        /// Folder the uploader writes objects into. An object key such as sounds/1001/2001/c.wav is
        /// a relative path under it, and the returned address is PublicHost plus that key, so
        /// stripping PublicHost from an address gives the file to check.
        /// </summary>
        static readonly string Bucket = Path.Combine(TestEnv.Dir, "oss", "belremex");
        const string PublicHost = "https://belremex.oss-cn-qingdao.aliyuncs.com/";

        /// <summary>
        /// xUnit builds a new instance for every test, so each one starts with the backend double
        /// running, no sounds.db, a bucket marked public-read and RentId reset to 0, before
        /// CheckUserByToken sets up the session.
        /// </summary>
        public CallRecordTests()
        {
            TestEnv.StartSoa();
            Directory.CreateDirectory(SoundDir);
            File.Delete(Path.Combine(SoundDir, "sounds.db"));
            Directory.CreateDirectory(Bucket);
            // The presence of this empty marker file is what makes the uploader return public
            // addresses; the AliUploader test deletes it to get signed ones instead.
            File.WriteAllText(Path.Combine(Bucket, ".public-read"), "");
            AppUtil.RentId = 0;
            new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "tok-demo-7", CurrentRentId = 1001 });
        }

        [Fact]
        public void AddCall_StoresCustomerOrUnknownSkipsBlankPhoneAndCounts()
        {
            // 库文件还没有时先读，会留下一个空文件；之后记录照样要存得进去
            MessageOf(() => CCBll.GetCallCount());
            Assert.Null(MessageOf(() =>
            {
                // The first phone belongs to a known customer, the second is unknown and passes
                // false, and the third is only spaces and must not be stored, so the count is 2.
                CCBll.AddCall("13800000001", "/rec/a.wav", 1001, 2001, 3001, 7);
                CCBll.AddCall("13900000009", "/rec/b.wav", 1001, 2001, 3001, 7, false);
                CCBll.AddCall("   ", "/rec/c.wav", 1001, 2001, 3001, 7);
            }));
            Assert.Equal(2, CCBll.GetCallCount());

            // Ordering by PHONE puts 138… before 139…, so row 0 is the known customer and row 1
            // the unknown one.
            DataTable dt = DBer.ExecuteDatable("select * from SoundList order by PHONE");
            DataRow known = dt.Rows[0], unknown = dt.Rows[1];
            // Integer columns come back as long, hence the L suffixes. UPSTATE 0 marks a call not
            // yet uploaded, and the three numeric arguments land in RENT, CHAIN and XPARTS in that
            // order. The false passed for the unknown call appears as STATE 0, against 1 by
            // default.
            Assert.Equal(new object[] { "13800000001", "顺达汽修厂", 501L, "王师傅", 601L, "张三", 7L, 1L, "/rec/a.wav", 0L, 1001L, 2001L, 3001L },
                Cells(known, "PHONE,CNAME,CID,LNAME,LID,USERNAME,USERID,STATE,SOUNDID,UPSTATE,RENT,CHAIN,XPARTS"));
            Assert.Equal(new object[] { "unknown", 0L, "unknown", 0L, "张三", 0L }, Cells(unknown, "CNAME,CID,LNAME,LID,USERNAME,STATE"));
        }

        [Fact]
        public void SoundList_PagesNewestFirstPlaysStopsAndReportsMissingFile()
        {
            string wav = WriteWav("list.wav", 1);
            DBer.CheckFile();
            StringBuilder sql = new StringBuilder("insert into SoundList(NGUID,PHONE,CNAME,STATE,SOUNDID,UPSTATE,CDATE) values ");
            // Builds one insert of 32 rows. Row i has phone 1380000 plus i in two digits, STATE i
            // % 2 and a CDATE whose seconds are i, so row 31 is newest. Only row 31 (a real wav)
            // and row 30 (a path that does not exist) have a file; the rest have an empty SOUNDID.
            for (int i = 0; i < 32; i++)
            {
                string file = i == 31 ? wav : i == 30 ? wav + ".gone" : "";
                sql.AppendFormat("{0}('n{1}','1380000{1:00}','c{1}',{2},'{3}',0,'2026-12-01 10:00:{1:00}')", i == 0 ? "" : ",", i, i % 2, file);
            }
            DBer.ExecuteNonQuery(sql.ToString());

            using (SoundList form = new SoundList())
            {
                Assert.Null(MessageOf(() => { form.Show(); Application.DoEvents(); }));
                DataGridView grid = Get<DataGridView>(form, "Dgvlist");
                WinFormPager pager = Get<WinFormPager>(form, "Pager1");
                // 30 rows on page 1 and 2 pages for 32 rows mean pages of 30. Newest first puts
                // row 31 (STATE 1, shown as 是) above row 30 (STATE 0, shown as 否).
                Assert.Equal(30, grid.Rows.Count);
                Assert.Equal(2, pager.PageCount);
                Assert.Equal(new object[] { "138000031", "是", "138000030", "否" },
                    new[] { grid["phone", 0].Value, grid["statename", 0].Value, grid["phone", 1].Value, grid["statename", 1].Value });

                pager.GoPage(2);
                // Page 2 holds the two oldest rows, still newest first.
                Assert.Equal(new object[] { "138000001", "138000000" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["phone"].Value));
                pager.GoPage(1);

                // Row 0 is the real wav, so play and stop raise no message. Row 1's file is gone,
                // which play reports. Row 2 (i = 29) has an empty SOUNDID, which stop reports as
                // no recording.
                Assert.Null(ClickCell(grid, "play", 0));
                Assert.Null(ClickCell(grid, "stop", 0));
                Assert.Equal("文件不存在，或已被删除或移动！", ClickCell(grid, "play", 1));
                Assert.Equal("找不到录音文件！", ClickCell(grid, "stop", 2));
                form.Close();
            }
        }

        [Fact]
        public void SoundsPost_UploadsUnsentCallsOnceAndKeepsFailedSavesForNextPass()
        {
            string wav = WriteWav("post.wav", 2);
            // Remembers where the backend log stands, so later lookups see only this test's
            // requests.
            int from = TestEnv.SoaLog.Count;
            Assert.Null(MessageOf(() =>
            {
                CCBll.AddCall("13800000001", wav, 1001, 2001, 3001, 7);
                CCBll.AddCall("13800000002", wav + ".gone", 1001, 2001, 3001, 7, false);
            }));

            // 后端不通：保存失败，记录留到下一次
            TestEnv.StopSoa();
            // Waits up to 5 s (50 × 100 ms) for the port to stop answering, so this SoundsPost
            // really meets a dead backend.
            for (int i = 0; i < 50 && TestEnv.Answers(TestEnv.SoaPort); i++) System.Threading.Thread.Sleep(100);
            CCBll.SoundsPost();
            Assert.Equal(2, DBer.ExecuteDatable("select * from SoundList where UPSTATE=0").Rows.Count);

            TestEnv.StartSoa();
            // While Uploading is 1, SoundsPost sends nothing. SavedRecords with count 0 returns at
            // once, so the check looks at the log right after the call.
            CCBll.Uploading = 1; // 上一次还在传
            CCBll.SoundsPost();
            Assert.Empty(SavedRecords(from, 0));
            CCBll.Uploading = 0;
            // 录音上传失败：这条不提交，留到下一次
            string blocked = Path.Combine(Bucket, "sounds", "1001");
            if (Directory.Exists(blocked)) Directory.Delete(blocked, true);
            // A plain file named 1001 where the folder sounds/1001 must go makes the wav upload
            // fail. That call is therefore not saved and stays at UPSTATE 0, while the call with
            // the missing file, which has nothing to upload, goes through.
            File.WriteAllText(blocked, "");
            CCBll.SoundsPost();
            File.Delete(blocked);
            Assert.Single(DBer.ExecuteDatable("select * from SoundList where UPSTATE=0").Rows.Cast<DataRow>());
            // With the blocking file gone, this pass uploads and saves the remaining call.
            CCBll.SoundsPost();
            DataTable rows = DBer.ExecuteDatable("select * from SoundList order by PHONE");
            // Row 0 (…01) is uploaded with LENTIME "2", the wav's 2 seconds. Row 1, whose file is
            // missing, is still marked uploaded, with length "0".
            Assert.Equal(new object[] { 1L, "2", 1L, "0" }, Cells(rows.Rows[0], "UPSTATE,LENTIME").Concat(Cells(rows.Rows[1], "UPSTATE,LENTIME")));

            JArray saved = SavedRecords(from, 2);
            Assert.Equal(2, saved.Count);
            JToken sent = saved.Single(r => (string)r["phone"] == "13800000001");
            // The object key is sounds/rent/chain/year/month/NGUID.wav, with the month written
            // without a leading zero.
            string key = "sounds/1001/2001/" + DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + rows.Rows[0]["NGUID"] + ".wav";
            Assert.Equal(new[] { PublicHost + key, "2", "顺达汽修厂", "王师傅", "1" },
                new[] { (string)sent["url"], (string)sent["lentime"], (string)sent["customername"], (string)sent["linkname"], (string)sent["state"] });
            Assert.Equal(rows.Rows[0]["CDATE"], (string)sent["calltime"]);
            // The bucket file must be a byte-for-byte copy of the local recording.
            Assert.Equal(File.ReadAllBytes(wav), File.ReadAllBytes(Path.Combine(Bucket, key)));
            JToken missing = saved.Single(r => (string)r["phone"] == "13800000002");
            // A call without a file is sent with an empty url, length 0 and the state 0 that its
            // false argument gave it.
            Assert.Equal(new[] { "", "0", "0" }, new[] { (string)missing["url"], (string)missing["lentime"], (string)missing["state"] });

            // Nothing is left at UPSTATE 0, so no new record is sent. Waiting for 3 still yields 2
            // after the 5 s limit, and the flag is back at 0.
            CCBll.SoundsPost();
            Assert.Equal(2, SavedRecords(from, 3).Count);
            Assert.Equal(0, CCBll.Uploading);
        }

        [Fact]
        public void AliUploader_StoresObjectsReturnsAddressesAndDeletesOnlyBucketObjects()
        {
            AliUploader uploader = new AliUploader();
            byte[] png = { 1, 2, 3 };
            // The key is the folder with backslashes turned into slashes, plus 32 hex characters
            // and the original extension.
            string image = uploader.ImageUpload(@"img\logo\", "a.png", "image/png", new MemoryStream(png));
            Assert.Matches("^" + PublicHost + "img/logo/[0-9a-f]{32}\\.png$", image);
            Assert.Equal(png, File.ReadAllBytes(Path.Combine(Bucket, image.Substring(PublicHost.Length))));
            string doc = uploader.Upload("doc/", "b.txt", "备注", "text/plain", new MemoryStream(png));
            Assert.Matches("^" + PublicHost + "doc/[0-9a-f]{32}\\.txt$", doc);
            // An empty folder puts the object at the bucket root.
            Assert.Matches("^" + PublicHost + "[0-9a-f]{32}\\.txt$", uploader.Upload("", "b.txt", "备注", "text/plain", new MemoryStream(png)));
            string wav = WriteWav("oss.wav", 1);
            // SoundUpLoad puts its key under sounds, which already carries the leading slash. A
            // local file that does not exist gives an empty string.
            Assert.Equal(PublicHost + "sounds/1001/2001/c.wav", uploader.SoundUpLoad("/1001/2001/c.wav", wav));
            Assert.True(File.Exists(Path.Combine(Bucket, "sounds/1001/2001/c.wav")));
            Assert.Equal("", uploader.SoundUpLoad("d.wav", wav + ".gone"));

            // 私有的 bucket 给签名地址
            File.Delete(Path.Combine(Bucket, ".public-read"));
            // Without the marker, the result is a file URI whose local path exists, rather than
            // the public address.
            Uri signed = new Uri(uploader.SoundUpLoad("e.wav", wav));
            Assert.True(signed.IsFile && File.Exists(signed.LocalPath));

            Assert.True(uploader.ImageDelete(image));
            Assert.False(File.Exists(Path.Combine(Bucket, image.Substring(PublicHost.Length))));
            string docFile = Path.Combine(Bucket, doc.Substring(PublicHost.Length));
            // An address on another host is not treated as a bucket object: the call still returns
            // true but the file stays. An empty address also returns true.
            Assert.True(uploader.ImageDelete(doc.Replace(PublicHost, "https://cdn.example.com/")));
            Assert.True(File.Exists(docFile));
            Assert.True(uploader.ImageDelete(""));
        }

        /// <summary>
        /// At 8 kHz, 16-bit mono, one second is 16000 bytes, so seconds × 16000 zero bytes make a
        /// silent recording of exactly that length. SoundsPost reports this length as LENTIME, e.g.
        /// "2" for two seconds.
        /// </summary>
        static string WriteWav(string name, int seconds)
        {
            string file = Path.Combine(TestEnv.Dir, "calls", name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (WaveFileWriter writer = new WaveFileWriter(file, new WaveFormat(8000, 16, 1)))
            {
                writer.Write(new byte[16000 * seconds], 0, 16000 * seconds);
            }
            return file;
        }

        /// <summary>
        /// 后端替身收到的通话记录(它为每个请求打印一行 action(参数))：等到有 count 条，至多 5 秒
        /// </summary>
        static JArray SavedRecords(int from, int count)
        {
            // Polls up to 51 times, 100 ms apart, and stops early once count records are seen. The
            // text between "(" and ") -> " of each AddSoundRecord line becomes one JObject, with
            // each comma-separated pair split at its first '='.
            for (int i = 0; ; i++)
            {
                JArray saved;
                lock (TestEnv.SoaLog)
                    saved = new JArray(TestEnv.SoaLog.Skip(from).Where(l => l.Contains(" DataCoreAction.AddSoundRecord(")).Select(l =>
                        new JObject(Regex.Match(l, @"\((.*)\) -> ").Groups[1].Value.Split(',').Select(p => p.Split(new[] { '=' }, 2)).Select(p => new JProperty(p[0], p[1])))));
                if (saved.Count >= count || i == 50) return saved;
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns the cells in the order the names are given, so they compare directly with an
        /// expected object array.
        /// </summary>
        static object[] Cells(DataRow row, string columns)
        {
            return columns.Split(',').Select(c => row[c]).ToArray();
        }

        static T Get<T>(object owner, string field)
        {
            // Reads a private instance field of the form by name; a wrong name makes GetField
            // return null and the call throw.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static string ClickCell(DataGridView grid, string column, int row)
        {
            // Calls the protected OnCellContentClick through reflection, so the form's
            // CellContentClick handler runs as it would for a real click. Returns the text of the
            // last message box raised.
            return MessageOf(() => typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns[column].Index, row) }));
        }

        /// <summary>
        /// 执行 action；其间弹出的消息框由计时器读出文字后关掉，返回最后一个的文字(没有时为 null)
        /// </summary>
        static string MessageOf(Action action)
        {
            return Ui.ClosingMessageBoxes(action).LastOrDefault();
        }
    }
}
