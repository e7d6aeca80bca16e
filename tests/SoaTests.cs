/*
 * Calls the client's SOA business layer (BLLBarCode, Loger and the ERP caller) against the back
 * end that TestEnv starts, and checks the data and settings it returns. The static AppUtil fields
 * carry the tenant, user and service addresses between calls. Most tests therefore run Login
 * first, which sets the tenant and lets CheckUserByToken fill in the print addresses. Requests are
 * checked through TestEnv.SoaLog, and the case without the EPC.SOA.URL setting runs in a separate
 * AppDomain.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Xunit;
using Zenberex.BelreMex.Contract.Data;

namespace JalnoVan.Tests
{
    public class SoaTests
    {
        /// <summary>
        /// Runs before each test, since xUnit builds a new instance per test.
        /// </summary>
        public SoaTests()
        {
            TestEnv.StartSoa();
        }

        /// <summary>
        /// As Printer.ClientInfo does: the tenant of the request, then the print addresses from the token.
        /// </summary>
        static void Login()
        {
            AppUtil.RentId = 1001;
            AppUtil.ChainId = 2001;
            AppUtil.ErpUserId = 7;
            // The known token must yield 1, which also sets the print addresses that later calls
            // use.
            Assert.Equal(1, new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "tok-demo-7" }));
        }

        [Fact]
        public void CheckUserByToken_SetsPrintAddressesForKnownToken()
        {
            // Cleared first so the asserts see values set by this call, not left over from another
            // test.
            AppUtil.RentId = 0;
            AppUtil.BarCodeSoaUrl = null;
            Assert.Equal(1, new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "tok-demo-7", CurrentRentId = 1001 }));
            Assert.StartsWith("http://127.0.0.1:" + TestEnv.SoaPort + "/", AppUtil.BarCodeSoaUrl);
            // An unknown or empty token yields 0.
            Assert.Equal(0, new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "no-such-token" }));
            Assert.Equal(0, new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "" }));
        }

        [Fact]
        public void SOACheck_SwitchesToBackupDataCentreOnlyWhenItDoesNotAnswer()
        {
            Login();
            // AppUtil is shared static state, so IsBak is reset here and again in finally.
            AppUtil.IsBak = 0;
            try
            {
                // While the back end answers, SOACheck keeps the primary data centre address.
                new BLLBarCode().SOACheck();
                Assert.Equal(0, AppUtil.IsBak);
                Assert.EndsWith("/DataCenter", AppUtil.XunPeiSoaUrl);

                // Once it is stopped, SOACheck switches to the backup: IsBak becomes 1 and the
                // address ends in DataCenterB.
                TestEnv.StopSoa();
                new BLLBarCode().SOACheck();
                Assert.Equal(1, AppUtil.IsBak);
                Assert.EndsWith("/DataCenterB", AppUtil.XunPeiSoaUrl);

                // ERP 不可达：失败信息带请求ID
                RequestPacket request = new RequestPacket("GetRoute");
                // A direct ERP call to the stopped back end gives a negative State and a message
                // ending with the request's Id, and GetRoute returns null.
                ResponsePacket response = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl).Entrance(request);
                Assert.True(response.State < 0);
                Assert.EndsWith("请求ID:" + request.Id, response.Message);
                Assert.Null(new BLLBarCode().GetRoute());
            }
            finally
            {
                AppUtil.IsBak = 0;
                // Restarted in finally so that other tests find it running even after a failed
                // assertion.
                TestEnv.StartSoa();
            }
        }

        [Fact]
        public void BarCodeQueries_ReadWhatTheBackEndHolds()
        {
            Login();
            BLLBarCode bll = new BLLBarCode();
            Assert.Equal(1, bll.GetBarCodeMasterInFo("1", "SS20261218001").Rows.Count);
            DataTable detail = bll.GetBarCodeDetailInFo("1", "SS20261218001");
            Assert.Equal(new[] { "P-0001", "P-0003" }, detail.Rows.Cast<DataRow>().Select(r => r["prodcode"].ToString()));

            Assert.Equal("2001", bll.GetBindsChainInFo("demo").Rows[0]["chainid"].ToString());
            Assert.Equal("7", bll.CheckUser("demo", "123456").Rows[0]["userid"].ToString());

            DataTable styles = bll.GetReportStyle("1");
            // reportid reads as int and reports as a byte array.
            Assert.Equal(new[] { 1, 2 }, styles.Rows.Cast<DataRow>().Select(r => (int)r["reportid"]));
            Assert.IsType<byte[]>(styles.Rows[0]["reports"]);

            Assert.Equal("tok-clerk-8", BLLBarCode.GetLoginTokenByUser(8));

            Assert.Equal(2, bll.GetRoute().Rows.Count);
            Assert.Equal(2, bll.GetStore().Rows.Count);
            DataTable returns = bll.GetReturnInfo("2026-12-05", "2026-12-31", "", "", "", "");
            Assert.Equal("TH20261210001", returns.Rows.Cast<DataRow>().Single()["docno"]);
        }

        [Fact]
        public void BindTextList_SearchesTheFieldOfEachTag()
        {
            Login();
            // The padded text still finds both names, a lower-case tag such as code still works,
            // and each matching row gives one entry, duplicates included. PRICE returns an empty
            // list.
            Assert.Equal(new object[] { "机油滤清器", "空气滤清器" }, BLLBarCode.BindTextList("PRODNAME", " 滤清器 ").ToArray());
            Assert.Equal(new object[] { "P-0002" }, BLLBarCode.BindTextList("code", "0002").ToArray());
            Assert.Equal(new object[] { "博世", "博世" }, BLLBarCode.BindTextList("SUPPLYNAME", "博世").ToArray());
            Assert.Equal(new object[] { "B区05" }, BLLBarCode.BindTextList("ADRESS", "B区").ToArray());
            Assert.Equal(new object[] { "17801-21050" }, BLLBarCode.BindTextList("DRAWINGNO", "17801").ToArray());
            Assert.Equal(new object[] { "卡罗拉", "卡罗拉" }, BLLBarCode.BindTextList("FITCARNAME", "卡罗").ToArray());
            Assert.Empty(BLLBarCode.BindTextList("PRICE", "1"));
        }

        [Fact]
        public void Loger_WritesToEpcLogActions_AndFailsQuietlyWithoutEpcUrl()
        {
            Login();
            // After Login, the shown text begins with an error code that contains the tenant 1001.
            Assert.True(Loger.WriteServerLog("服务端日志", "SoaTests.WriteServerLog"));
            string shown = new InvalidOperationException("boom").ErrorLogHandle("客户端异常", "p1");
            Assert.StartsWith("客户端异常错误码(1001", shown);
            Assert.True(SoaLogHas("/EPC LogManageAction.AddClientLog(", "actionname=SoaTests.WriteServerLog"));
            Assert.True(SoaLogHas("/EPC LogManageAction.AddClientLogPlus(", "logex=boom", "Parameters=p1"));

            // 没有 EPC.SOA.URL(AppSettings 在 Mono 下只读，故另起一个配置里没有它的 AppDomain)：返回 false，不抛异常
            string config = Path.GetTempFileName();
            // The copy differs only in that the EPC.SOA.URL key is renamed, so it cannot be found.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"EPC.SOA.URL\"", "\"EPC.SOA.URL.off\""));
            // ApplicationBase is TestEnv.Dir so that the new domain loads the same assemblies.
            AppDomain domain = AppDomain.CreateDomain("no-epc-url", null, new AppDomainSetup() { ApplicationBase = TestEnv.Dir, ConfigurationFile = config });
            try
            {
                // Results come back through domain data, because DoCallBack returns nothing.
                domain.DoCallBack(LogWithoutEpcUrl);
                Assert.Null(domain.GetData("url"));
                Assert.Equal(false, domain.GetData("written"));
                Assert.StartsWith("客户端异常错误码(", (string)domain.GetData("shown"));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        static void LogWithoutEpcUrl()
        {
            // Stores the url it reads, what WriteServerLog returned and the handled text, for the
            // calling domain to check.
            AppDomain.CurrentDomain.SetData("url", ConfigurationManager.AppSettings["EPC.SOA.URL"]);
            AppDomain.CurrentDomain.SetData("written", Loger.WriteServerLog("服务端日志", "SoaTests.NoUrl"));
            AppDomain.CurrentDomain.SetData("shown", new Exception("x").ErrorLogHandle("客户端异常"));
        }

        /// <summary>
        /// Whether the stand-in logged a request line holding all the texts (waits up to 5 s).
        /// </summary>
        static bool SoaLogHas(params string[] texts)
        {
            // 50 tries 100 ms apart give the 5 s limit, so a request logged shortly after the call
            // still counts.
            for (int i = 0; i < 50; i++)
            {
                lock (TestEnv.SoaLog)
                {
                    // A line must contain every one of the texts, not just one.
                    if (TestEnv.SoaLog.Any(l => texts.All(l.Contains))) return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
