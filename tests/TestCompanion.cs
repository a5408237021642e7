/*
 * The root app "Main" as app id 1 on a hub that the test chooses, recording its connection outcome
 * in flags that tests read.
 */
using System;
using System.Threading;

namespace CompanionLib.Tests {
    /// <summary>
    /// The root "Main" as app id 1, recording Connected and Rejected.
    /// </summary>
    public class TestCompanion : CompanionClass {
        /// <summary>
        /// The flags are never reset, so each flag shows whether its event fired at any time.
        /// </summary>
        public ManualResetEventSlim ConnectedSeen = new ManualResetEventSlim();
        public ManualResetEventSlim RejectedSeen = new ManualResetEventSlim();

        public TestCompanion(string hub) : base("Main", hub, 1) {
        }
        protected override void Connected(object sender, EventArgs e) {
            ConnectedSeen.Set();
        }
        protected override void Rejected(object sender, EventArgs e) {
            RejectedSeen.Set();
        }
    }
}
