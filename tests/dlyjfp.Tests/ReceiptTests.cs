/*
 * Prints receipts and invoices through the WebSocket commands and checks the text of the PDFs they
 * produce. Orders and layouts are anonymous objects that Client sends as JSON. Each layout item
 * places fixed text, a field value after its label, or an order table whose columns are the
 * comma-separated fields under the comma-separated headers.
 */
using System.Collections.Generic;
using Xunit;

namespace dlyjfp.Tests
{
    [Collection("App")]
    public class ReceiptTests
    {
        /// <summary>
        /// Two orders. After whitespace is removed, a table row reads title, count and price run
        /// together, e.g. 成人票280 and 儿童票140.
        /// </summary>
        private static readonly object[] Orders =
        {
            new { UUordernum = "ORD101", UUttitle = "成人票", UUtnum = 2, UUtprice = "80" },
            new { UUordernum = "ORD102", UUttitle = "儿童票", UUtnum = 1, UUtprice = "40" }
        };

        /// <summary>
        /// 回执单版式：表格不在第一项，表格下方的操作员下移
        /// </summary>
        private static readonly object[] ReceiptModer =
        {
            new { type = "text", text = "回执单", x = 30, y = 20, fontSize = 14 },
            new { name = "UUordernum", text = "订单号：", x = 30, y = 50 },
            new { type = "table", name = "UUttitle,UUtnum,UUtprice", text = "票种,数量,单价", x = 30, y = 80 },
            new { name = "employeeName", text = "操作员：", x = 30, y = 100 }
        };

        private readonly AppFixture app;

        public ReceiptTests(AppFixture app)
        {
            this.app = app;
        }

        private List<string> Print(int count, object cmd, string msg)
        {
            using (Client client = new Client(app.Url))
            {
                // The command is sent inside the print action, so Printed records the existing
                // PDFs before anything can be printed.
                return Printed.Texts(count, () =>
                {
                    var answer = client.Ask(cmd);
                    Assert.Equal(200, (int)answer["code"]);
                    Assert.Equal(msg, (string)answer["msg"]);
                });
            }
        }

        [Fact]
        public void PrintReceiptPrintsOneReceiptPerOrder()
        {
            // Two PDFs are expected, one per order, each holding its own order number, the
            // operator and both table rows. printset is a JSON string with the printName field of
            // PrinterSet.
            var texts = Print(2, new { cmd = "printReceipt", printData = Orders, rprintmoder = ReceiptModer, printset = "{\"printName\":\"PDF\"}", employeeName = "张三" }, "成功打印回执单");
            foreach (string number in new[] { "ORD101", "ORD102" })
            {
                Assert.Contains(texts, t => t.Contains("回执单") && t.Contains("订单号：" + number) && t.Contains("操作员：张三")
                    && t.Contains("票种数量单价") && t.Contains("成人票280") && t.Contains("儿童票140"));
            }
        }

        [Fact]
        public void PrintGReceiptPrintsAllOrdersOnOneReceipt()
        {
            // One PDF holds both orders. printset is empty here, while the other tests name the
            // PDF printer.
            string text = Print(1, new { cmd = "printGReceipt", printData = Orders, rprintmoder = ReceiptModer, printset = "", employeeName = "张三" }, "成功打印回执单")[0];
            Assert.Contains("订单号：ORD101", text);
            Assert.Contains("成人票280", text);
            Assert.Contains("儿童票140", text);
            Assert.Contains("操作员：张三", text);

            // The same layout with the table item moved to the front; the rows must still print.
            object[] tableFirst = { ReceiptModer[2], ReceiptModer[0], ReceiptModer[1], ReceiptModer[3] };
            text = Print(1, new { cmd = "printGReceipt", printData = Orders, rprintmoder = tableFirst, printset = "", employeeName = "张三" }, "成功打印回执单")[0];
            Assert.Contains("成人票280", text);
        }

        [Fact]
        public void PrintInvoicePrintsOneInvoiceEach()
        {
            var invoices = new[]
            {
                new { invoicecode = "044001900111", invoiceno = "00000001", buyername = "某某旅行社", lowtotalfee = "160.00" },
                new { invoicecode = "044001900111", invoiceno = "00000002", buyername = "李四", lowtotalfee = "40.00" }
            };
            var moder = new object[]
            {
                new { type = "text", text = "电子发票", x = 30, y = 20, fontSize = 14 },
                new { name = "invoiceno", text = "发票号码：", x = 30, y = 50 },
                new { name = "buyername", text = "购买方：", x = 30, y = 70 },
                new { name = "lowtotalfee", text = "合计(小写)：", x = 30, y = 90 },
                new { name = "employeeName", text = "开票人：", x = 30, y = 110 }
            };
            // Each invoice prints separately, with its own fields and the employee name given in
            // the command.
            var texts = Print(2, new { cmd = "printInvoice", invoiceData = invoices, rprintmoder = moder, printset = "{\"printName\":\"PDF\"}", employeeName = "张三" }, "成功打印发票");
            Assert.Contains(texts, t => t.Contains("发票号码：00000001") && t.Contains("购买方：某某旅行社") && t.Contains("合计(小写)：160.00") && t.Contains("开票人：张三"));
            Assert.Contains(texts, t => t.Contains("发票号码：00000002") && t.Contains("购买方：李四") && t.Contains("合计(小写)：40.00"));
        }
    }
}
