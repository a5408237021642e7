// Stand-in for the hub client that the real companion app links against: an in-process hub per
// name, on which each app id may be connected once.
using System;
using System.Collections.Generic;

namespace Saitek.Multiplexer {
    /// <summary>
    /// Joins the hub named in the constructor and hands packets to the other apps on it.
    /// </summary>
    public class MultiplexerClient {
        private static Dictionary<string, Dictionary<UInt16, MultiplexerClient>> m_Hubs = new Dictionary<string, Dictionary<UInt16, MultiplexerClient>>();

        private UInt16 m_AppId;
        private string m_MultiplexerName;
        private bool m_IsConnected = false;

        public event EventHandler Connected;
        public event EventHandler Rejected;
        public event EventHandler<MultiPacketEventArgs> MessageReceived;

        public MultiplexerClient(UInt16 appId, string multiplexerName) {
            m_AppId = appId;
            m_MultiplexerName = multiplexerName;
        }
        public UInt16 AppId {
            get { return m_AppId; }
        }
        public bool IsConnected {
            get { return m_IsConnected; }
        }

        /// <summary>
        /// Raises Connected, or Rejected when this app id is already connected to the hub.
        /// </summary>
        public void StartConnect() {
            lock (m_Hubs) {
                Dictionary<UInt16, MultiplexerClient> hub;
                if (!m_Hubs.TryGetValue(m_MultiplexerName, out hub)) {
                    hub = new Dictionary<UInt16, MultiplexerClient>();
                    m_Hubs.Add(m_MultiplexerName, hub);
                }
                m_IsConnected = hub.TryAdd(m_AppId, this);
            }
            EventHandler handler = m_IsConnected ? Connected : Rejected;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises MessageReceived on the client with the packet's destination id on the same hub.
        /// </summary>
        /// <returns>false when this client is not connected or the destination is not</returns>
        public bool Write(MultiPacket message) {
            MultiplexerClient destination = null;
            lock (m_Hubs) {
                if (!m_IsConnected || !m_Hubs[m_MultiplexerName].TryGetValue(message.DestinationAppId, out destination)) {
                    return false;
                }
            }
            EventHandler<MultiPacketEventArgs> handler = destination.MessageReceived;
            if (handler != null) {
                handler(destination, new MultiPacketEventArgs(message));
            }
            return true;
        }
    }
}
