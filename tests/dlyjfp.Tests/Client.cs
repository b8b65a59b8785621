/*
 * Drives the app as the web page would. Each incoming WebSocket message is parsed as JSON and
 * queued, and Next takes messages off in arrival order with a timeout. Ask only pairs a command
 * with the next queued message, so an earlier reply that was never read would be taken instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using WebSocketSharp;
using Xunit;

namespace dlyjfp.Tests
{
    /// <summary>
    /// 网页一方：WebSocket客户端
    /// </summary>
    public class Client : IDisposable
    {
        private readonly WebSocket webSocket;
        private readonly BlockingCollection<JObject> messages = new BlockingCollection<JObject>();

        public Client(string url)
        {
            webSocket = new WebSocket(url);
            // JObject.Parse throws on a message that is not a JSON object, so such a message is
            // never queued.
            webSocket.OnMessage += (s, e) => messages.Add(JObject.Parse(e.Data));
            webSocket.Connect();
            Assert.True(webSocket.IsAlive, "连不上 " + url);
        }

        public void Send(object cmd)
        {
            // A string is sent as it stands, so tests can send empty or broken text; anything else
            // goes as JSON.
            webSocket.Send(cmd as string ?? JsonConvert.SerializeObject(cmd));
        }

        public JObject Ask(object cmd, int seconds = 60)
        {
            Send(cmd);
            return Next(seconds);
        }

        public JObject Next(int seconds = 60)
        {
            JObject message;
            Assert.True(messages.TryTake(out message, seconds * 1000), "没有应答");
            return message;
        }

        /// <summary>
        /// 在milliseconds内没有消息
        /// </summary>
        public bool Quiet(int milliseconds)
        {
            JObject message;
            // A message that does arrive in time is taken from the queue and lost.
            return !messages.TryTake(out message, milliseconds);
        }

        public void Dispose()
        {
            webSocket.Close();
        }
    }
}
