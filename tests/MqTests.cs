using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Client.BELROBEX.BLL;
using Client.BELROBEX.Cmd;
using Newtonsoft.Json;
using Xunit;

namespace JalnoVan.Tests
{
    /// <summary>The remote print and payment listeners on the real broker (stubs/activemq).</summary>
    public class MqTests
    {
        private const string Host = "tcp://127.0.0.1:61613";
        private static readonly string Mac = new MacHelper().GetFirstMacAddress();
        /// <summary>
        /// Eight hex characters from a fresh Guid, shared by all payment topics created in this
        /// run.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

        public MqTests()
        {
            TestEnv.StartSoa();
        }

        [Fact]
        public void RemotePrint_PrintsRequestPublishedOnItsTopic()
        {
            var printer = new RemotePrinter();
            var events = Listen(a => printer.OnReceiveEvent += a);
            // The macs list contains this machine's MAC, so the listener accepts it as a print
            // host and replies with its topic name.
            Assert.Equal("远程主机打印连接创建成功->print_1001_" + Mac, printer.PrintListen(RemoteRequest(1001, Host, "AABBCCDDEEFF," + Mac)));
            string folder = Path.Combine(TestEnv.Dir, "prints");
            Directory.CreateDirectory(folder);
            var before = Directory.GetFiles(folder);

            // The published request uses DES-encrypted ids, the bill 9001 with layout 2, ispopup
            // "1" and one copy, which the listener prints without showing a window.
            Publish("print_1001_" + Mac, JsonConvert.SerializeObject(new
            {
                rentid = BLLBarCode.DesEncrypt("1001"), chainid = BLLBarCode.DesEncrypt("2001"), localrentid = "1001", localchainid = "2001",
                token = "tok-demo-7", flagid = "1", id = "9001", rdlcid = "2", ispopup = "1", num = "1"
            }));
            // The first event echoes receipt of the message, and a second event, allowed up to 30
            // s, reports the print status.
            Assert.StartsWith("[print_1001_" + Mac + "]远程主机接收-->", Next(events));
            Assert.Contains(" status:True,clientid", Next(events, 30000));
            Assert.Contains("9001 | SS20261218001", File.ReadAllText(Directory.GetFiles(folder).Except(before).Single()));
        }

        [Fact]
        public void RemotePrint_AnswersConnectedLostWrongMacAndNoHost()
        {
            var printer = new RemotePrinter();
            string name = "print_1002_" + Mac;
            // An empty macs list is accepted; a second request while connected only reports the
            // existing connection, and after the connection is closed the same request connects
            // again.
            Assert.Equal("远程主机打印连接创建成功->" + name, printer.PrintListen(RemoteRequest(1002, Host, "")));
            Assert.Equal("远程主机打印已连接，不需要重连->" + name, printer.PrintListen(RemoteRequest(1002, Host, "")));
            RemotePrinter.cons[name].Conn.CloseConnection();
            Assert.Equal("远程主机打印连接创建成功->" + name, printer.PrintListen(RemoteRequest(1002, Host, "")));
            Assert.True(RemotePrinter.cons[name].IsStart);

            // A non-empty macs list without this machine's MAC is refused and names the MAC, and a
            // null host is refused before any connection is made.
            Assert.Equal("此MAC地址不是打印主机->" + Mac, printer.PrintListen(RemoteRequest(1003, Host, "AABBCCDDEEFF")));
            Assert.Equal("服务器地址不存在", printer.PrintListen(RemoteRequest(1004, null, "")));
        }

        [Fact]
        public void RemotePrint_ShowConnectionsAndRestConnReconnect()
        {
            var printer = new RemotePrinter();
            string name = "print_1005_" + Mac;
            printer.PrintListen(RemoteRequest(1005, Host, ""));
            var events = Listen(a => printer.OnReceiveEvent += a);

            printer.ShowConnections();
            // Drain takes only the events already queued, without waiting; the line for this topic
            // reports status, connect count 1, host and a ClientId starting with "c".
            Assert.Contains(Drain(events), m => m.StartsWith("订阅头:" + name + ",状态:正常,连接次数:1,主机:" + Host + ",ClientId:c"));
            string oldClient = RemotePrinter.cons[name].ClientId;
            // RestConn reconnects with a new ClientId and raises the count to 2, and messages are
            // still delivered afterwards.
            printer.RestConn();
            Assert.Contains(Drain(events), m => m.StartsWith("订阅头:" + name + ",状态:正常,连接次数:2,"));
            Assert.NotEqual(oldClient, RemotePrinter.cons[name].ClientId);
            Publish(name, "ping");
            Assert.Equal("[" + name + "]远程主机接收-->ping", Next(events));
        }

