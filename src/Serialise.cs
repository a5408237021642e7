/*
 * Turns objects into XML or JSON text under one static lock, so only one serialisation runs at a
 * time across both methods.
 */
using System.IO;
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace CompanionLib {
    public static class Serialise {
        private static object m_Lock = new object();
        public static string ToXml(object o) {
            lock (m_Lock) {
                XmlSerializer serializer = new XmlSerializer(o.GetType());
                using (MemoryStream memoryStream = new MemoryStream()) {
                    serializer.Serialize(memoryStream, o);
                    // Rewinds after writing; otherwise the reader would start at the end and
                    // return an empty string.
                    memoryStream.Position = 0;
                    using (StreamReader reader = new StreamReader(memoryStream)) {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
        public static string ToJson(object o) {
            lock (m_Lock) {
                return JsonConvert.SerializeObject(o);
            }
        }
    }
}
