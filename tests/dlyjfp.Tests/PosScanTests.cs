/*
 * Checks the POS payment, refund and scanner commands. Payment goes through the stub MisPos, which
 * refuses unless a test sets MisPos.Approve and which records the last amount. Scanning reads a
 * code put into scan.txt, which the constructor deletes so no code is left over from an earlier
 * test.
 */
using ALLINPAY;
using System.IO;
using Xunit;

namespace dlyjfp.Tests
{
    [Collection("App")]
    public class PosScanTests
    {
        private readonly AppFixture app;

        public PosScanTests(AppFixture app)
        {
            this.app = app;
            File.Delete(app.Device("scan.txt"));
        }

        [Fact]
        public void AllinpayPosIsRefusedWhenUnpaid()
        {
            using (Client client = new Client(app.Url))
            {
                var answer = client.Ask(new { cmd = "allinpayPos", reqid = "pay1", data = new[] { "12.34" } });
                // The stub's refusal code 05 comes back as code 5, with its explanation as msg and
                // empty data.
                Assert.Equal(5, (int)answer["code"]);
                Assert.Equal("不予承兑", (string)answer["msg"]);
                Assert.Equal("", (string)answer["data"]);

                client.Ask(new { cmd = "allinpayPos", reqid = "pay1", data = new[] { "0.29" } });
                // 0.29 must reach the terminal as 29 in 12 digits. In double arithmetic 0.29 * 100
                // is 28.999999999999996, so truncating instead of rounding would give 28.
                Assert.Equal("000000000029", MisPos.Amount);
            }
        }

        [Fact]
        public void ApprovedPaymentCanBeRefunded()
        {
            // Approve is static and shared by the whole run, so it is reset in finally.
            MisPos.Approve = true;
            try
            {
                using (Client client = new Client(app.Url))
                {
                    var paid = client.Ask(new { cmd = "allinpayPos", reqid = "pay2", data = new[] { "12.34" } });
                    Assert.Equal(200, (int)paid["code"]);
                    // The paid data holds three non-empty items separated by '|', and the first
                    // refund sends the whole string back.
                    string[] trans = ((string)paid["data"]).Split('|');
                    Assert.Equal(3, trans.Length);
                    Assert.All(trans, item => Assert.NotEqual("", item));

                    var refund = client.Ask(new { cmd = "alipayPosRefund", reqid = "pay2", data = new[] { "12.34", (string)paid["data"] } });
                    Assert.Equal(200, (int)refund["code"]);

                    // With the second and third items empty, the refund is refused with 221.
                    refund = client.Ask(new { cmd = "alipayPosRefund", reqid = "pay3", data = new[] { "12.34", trans[0] + "||" } });
                    Assert.Equal(221, (int)refund["code"]);

                    client.Ask(new { cmd = "alipayPosRefund", reqid = "pay4", data = new[] { "1.15", (string)paid["data"] } });
                    // 1.15 * 100 as a double is 114.99999999999999, another case where the amount
                    // must round to 115.
                    Assert.Equal("000000000115", MisPos.Amount);
                }
            }
            finally
            {
                MisPos.Approve = false;
            }
        }

        [Fact]
        public void ScanDataGivesCodePutOnScannerOrFails()
        {
            using (Client client = new Client(app.Url))
            {
                // The trailing newline is not part of the code expected back.
                File.WriteAllText(app.Device("scan.txt"), "GUID-0001-ABCD\n");
                var answer = client.Ask(new { cmd = "scanData", reqid = "s1", data = new[] { "5" } });
                Assert.Equal(200, (int)answer["code"]);
                Assert.Equal("GUID-0001-ABCD", (string)answer["data"]);

                // The second scan, which waits a shorter time, fails with 201 and the failure
                // message.
                answer = client.Ask(new { cmd = "scanData", reqid = "s2", data = new[] { "1" } });
                Assert.Equal(201, (int)answer["code"]);
                Assert.Equal("扫码失败!", (string)answer["msg"]);
            }
        }

        [Fact]
        public void ScanDataStopEndsPendingScan()
        {
            using (Client client = new Client(app.Url))
            {
                client.Send(new { cmd = "scanData", reqid = "s3", data = new[] { "60" } });
                // Gives the app time to start waiting on the 60-second scan before the stop is
                // sent.
                System.Threading.Thread.Sleep(500);
                var stopped = client.Ask(new { cmd = "scanDataStop", reqid = "s4" }, 5);
                Assert.Equal("操作成功!", (string)stopped["msg"]);
                // The stop is answered first; then the pending scan s3 ends with 201, well before
                // its 60 seconds.
                var scan = client.Next(5);
                Assert.Equal("s3", (string)scan["reqid"]);
                Assert.Equal(201, (int)scan["code"]);
            }
        }
    }
}
