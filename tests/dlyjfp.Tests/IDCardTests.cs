/*
 * Checks ID card reading against a card simulated by idcard.txt, which the constructor deletes so
 * each test starts with an empty reader. Over the WebSocket, the idread command is sent first and
 * the card put afterwards, and each read arrives as a pushed readidcardinfo message. The last test
 * drives the RdCardReader class directly.
 */
using DRALETRA.WPFPlatform.Tools.IDCard;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Xunit;

namespace dlyjfp.Tests
{
    [Collection("App")]
    public class IDCardTests
    {
        private readonly AppFixture app;
        private readonly string card;

        public IDCardTests(AppFixture app)
        {
            this.app = app;
            card = app.Device("idcard.txt");
            File.Delete(card);
        }

        /// <summary>
        /// 把身份证放到阅读器上
        /// </summary>
        private void PutCard(string name, string code)
        {
            // The asserts below rely on this order: Name first, Gender second, Folk third, Code
            // fifth, Address sixth, Agency seventh and ExpireEnd last.
            File.WriteAllLines(card, new[] { name, "女", "回", "19851231", code, "上海市黄浦区中山东一路1号", "上海市公安局黄浦分局", "20190101", "20390101" });
        }

        private static JObject CardRead(Client client)
        {
            // Waits up to 20 seconds. Data is a JSON string holding the card fields, so it is
            // parsed a second time here.
            var answer = client.Next(20);
            Assert.Equal("readidcardinfo", (string)answer["type"]);
            Assert.Equal(200, (int)answer["code"]);
            Assert.Equal("r1", (string)answer["reqid"]);
            return JObject.Parse((string)answer["data"]);
        }

        [Fact]
        public void IdReadType1ReadsEachCardPut()
        {
            using (Client client = new Client(app.Url))
            {
                try
                {
                    client.Send(new { cmd = "idread", reqid = "r1", idcardType = "1" });
                    // The card is put only after idread is sent, so the reader has to pick up a
                    // card that arrives later.
                    PutCard("李四", "310101198512311234");
                    var fields = CardRead(client);
                    Assert.Equal("李四", (string)fields["Name"]);
                    Assert.Equal("女", (string)fields["Gender"]);
                    Assert.Equal("310101198512311234", (string)fields["Code"]);
                    Assert.Equal("上海市黄浦区中山东一路1号", (string)fields["Address"]);
                    Assert.Equal("20390101", (string)fields["ExpireEnd"]);

                    // A second, different card must give a second message, showing that type 1
                    // keeps reading after the first card.
                    PutCard("王小五", "310101197001011234");
                    Assert.Equal("王小五", (string)CardRead(client)["Name"]);
                }
                finally
                {
                    // Closing in finally stops the reader from picking up cards that later tests
                    // put.
                    client.Send(new { cmd = "close_idcard_reader" });
                }
            }
        }

        [Fact]
        public void IdReadType2StopsAfterClose()
        {
            using (Client client = new Client(app.Url))
            {
                client.Send(new { cmd = "idread", reqid = "r1", idcardType = "2" });
                PutCard("李四", "310101198512311234");
                var fields = CardRead(client);
                Assert.Equal("李四", (string)fields["Name"]);
                Assert.Equal("回", (string)fields["Folk"]);
                Assert.Equal("上海市公安局黄浦分局", (string)fields["Agency"]);

                client.Send(new { cmd = "close_idcard_reader" });
                // The readprint round trip waits for an answer after the close is sent, before the
                // next card is put.
                Assert.Equal("readprint", (string)client.Ask(new { cmd = "readprint" })["type"]);
                PutCard("王小五", "310101197001011234");
                // No message within 3 seconds of putting a new card means the reader has stopped.
                Assert.True(client.Quiet(3000), "关闭后还在读身份证");
            }
        }

        [Fact]
        public void RdCardReaderReadsCardOrReportsNoCard()
        {
            RdCardReader reader = new RdCardReader();
            ReadCardCompletedEventArgs read = null;
            string error = null;
            reader.ReadCardCompleted += args => read = args;
            reader.OnError += message => error = message;
            // This file is deleted in finally; File.Delete does nothing if the file is missing.
            string written = Environment.CurrentDirectory + @"\wz.txt";
            try
            {
                PutCard("李四", "310101198512311234");
                reader.ReadCard();
                Assert.Null(error);
                Assert.Equal("李四", read.Name);
                Assert.Equal("310101198512311234", read.Code);
                Assert.Equal("上海市黄浦区中山东一路1号", read.Address);
                Assert.Equal("上海市公安局黄浦分局", read.Department);

                // Reset so the second ReadCard, with no card, can be shown not to raise
                // ReadCardCompleted.
                read = null;
                File.Delete(card);
                reader.ReadCard();
                Assert.Null(read);
                Assert.Equal("请将身份证放置感应区，谢谢合作", error);
            }
            finally
            {
                File.Delete(written);
            }
        }
    }
}
