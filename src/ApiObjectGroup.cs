/*
 * Routes a dotted path down a tree of named children. Call finds this group's name in the path and
 * passes the whole path and message to the child named by the next segment, which repeats the
 * lookup at its own depth.
 */
using System;
using System.Collections.Generic;
using Saitek.Multiplexer;

namespace CompanionLib {
    public abstract class ApiObjectGroup : ApiObject {
        private Dictionary<string, ApiObject> m_ObjectDictionary = new Dictionary<string, ApiObject>();

        public ApiObjectGroup(MultiplexerClient client, string name, string ownerName) : base(client, name, ownerName) {
        }
        public bool TryToAddObject(ApiObject obj) {
            if (m_ObjectDictionary.ContainsKey(obj.Name.ToLowerInvariant())) {
                return false;
            }
            m_ObjectDictionary.Add(obj.Name.ToLowerInvariant(), obj);
            return true;
        }
        public bool TryToGetObject(string name, out ApiObject obj) {
            return m_ObjectDictionary.TryGetValue(name.ToLowerInvariant(), out obj);
        }
        public override void Call(string[] args, MultiPacket message) {
            try {
                ApiObject obj;
                int currentIndex = GetCurrentArgIndex(args);

                // A missing or unknown next segment does nothing, so no reply is sent.
                if ((currentIndex + 1 <= args.Length - 1) && TryToGetObject((args[currentIndex + 1]), out obj)) {
                    obj.Call(args, message);
                }
            } catch (IndexOutOfRangeException) {
            }
        }
        public virtual void CheckEvents() {
            foreach (ApiObject obj in m_ObjectDictionary.Values) {
                // CheckEvents here is a new virtual, not an override, so the cast is what reaches
                // a nested group's children.
                if (obj is ApiObjectGroup) {
                    ((ApiObjectGroup)obj).CheckEvents();
                } else {
                    obj.CheckEvents();
                }
            }
        }
    }
}
