using System;
using CompanionLib;

namespace Example {
    /// <summary>
    /// The app "Main" on the hub "Example" as app id 1, holding one Led.
    /// </summary>
    public class MainCompanion : CompanionClass {
        public MainCompanion() : base("Main", "Example", 1) {
            TryToAddObject(new Led(Client, OwnerName));
        }
        protected override void Connected(object sender, EventArgs e) {
            Console.WriteLine("connected");
        }
        protected override void Rejected(object sender, EventArgs e) {
            Console.WriteLine("rejected");
        }
    }
}
