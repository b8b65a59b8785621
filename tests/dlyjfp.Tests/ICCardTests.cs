/*
 * Checks the IC card commands over the WebSocket against a card simulated by iccard.txt in the
 * devices folder. Each test gets a fresh card from the constructor, and deleting the file stands
 * for taking the card away.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace dlyjfp.Tests
{
    [Collection("App")]
    public class ICCardTests
    {
        private const string Trailer = "FFFFFFFFFFFFFF078069FFFFFFFFFFFF";
        private readonly AppFixture app;
        private readonly string card;

        public ICCardTests(AppFixture app)
        {
            this.app = app;
            card = app.Device("iccard.txt");
            // The first entry is the card number and the entries after it are blocks 0 to 63, each
            // as 32 hex characters, so block n is entry n + 1.
            List<string> lines = new List<string> { "3A5F9C21", "3A5F9C21D50804006263646566676869" };
            for (int i = 1; i < 64; i++)
            {
                // Blocks where i % 4 is 3 (3, 7, ..., 63) get the trailer value; the rest start as
                // 16 zero bytes.
                lines.Add(i % 4 == 3 ? Trailer : new string('0', 32));
            }
            File.WriteAllLines(card, lines);
        }

        private static object Cmd(string cmd, object block)
        {
            // The block argument goes in data as one string. A string is sent as it stands, so
            // malformed arguments can be sent; anything else goes as JSON.
            return new { cmd, req_u_id = "u1", data = new[] { block as string ?? JsonConvert.SerializeObject(block) } };
        }

        [Fact]
        public void ReadGivesCardNumberAndFailsWithoutCard()
        {
            using (Client client = new Client(app.Url))
            {
                var answer = client.Ask(new { cmd = "read", req_u_id = "u1" });
                Assert.Equal(200, (int)answer["code"]);
                Assert.Equal("3A5F9C21", (string)answer["data"]);
                Assert.Equal("u1", (string)answer["req_u_id"]);

                // With no card the same read gives 301 and the failure message; this request also
                // carries no req_u_id.
                File.Delete(card);
                answer = client.Ask(new { cmd = "read" });
                Assert.Equal(301, (int)answer["code"]);
                Assert.Equal("读卡失败", (string)answer["msg"]);
            }
        }

        [Fact]
        public void WriteBlockThenReadBlock()
        {
            using (Client client = new Client(app.Url))
            {
                Assert.Equal(200, (int)client.Ask(Cmd("writeblock", new { block = 4, data = "ABC123" }))["code"]);
                var answer = client.Ask(Cmd("readblock", new { block = 4 }));
                Assert.Equal(200, (int)answer["code"]);
                Assert.Equal("ABC123", (string)answer["data"]);

                // An empty argument gives 203 and text that is not JSON gives the format error
                // message; with the card gone, a well-formed read gives 204.
                Assert.Equal(203, (int)client.Ask(Cmd("readblock", ""))["code"]);
                Assert.Equal("读入数据格式错误", (string)client.Ask(Cmd("readblock", "block 4"))["msg"]);

                File.Delete(card);
                Assert.Equal(204, (int)client.Ask(Cmd("readblock", new { block = 4 }))["code"]);
            }
        }

        [Fact]
        public void WriteAllThenReadAllStepsOverTrailerBlocks()
        {
            // Mixed Chinese and ASCII text, long enough to run past block 7, so the write has to
            // carry on beyond a trailer.
            string text = "门票ABC中文混合的一段比较长的文字，测试跨块写入abc123汉字不被截断的情况。";
            using (Client client = new Client(app.Url))
            {
                Assert.Equal(200, (int)client.Ask(Cmd("writeall", new { block = 4, data = text }))["code"]);
                var answer = client.Ask(Cmd("readall", new { block = 4 }));
                Assert.Equal(200, (int)answer["code"]);
                Assert.Equal(text, (string)answer["data"]);
            }
            string[] blocks = File.ReadAllLines(card);
            // Entry 1 + 7 is block 7. It still holds the trailer while blocks 8 and 9 were
            // written, so the write stepped over block 7.
            Assert.Equal(Trailer, blocks[1 + 7]);
            Assert.NotEqual(new string('0', 32), blocks[1 + 8]);
            Assert.NotEqual(new string('0', 32), blocks[1 + 9]);
        }
    }
}
