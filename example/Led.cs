using System;
using CompanionLib;
using Saitek.Multiplexer;

namespace Example {
    /// <summary>
    /// A light that keeps its state and tells registered apps when Set changes it.
    /// </summary>
    public class Led : ApiSubjectObject {
        private bool m_On = false;

        public Led(MultiplexerClient client, string ownerName) : base(client, "Led", ownerName) {
            TryToAddMethod("Set", new Method(Set));
        }
        protected void Set(ref DataDictionary data) {
            object on;
            if (data.TryGetValue("on", out on) && on is bool) {
                m_On = (bool)on;
                DataDictionary notification = new DataDictionary();
                notification.Add("on", m_On);
                NotifyObservers(ref notification);
            }
            data["on"] = m_On;
        }
    }
}