        [Fact]
        public void RemotePrint_ReconnectsByItselfAfterBrokerRestart()
        {
            var printer = new RemotePrinter();
            string name = "print_1006_" + Mac;
            printer.PrintListen(RemoteRequest(1006, Host, ""));
            var events = Listen(a => printer.OnReceiveEvent += a);
            var connection = RemotePrinter.cons[name];

            Broker("restart");
            // After the broker restart the listener has to reconnect by itself, which shows as
            // RestCount 2 within 40 s.
            Assert.True(WaitFor(() => connection.IsStart && connection.RestCount == 2, 40000), "no reconnect after the broker restart");
            Publish(name, "ping");
            Assert.Equal("[" + name + "]远程主机接收-->ping", Next(events));
        }

        [Fact]
        public void Payment_NoticeRaisesMessageAndSpeechText()
        {
            var payment = new PaymentNotification();
            var events = Listen(a => payment.OnReceiveEvent += a);
            string topic = "pay_" + Run + "_a";
            Assert.Equal(topic, payment.Listen(PaymentRequest(topic, "", "", "9", "1")));

            Publish(topic, Notice("SS", "202612180001", "5", "88.50"));
            string nl = Environment.NewLine + Environment.NewLine;
            // Each event has three parts joined by "&_&": display text, speech text and speech
            // domain. For doc type SS the display shows the first eight characters of doc_docno,
            // and the speech spells the same digits separated by commas.
            Assert.Equal("总店" + nl + " 销售单20261218 88.50" + nl + " 客户：张三"
                + "&_&张三在总店 销售单2,0,2,6,1,2,1,8,支付成功。到账金额88.50&_&http://127.0.0.1/tts", Next(events));
            Publish(topic, Notice("AP", "202612180002", "5", "已到账"));
            // For doc type AP no document number appears, and the money field is shown as given.
            Assert.Equal("总店" + nl + " 收款码牌 已到账" + nl + " 客户：张三&_&张三在总店 收款码牌支付成功。&_&http://127.0.0.1/tts", Next(events));
            payment.StopListen();
        }

        [Fact]
        public void Payment_RemindTypeDropsOnlineOrdersForOtherUsers()
        {
            var cashier = new PaymentNotification();
            var cashierEvents = Listen(a => cashier.OnReceiveEvent += a);
            string topic = "pay_" + Run + "_b";
            // With remind_type "1" and value "7,8" the SQ notice is dropped and the SS notice is
            // delivered, so the first event carries amount 2.
            cashier.Listen(PaymentRequest(topic, "1", "7,8", "9", "1"));
            Publish(topic, Notice("SQ", "10000001", "5", "1"));
            Publish(topic, Notice("SS", "10000002", "5", "2"));
            Assert.Contains("到账金额2&_&", Next(cashierEvents));

            var salesman = new PaymentNotification();
            var salesmanEvents = Listen(a => salesman.OnReceiveEvent += a);
            topic = "pay_" + Run + "_c";
            // With remind_type "2" and userid 9, the SQ notice for salesman 5 is dropped and the
            // one for salesman 9 is delivered.
            salesman.Listen(PaymentRequest(topic, "2", "", "9", "1"));
            Publish(topic, Notice("SQ", "20000001", "5", "1"));
            Publish(topic, Notice("SQ", "20000002", "9", "2"));
            Assert.Contains("到账金额2&_&", Next(salesmanEvents));
            cashier.StopListen();
            salesman.StopListen();
        }

        [Fact]
        public void Payment_SecondRequestAnswersConnectedAndStopListenStops()
        {
            var payment = new PaymentNotification();
            var events = Listen(a => payment.OnReceiveEvent += a);
            string topic = "pay_" + Run + "_d";
            // A null host is refused, the first valid Listen returns the topic, and a repeated
            // Listen reports that a connection already exists.
            Assert.Equal("服务器地址不存在", payment.Listen(PaymentRequest(topic, "", "", "9", "1", null)));
            Assert.Equal(topic, payment.Listen(PaymentRequest(topic, "", "", "9", "1")));
            Assert.Equal("远程主机打印已连接", payment.Listen(PaymentRequest(topic, "", "", "9", "1")));
            payment.StopListen();

            var other = new PaymentNotification();
            var otherEvents = Listen(a => other.OnReceiveEvent += a);
            other.Listen(PaymentRequest(topic, "", "", "9", "1"));
            Publish(topic, Notice("SS", "30000001", "5", "3"));
            Assert.NotNull(Next(otherEvents));
            // After StopListen only the new listener on the same topic gets the notice; the old
            // queue must stay empty for 1 s.
            Assert.False(events.TryTake(out _, 1000), "a stopped listener still receives");
            other.StopListen();
        }

