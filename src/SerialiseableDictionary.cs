/*
 * Dictionary that writes itself to XML as Pair elements, each holding a Key and a Value whose
 * "type" attribute names the runtime type by assembly-qualified name, and reads that form back.
 * Each key and value goes through an XmlSerializer built for its recorded type, so mixed derived
 * types round-trip when Type.GetType can resolve the names. A null value is written as an untyped
 * empty Value and read back as default(VT).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CompanionLib {
    [Serializable]
    [XmlRoot("Dictionary")]
    public class SerialiseableDictionary<KT, VT>
     : Dictionary<KT, VT>, IXmlSerializable {
        #region Constructor 

        /// <summary>
        /// Needed for binary deserialisation of a [Serializable] dictionary subclass.
        /// </summary>
        public SerialiseableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
        public SerialiseableDictionary()
            : base() {
        }


        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader) {
            // Checked before Read moves off the element; an empty <Dictionary/> has no end tag to
            // consume.
            bool isEmptyElement = reader.IsEmptyElement;

            reader.Read();

            if (isEmptyElement) {
                return;
            }

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement) {
                if (reader.Name == "Pair") {
                    reader.Read();
                    reader.MoveToContent();

                    KT key = default(KT);
                    VT value = default(VT);
                    // An unresolvable key type skips Add and the rest of the Pair, so that entry
                    // is lost.
                    Type keyType = Type.GetType(reader.GetAttribute("type"));

                    if (keyType != null) {
                        // Steps from the Key start tag to its content, deserialises the key,
                        // closes Key and lands on the Value element.
                        reader.Read();
                        key = (KT)new XmlSerializer(keyType).Deserialize(reader);
                        reader.ReadEndElement();
                        reader.MoveToContent();

                        // A Value without attributes is the null form written by WriteXml.
                        Type valueType = reader.HasAttributes ?
                            Type.GetType(reader.GetAttribute("type")) :
                            null;

                        if (valueType != null) {
                            reader.Read();
                            value = (VT)new XmlSerializer(valueType).Deserialize(reader);
                            reader.ReadEndElement();
                            this.Add(key, value);
                        } else {
                            this.Add(key, default(VT));
                            reader.Skip();
                        }
                    } else {
                        while (reader.NodeType != System.Xml.XmlNodeType.EndElement) {
                            reader.Skip();
                        }
                    }
                    reader.ReadEndElement();
                    reader.MoveToContent();
                } else {
                    // White space, comments and other nodes between the Pairs are passed over.
                    reader.Skip();
                }
            }
            // Consumes the wrapper's end tag, leaving the reader after the dictionary.
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
            for (int i = 0; i < this.Keys.Count; i++) {
                // Keys and the dictionary itself enumerate in the same order, so index i names the
                // same entry in both.
                KT key = this.Keys.ElementAt(i);
                VT value = this.ElementAt(i).Value;

                writer.WriteStartElement("Pair");

                writer.WriteStartElement("Key");
                writer.WriteAttributeString(string.Empty, "type", string.Empty, key.GetType().AssemblyQualifiedName);
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping an empty prefix to an empty namespace stops each nested serialiser from
                // adding its xsi and xsd declarations.
                ns.Add("", "");

                new XmlSerializer(key.GetType()).Serialize(writer, key, ns);
                writer.WriteEndElement();

                writer.WriteStartElement("Value");
                if (value != null) {
                    writer.WriteAttributeString(string.Empty, "type", string.Empty, value.GetType().AssemblyQualifiedName);
                    new XmlSerializer(value.GetType()).Serialize(writer, value, ns);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
