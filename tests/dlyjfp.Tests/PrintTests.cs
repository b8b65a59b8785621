using DRALETRA.Platform;
using DRALETRA.Platform.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Xunit;

namespace dlyjfp.Tests
{
    [Collection("App")]
    public class PrintTests
    {
        private readonly AppFixture app;

        public PrintTests(AppFixture app)
        {
            this.app = app;
        }

        private static string Moder(int ticketsPrintWay)
        {
            var ticket = new object[]
            {
                new { type = "text", text = "景区门票", x = 20, y = 20, fontSize = 14 },
                new { name = "UUordernum", text = "订单号：", x = 20, y = 50 },
                new { name = "UUttitle", text = "票种：", x = 20, y = 70 },
                new { name = "UUtnum", text = "数量：", x = 20, y = 90 }
            };
            // The template is a URL-encoded JSON array. With TicketsPrintWay 0 each order is its
            // own print job. With 1, an order prints once per ticket within one job, so UUtnum 3
            // puts ORD003 three times in one PDF.
            return HttpUtility.UrlEncode(JsonConvert.SerializeObject(new[] { new { Ticket = ticket, TicketsPrintWay = ticketsPrintWay, PrintName = "" } }));
        }

        private static object Ticket(string reqid, string moder, params object[] orders)
        {
            // printset is JSON text. An empty printName means the default printer, which here is
            // the PDF printer.
            return new { cmd = "printticket", reqid, printData = orders, printmoder = moder, printset = "{\"printName\":\"\"}" };
        }

        [Fact]
        public void PrintTicketPrintsEachOrderKeepsRowAndRefreshesGrid()
        {
            // A tick-based reqid keeps rows from earlier runs out of the query.
            string reqid = "T" + DateTime.Now.Ticks;
            using (Client client = new Client(app.Url))
            {
                var texts = Printed.Texts(2, () =>
                {
                    var answer = client.Ask(Ticket(reqid, Moder(0),
                        new { UUordernum = "ORD001", UUttitle = "成人票", UUtnum = 2 },
                        new { UUordernum = "ORD002", UUttitle = "儿童票", UUtnum = 1 }));
                    Assert.Equal(200, (int)answer["code"]);
                    Assert.Equal("成功打印", (string)answer["msg"]);
                });
                Assert.Contains(texts, t => t.Contains("景区门票") && t.Contains("订单号：ORD001") && t.Contains("票种：成人票") && t.Contains("数量：2"));
                Assert.Contains(texts, t => t.Contains("订单号：ORD002") && t.Contains("票种：儿童票"));
            }
            using (SQLiteDataReader row = SQLiteClass.GetMessage("select taskState,documentID,printName from printData where reqid='" + reqid + "'", SQLiteClass.SQLiteconn))
            {
                Assert.True(row.Read());
                Assert.Equal("打印成功", row["taskState"]);
                // The row for this request ends up holding the last order number, ORD002.
                Assert.Equal("ORD002", row["documentID"]);
                // The job is recorded under the PDF printer even though printset left the name
                // empty.
                Assert.Equal("PDF", row["printName"]);
            }
            // The grid belongs to the UI thread, so it is read through Invoke. The newest request
            // must be the first row.
            FrmMain.FrmMainPrint.Invoke(new Action(() =>
            {
                DataTable grid = (DataTable)FrmMain.FrmMainPrint.Controls.OfType<DataGridView>().Single().DataSource;
                Assert.Equal(reqid, grid.Rows[0]["reqid"]);
            }));
        }

