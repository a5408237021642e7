/*
 * Base for nodes in a tree of named objects that answer text requests from other apps over a
 * multiplexer connection. A request is a dotted path, optionally followed by " {" and a JSON
 * payload. Call finds this node's name in the path and runs the registered method named by the
 * next segment, or every method when no segment follows, then sends the filled dictionary back to
 * the sender. Methods are kept by lower-cased name, and each call works on one shared dictionary
 * under a per-object lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Saitek.Multiplexer;

namespace CompanionLib {
    public abstract class ApiObject {
        protected const string APP_ID = "appId";
        /// <summary>
        /// A method reads its input from the dictionary and adds its results to it; that same
        /// dictionary becomes the reply.
        /// </summary>
        protected delegate void Method(ref DataDictionary data);
        private Dictionary<string, Method> m_MethodDictionary = new Dictionary<string, Method>();
        protected MultiplexerClient m_Client = null;

        private DataDictionary data = new DataDictionary();

        protected string m_Name;
        protected string m_OwnerName;		// Owner.Name
		private object _lock = new object();

        public ApiObject(MultiplexerClient client, string name, string ownerName) {
            m_Name = name;
            m_Client = client;
            // With ownerName "Plugin" and name "Led" this gives "Plugin.Led"; an empty owner gives
            // ".Led", with a leading dot.
            m_OwnerName = ownerName + "." + m_Name;
        }
        public string OwnerName {
            get { return m_OwnerName; }
        }
        public string Name {
            get { return m_Name; }
        }
        public virtual void CheckEvents() {
        }

        public virtual void Call(string[] args, MultiPacket message) {
            lock (_lock) {
                data.Clear();

                // For example, the path [plugin, led, register] on an object named "Led" gives
                // index 1, so "register" is looked up.
                int currentIndex = GetCurrentArgIndex(args);

                if (args.Length > (currentIndex + 1))
                {
                    Method method;

                    // An unknown method name leaves data empty, because it was cleared above, so
                    // no reply is sent.
                    if (TryToGetMethod(args[currentIndex + 1], out method)) {
                        // Replaces the shared field with the message payload, then sets the sender
                        // id, replacing any "appId" that the payload holds.
                        data = GetDataInMessage(message);
                        data[APP_ID] = message.SourceAppId;

                        method(ref data);
                    }
                } else {
                    // A path ending at this object runs every registered method against the same
                    // dictionary.
                    GetAll(ref data);
                }

                if (data.Count != 0) {
                    string str = string.Empty;
                    foreach (string argsStr in args) {
                        str += argsStr.ToLowerInvariant() + ".";
                    }
                    // The reply is the lower-cased path, a space and the JSON, e.g.
                    // plugin.led.register {"appId":5,"registered":true}.
                    str = str.TrimEnd(".".ToCharArray());
                    str += " " + Serialise.ToJson(data);

                    Send(message.SourceAppId, str);
                }
            }
        }
        public MultiplexerClient Client {
            get { return m_Client; }
        }

        /// <summary>
        /// Returns false if the key already exists, true if the item was added.
        /// </summary>
        /// <param name="key">name of the method, matched case-insensitively</param>
        /// <param name="method">the method to invoke for this key</param>
        /// <returns>success or failure</returns>
        protected bool TryToAddMethod(string key, Method method) {
            if (m_MethodDictionary.ContainsKey(key.ToLowerInvariant())) {
                return false;
            }

            m_MethodDictionary.Add(key.ToLowerInvariant(), method);

            return true;
        }

        protected bool TryToGetMethod(string key, out Method method) {
            return m_MethodDictionary.TryGetValue(key.ToLowerInvariant(), out method);
        }
        protected virtual void GetAll(ref DataDictionary data) {
            foreach (Method method in m_MethodDictionary.Values) {
                method(ref data);
            }
        }
        protected string ConvertMessageToString(MultiPacket message) {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

            return encoding.GetString(message.Data.ToArray());
        }
        protected string[] GetNamespaceAndFnFromMsg(MultiPacket message) {
            string DSLDictionaryString = ConvertMessageToString(message);
            // TrimEnd drops every trailing '\n', and the text from the first " {" on is cut off,
            // so "plugin.led.register {"x":1}" splits into plugin, led and register.
            if (DSLDictionaryString.Length > 0 && DSLDictionaryString[DSLDictionaryString.Length - 1] == '\n') {
                DSLDictionaryString = DSLDictionaryString.TrimEnd("\n".ToCharArray());
            }
            if (DSLDictionaryString.Contains(" {")) {
                DSLDictionaryString = DSLDictionaryString.Substring(0, DSLDictionaryString.IndexOf(" {"));
            }

            return DSLDictionaryString.Split(".".ToCharArray());
        }
        protected string ConvertStringArrayToString(string[] arr) {
            string returnStr = "";

            // Joins segments with dots up to the first one holding '=', e.g. [led, on, level=3]
            // gives "led.on"; SerializeToDefaultReturn then appends "(k=v,...)".
            for (int i = 0; i < arr.Length; ++i) {
                if (arr[i].Contains("=")) {
                    break;
                }
                returnStr += arr[i] + ".";
            }

            return returnStr.TrimEnd(".".ToCharArray());
        }

        protected string SerializeToDefaultReturn(string[] arr, Dictionary<string, object> dictionary) {
            string returnStr = ConvertStringArrayToString(arr);
            returnStr = returnStr + "(" + ConvertDictionaryToKVString(dictionary) + ")";

            return returnStr;
        }

        protected string ConvertDictionaryToKVString(Dictionary<string, object> dictionary) {
            string returnStr = "";
            foreach (KeyValuePair<string, object> kvp in dictionary) {
                // Each value must be non-null, since ToString is called on it.
                returnStr += kvp.Key + "=" + kvp.Value.ToString() + ",";
            }
            return returnStr.TrimEnd(",".ToCharArray());
        }

        protected int GetCurrentArgIndex(string[] args) {
            // When the name is absent the result is 0, so the caller takes args[1] as the next
            // segment; only the first case-insensitive match counts.
            int currentIndex = 0;
            for (int i = 0; i < args.Length; ++i) {
                if (args[i].ToLowerInvariant() == Name.ToLowerInvariant()) {
                    currentIndex = i;
                    break;
                }
            }
            return currentIndex;
        }

        protected DataDictionary GetDataInMessage(MultiPacket msg) {
            string DSLdata = ConvertMessageToString(msg);

            if (DSLdata.Contains(" {")) {
                // The payload starts at the first '{' and is parsed as JSON when it holds '=' or
                // ':'. The result also goes into the shared data field, so without a parsable
                // payload the caller gets that field as it stood.
                string startAtData = DSLdata.Substring(DSLdata.IndexOf("{"), DSLdata.Length - DSLdata.IndexOf("{"));

                if (startAtData.Contains("=")) {
                    data = ConvertKeyValuePairsToDictionary(startAtData);
                }
                if (startAtData.Contains(":")) {
                    data = ConvertKeyValuePairsToDictionary(startAtData);
                }
            }
            // JsonConvert yields null for a literal JSON null, which is replaced here.
            if (data == null) {
                data = new DataDictionary();
            }
            return data;
        }

        protected DataDictionary ConvertKeyValuePairsToDictionary(string str) {
            return ConvertJsonToDictionary(str);
        }

        protected DataDictionary ConvertJsonToDictionary(string str) {
            DataDictionary returnDict = new DataDictionary();
            // Malformed JSON is swallowed and the empty dictionary is returned.
            try {
                returnDict = (DataDictionary)JsonConvert.DeserializeObject(str, returnDict.GetType());
            } catch (Exception) {
            }
            return returnDict;
        }

        private bool Send(MultiPacket message) {
            return m_Client.Write(message);
        }
        protected bool IsConnected { get { return m_Client.IsConnected; } }

        protected void Send(ushort appId, string str) {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // While disconnected the text is dropped without error; otherwise it goes from this
            // client's id to appId as UTF-8.
            if (IsConnected) {
                m_Client.Write(new MultiPacket(m_Client.AppId, appId, encoding.GetBytes(str)));
            }
        }
    }
}
