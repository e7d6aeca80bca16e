using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Xunit;

namespace JalnoVan.Tests
{
    public class SoaTests
    {
        public SoaTests()
        {
            TestEnv.StartSoa();
        }

        [Fact]
        public void CheckUserByToken_SetsPrintAddressesForKnownToken()
        {
            AppUtil.RentId = 0;
            AppUtil.BarCodeSoaUrl = null;
            Assert.Equal(1, new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "tok-demo-7", CurrentRentId = 1001 }));
            Assert.StartsWith("http://127.0.0.1:" + TestEnv.SoaPort + "/", AppUtil.BarCodeSoaUrl);
            Assert.Equal(0, new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "no-such-token" }));
            Assert.Equal(0, new BLLBarCode().CheckUserByToken(new FrmArgs() { CurrentToken = "" }));
        }
    }
}