        private static string RemoteRequest(int rentId, string host, string macs)
        {
            return JsonConvert.SerializeObject(new { cmd = "remoteprint", r = BLLBarCode.DesEncrypt(rentId.ToString()), h = host, macs });
        }

        private static string PaymentRequest(string topic, string remindType, string remindValue, string userId, string systemUserId, string host = Host)
        {
            return JsonConvert.SerializeObject(new
            {
                cmd = "payment", topic_name = topic, clinet_id = topic + "_" + Guid.NewGuid().ToString("N").Substring(0, 6), host,
                remind_type = remindType, remind_type_value = remindValue, userid = userId, system_userid = systemUserId,
                speech_domain = "http://127.0.0.1/tts", voice_account_remind = "1"
            });
        }

        private static string Notice(string docType, string docNo, string salesman, string money)
        {
            return JsonConvert.SerializeObject(new { doc_type = docType, doc_docno = docNo, flag = "0", salesman, cust_name = "张三", money, chain_name = "总店" });
        }

        private static BlockingCollection<string> Listen(Action<Action<string>> subscribe)
        {
            var events = new BlockingCollection<string>();
            subscribe(events.Add);
            return events;
        }

        private static string Next(BlockingCollection<string> events, int ms = 10000)
        {
            Assert.True(events.TryTake(out string message, ms), "no event within " + ms + " ms");
            return message;
        }

        private static string[] Drain(BlockingCollection<string> events)
        {
            // Count is read once, so events arriving while the drain runs are left in the queue.
            return Enumerable.Range(0, events.Count).Select(i => events.Take()).ToArray();
        }

        private static bool WaitFor(Func<bool> condition, int ms)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms) Thread.Sleep(100);
            // The condition is checked once more after the loop, so a success that lands right at
            // the time limit still counts.
            return condition();
        }

        /// <summary>Runs stubs/activemq/start.sh with the command, bounded to two minutes.</summary>
        private static void Broker(string command)
        {
            string dir = TestEnv.Dir;
            while (!File.Exists(Path.Combine(dir, "stubs/activemq/start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            using (Process p = Process.Start(new ProcessStartInfo("bash", Path.Combine(dir, "stubs/activemq/start.sh") + " " + command) { UseShellExecute = false }))
                Assert.True(p.WaitForExit(120000) && p.ExitCode == 0, "start.sh " + command + " failed");
        }

        /// <summary>Publishes one text message on /topic/NAME through STOMP and waits for the broker's receipt.</summary>
        private static void Publish(string topic, string body)
        {
            using (var client = new TcpClient("127.0.0.1", 61613) { ReceiveTimeout = 10000, SendTimeout = 10000 })
            {
                NetworkStream stream = client.GetStream();
                Func<string, string> exchange = frame =>
                {
                    // STOMP frames end with a NUL byte; the reply is read up to the NUL, or until
                    // the stream ends, and leading newlines are dropped because the broker may
                    // send them between frames.
                    byte[] bytes = Encoding.UTF8.GetBytes(frame + "\0");
                    stream.Write(bytes, 0, bytes.Length);
                    var reply = new MemoryStream();
                    for (int b = stream.ReadByte(); b > 0; b = stream.ReadByte()) reply.WriteByte((byte)b);
                    return Encoding.UTF8.GetString(reply.ToArray()).TrimStart('\n');
                };
                Assert.StartsWith("CONNECTED", exchange("CONNECT\naccept-version:1.1\nhost:/\n\n"));
                // The receipt header makes the broker reply with RECEIPT only after it has handled
                // the SEND, so the message is on the topic before Publish returns.
                Assert.StartsWith("RECEIPT", exchange("SEND\ndestination:/topic/" + topic + "\nreceipt:r1\n\n" + body));
                // "DISCONNECT\n\n\0" is 10 + 2 + 1 = 13 bytes.
                stream.Write(Encoding.ASCII.GetBytes("DISCONNECT\n\n\0"), 0, 13);
            }
        }
    }
}
