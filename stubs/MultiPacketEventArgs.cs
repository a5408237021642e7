// Stand-in for the hub client that the real companion app links against: the argument of
// MessageReceived.
using System;

namespace Saitek.Multiplexer {
    /// <summary>
    /// Carries the packet that a client received.
    /// </summary>
    public class MultiPacketEventArgs : EventArgs {
        private MultiPacket m_Message;

        public MultiPacketEventArgs(MultiPacket message) {
            m_Message = message;
        }
        public MultiPacket Message {
            get { return m_Message; }
        }
    }
}