        [Fact]
        public void PrintTicketOnePerPersonPrintsTicketCountPages()
        {
            using (Client client = new Client(app.Url))
            {
                var texts = Printed.Texts(1, () => client.Ask(Ticket("T2", Moder(1), new { UUordernum = "ORD003", UUtnum = 3 })));
                // The split count minus one is how often ORD003 occurs: 4 pieces means 3 tickets.
                Assert.Equal(3, texts[0].Split(new[] { "ORD003" }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void PrintTicketRefusesNoOrdersNoTicketConfigOrBadPrintset()
        {
            using (Client client = new Client(app.Url))
            {
                var answer = client.Ask(Ticket("T3", Moder(0)));
                Assert.Equal(201, (int)answer["code"]);
                Assert.Equal("订单消息为空", (string)answer["msg"]);

                // A printset that is not JSON gives a system error (500), not a refusal (201).
                answer = client.Ask(new { cmd = "printticket", reqid = "T3", printData = new[] { new { UUordernum = "ORD004" } }, printmoder = Moder(0), printset = "x" });
                Assert.Equal(500, (int)answer["code"]);
                Assert.StartsWith("系统错误:打印机设置错误:", (string)answer["msg"]);

                // An empty template array counts as having no ticket setting, even when an order
                // is present.
                answer = client.Ask(Ticket("T3", "[]", new { UUordernum = "ORD004" }));
                Assert.Equal(201, (int)answer["code"]);
                Assert.Equal("未定义门票设置！", (string)answer["msg"]);
            }
        }

        [Fact]
        public void PrintTicketTwiceInOneSecondMarksEachRowPrinted()
        {
            string reqid = "S" + DateTime.Now.Ticks;
            using (Client client = new Client(app.Url))
            {
                // Sleeps until the start of the next second, so both requests fall within the same
                // second.
                Thread.Sleep(1000 - DateTime.Now.Millisecond);
                Printed.Texts(2, () =>
                {
                    client.Ask(Ticket(reqid + "a", Moder(0), new { UUordernum = "ORD005" }));
                    client.Ask(Ticket(reqid + "b", Moder(0), new { UUordernum = "ORD006" }));
                });
            }
            string sql = "select count(*) from printData where reqid like '" + reqid + "%' and taskState='打印成功' and printName='PDF'";
            // Counting both rows checks that each of two requests made within one second is marked
            // printed.
            Assert.Equal(2L, new SQLiteCommand(sql, SQLiteClass.SQLiteconn).ExecuteScalar());
        }

        [Fact]
        public void ReadPrintListsInstalledPrinters()
        {
            using (Client client = new Client(app.Url))
            {
                var answer = client.Ask(new { cmd = "readprint", reqid = "p1" });
                Assert.Equal(200, (int)answer["code"]);
                // Expects exactly one installed printer, named PDF.
                Assert.Equal("[{\"printname\":\"PDF\"}]", (string)answer["data"]);
            }
        }

        [Fact]
        public void PrintReportsPrintsCaptionHeadsAndRows()
        {
            var reportData = new Dictionary<string, List<string>>
            {
                { "caption", new List<string> { "门票销售日报", "2026-12-10" } },
                { "heads", new List<string> { "票种", "数量", "金额" } },
                { "row1", new List<string> { "成人票", "12", "960" } },
                { "row2", new List<string> { "儿童票", "5", "200" } }
            };
            using (Client client = new Client(app.Url))
            {
                string text = Printed.Texts(1, () => Assert.Equal(200, (int)client.Ask(new { cmd = "printreports", reportData })["code"]))[0];
                // Whitespace is stripped, so the two caption items read as one run of text.
                foreach (string value in new[] { "门票销售日报2026-12-10", "票种", "金额", "成人票", "960", "儿童票", "200", "打印时间" })
                {
                    Assert.Contains(value, text);
                }
            }
        }

        [Fact]
        public void PrintBanjiePortPrintsShiftTableWithoutHeadRows()
        {
            var banjieData = new Dictionary<string, List<string>>
            {
                { "caption", new List<string> { "班结报表", "张三" } },
                { "head", new List<string> { "员工行", "产品", "种类", "售票数量", "0", "0", "0", "0", "0" } },
                { "row1", new List<string> { "张三", "景区A", "成人票", "12", "1", "880", "40", "40", "0" } }
            };
            using (Client client = new Client(app.Url))
            {
                // 员工 and 授信 appear but the head item 员工行 does not, so the printed header is not
                // taken from the head row.
                string text = Printed.Texts(1, () => Assert.Equal(200, (int)client.Ask(new { cmd = "printBanjiePort", banjieData, printset = "{\"printName\":\"PDF\"}" })["code"]))[0];
                foreach (string value in new[] { "班结报表张三", "员工", "授信", "景区A", "成人票", "880", "财务人：" })
                {
                    Assert.Contains(value, text);
                }
                Assert.DoesNotContain("员工行", text);
            }
        }
    }
}
