/*
 * Keeps a list of app ids that asked to be notified, and sends them updates. Register and
 * Unregister are added as methods; they read the sender id that ApiObject.Call writes into "appId"
 * and answer with a "registered" flag. NotifyObservers sends the owner path, optionally with a
 * method name, plus JSON to each listed id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Saitek.Multiplexer;

namespace CompanionLib {
    public abstract class ApiSubjectObject : ApiObject {
        public static string APP_ID_KEY = "appId";
        public static string REG_KEY = "registered";

        protected List<UInt16> m_AppObservers = new List<UInt16>();

        public ApiSubjectObject(MultiplexerClient client, string name, string ownerName) : base(client, name, ownerName) {
            this.TryToAddMethod("Register", new Method(Register));
            this.TryToAddMethod("Unregister", new Method(Unregister));
        }

        protected virtual void Register(ref DataDictionary data) {
            object appIdObj;
            // On a request whose path ends at this object, GetAll runs this with no appId in data,
            // so nothing is registered or added.
            if (data.TryGetValue(APP_ID_KEY, out appIdObj)) {
                UInt16 appId = UInt16.Parse(appIdObj.ToString());

                // Id 0 is refused with registered false; an id already listed answers true without
                // being added twice.
                if (appId == 0) {
                    data.Add(REG_KEY, false);
                    return;
                }

                if (m_AppObservers.Contains(appId)) {
                    data.Add(REG_KEY, true);
                    return;
                }

                m_AppObservers.Add(appId);

                if (m_AppObservers.Contains(appId)) {
                    data.Add(REG_KEY, true);
                    return;
                }

                data.Add(REG_KEY, false);
            }
        }

        protected void Unregister(ref DataDictionary data) {
            object appIdObj;
            if (data.TryGetValue(APP_ID_KEY, out appIdObj)) {
                UInt16 appId = UInt16.Parse(appIdObj.ToString());

                // Id 0 adds no flag; removing an unlisted id still answers registered false.
                if (appId == 0) {
                    return;
                }

                if (m_AppObservers.Contains(appId)) {
                    m_AppObservers.Remove(appId);
                }

                if (m_AppObservers.Contains(appId)) {
                    data.Add(REG_KEY, true);
                    return;
                }

                data.Add(REG_KEY, false);
            }
        }
        protected void NotifyObservers(ref DataDictionary data) {
            // With owner path "Plugin.Led" the text is "plugin.led {...}", and it goes to every
            // registered id in turn.
            string str = (m_OwnerName.ToLowerInvariant() + " " + Serialise.ToJson(data));

            foreach (UInt16 appId in m_AppObservers) {
                Send(appId, str);
            }
        }
        protected void NotifyObservers(string methodName, ref DataDictionary data) {
            string str = m_OwnerName.ToLowerInvariant() + "." + methodName.ToLowerInvariant() + " " + Serialise.ToJson(data);

            foreach (UInt16 appId in m_AppObservers) {
                Send(appId, str);
            }
        }
    }
}
