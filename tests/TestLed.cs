using System.Collections.Generic;
using System.Threading;
using Saitek.Multiplexer;

namespace CompanionLib.Tests {
    /// <summary>
    /// A subject with the methods "Set" and "Level" that counts its CheckEvents calls, notes
    /// whether Set ran on a background thread and opens the protected helpers to the tests.
    /// </summary>
    public class TestLed : ApiSubjectObject {
        public int Checks = 0;
        public bool CalledInBackground = false;

        public TestLed(MultiplexerClient client, string name, string ownerName) : base(client, name, ownerName) {
            TryToAddMethod("Set", new Method(Set));
            TryToAddMethod("Level", new Method(Level));
        }
        private void Set(ref DataDictionary data) {
            CalledInBackground = Thread.CurrentThread.IsBackground;
            data["set"] = true;
        }
        private void Level(ref DataDictionary data) {
            data["level"] = 5;
        }
        public override void CheckEvents() {
            ++Checks;
        }
        public void Notify() {
            DataDictionary data = new DataDictionary();
            data.Add("n", 1);
            NotifyObservers(ref data);
        }
        public bool AddMethod(string key) {
            return TryToAddMethod(key, new Method(Set));
        }
        public string DefaultReturn(string[] arr, Dictionary<string, object> dictionary) {
            return SerializeToDefaultReturn(arr, dictionary);
        }
    }
}
