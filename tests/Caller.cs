/*
 * Joins the named hub as a second app and sends UTF-8 text packets to app id 1. Each received
 * packet's text goes into a queue, and Next takes from that queue with a five-second timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Saitek.Multiplexer;
using Xunit;

namespace CompanionLib.Tests {
    /// <summary>
    /// Another app on the hub that sends text to app 1 and keeps what it receives.
    /// </summary>
    public class Caller {
        private MultiplexerClient m_Client;
        /// <summary>
        /// Receive runs on whichever thread raises MessageReceived, while Next takes on the test
        /// thread, so the queue is a blocking collection.
        /// </summary>
        private BlockingCollection<string> m_Received = new BlockingCollection<string>();

        public Caller(string hub, UInt16 appId) {
            m_Client = new MultiplexerClient(appId, hub);
            m_Client.MessageReceived += new EventHandler<MultiPacketEventArgs>(Receive);
            m_Client.StartConnect();
        }
        private void Receive(object sender, MultiPacketEventArgs args) {
            m_Received.Add(Encoding.UTF8.GetString(args.Message.Data));
        }
        public void Send(string text) {
            // Destination 1 is the companion's app id, and Write's false result is ignored.
            m_Client.Write(new MultiPacket(m_Client.AppId, 1, Encoding.UTF8.GetBytes(text)));
        }
        public string Next() {
            string text;
            Assert.True(m_Received.TryTake(out text, 5000), "nothing received");
            return text;
        }
        public bool NothingReceived {
            // This reads the count at once without waiting.
            get { return m_Received.Count == 0; }
        }
    }
}
