/*
 * Writes dictionaries with Serialise.ToXml and reads them back with XmlSerializer, checking types,
 * null values, the empty case, and a pair whose key type cannot be resolved. The last test checks
 * SerializeToDefaultReturn's key=value form.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace CompanionLib.Tests {
    /// <summary>
    /// XML writing and reading, and the key=value default return.
    /// </summary>
    public class SerialiseTests {
        /// <summary>
        /// Writing goes through Serialise.ToXml and reading through XmlSerializer, so both must
        /// agree on one XML layout.
        /// </summary>
        private static SerialiseableDictionary<object, object> RoundTrip(SerialiseableDictionary<object, object> dictionary) {
            XmlSerializer serializer = new XmlSerializer(typeof(SerialiseableDictionary<object, object>));
            return (SerialiseableDictionary<object, object>)serializer.Deserialize(new StringReader(Serialise.ToXml(dictionary)));
        }

        [Fact]
        public void DictionaryGoesToXmlAndBackWithMixedTypesAndNull() {
            SerialiseableDictionary<object, object> dictionary = new SerialiseableDictionary<object, object>();
            dictionary.Add(1, "one");
            dictionary.Add("two", 2.5);
            dictionary.Add("none", null);

            SerialiseableDictionary<object, object> read = RoundTrip(dictionary);

            // The int key 1, the double 2.5 and the null value must come back with their types for
            // the pairs to compare equal.
            Assert.Equal(dictionary, read);
            Assert.Empty(RoundTrip(new SerialiseableDictionary<object, object>()));
        }

        [Fact]
        public void ReadingPassesOverWhiteSpaceAndDropsAPairWhoseKeyTypeIsUnknown() {
            SerialiseableDictionary<object, object> dictionary = new SerialiseableDictionary<object, object>();
            dictionary.Add(1, "one");
            dictionary.Add("two", 2.5);
            // Renaming the type makes the int key unresolvable, so only "two" should survive the
            // read.
            string xml = Serialise.ToXml(dictionary).Replace("System.Int32", "No.Such");
            XmlSerializer serializer = new XmlSerializer(typeof(SerialiseableDictionary<object, object>));

            // Reading runs on a task with a five-second wait, so a reader loop that stops
            // advancing fails as "reading hangs" instead of blocking the test run.
            Task<object> read = Task.Run(() => serializer.Deserialize(XmlReader.Create(new StringReader(xml))));

            Assert.True(read.Wait(5000), "reading hangs");
            Assert.Equal(new Dictionary<object, object> { { "two", 2.5 } }, (SerialiseableDictionary<object, object>)read.Result);
        }

        [Fact]
        public void DefaultReturnStopsAtTheFirstKeyValueSegment() {
            TestLed led = new TestLed(null, "Led", string.Empty);
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("a", 1);
            dictionary.Add("b", "z");

            // "main" and "led" are joined by a dot, "x=1" ends the path so "set" is dropped, and
            // the pairs are written as (a=1,b=z).
            Assert.Equal("main.led(a=1,b=z)", led.DefaultReturn(new string[] { "main", "led", "x=1", "set" }, dictionary));
        }
    }
}
