// Stand-in for the hub client that the real companion app links against: one packet between two
// apps on a hub.
using System;

namespace Saitek.Multiplexer {
    /// <summary>
    /// A packet from one app id to another; a packet with no data tells the receiver to restart.
    /// </summary>
    public class MultiPacket {
        private UInt16 m_SourceAppId;
        private UInt16 m_DestinationAppId;
        private byte[] m_Data;

        public MultiPacket(UInt16 sourceAppId, UInt16 destinationAppId, byte[] data) {
            m_SourceAppId = sourceAppId;
            m_DestinationAppId = destinationAppId;
            m_Data = data;
        }
        public UInt16 SourceAppId {
            get { return m_SourceAppId; }
        }
        public UInt16 DestinationAppId {
            get { return m_DestinationAppId; }
        }
        public byte[] Data {
            get { return m_Data; }
        }
        public bool IsDisconnect {
            get { return m_Data == null || m_Data.Length == 0; }
        }
    }
}
