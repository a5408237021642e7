/*
 * Each test builds a companion tree on a hub of its own and drives it as app 2 with text packets
 * of the form "path {json}". Each test then checks the replies taken from the caller's queue, or
 * the events the companion recorded. The tests cover joining, calls, unknown paths, reading a
 * whole object, registration for notifications, disconnect packets, CheckEvents and name clashes.
 */
using System;
using Xunit;

namespace CompanionLib.Tests {
    /// <summary>
    /// The jobs of the object tree behind a hub connection: each test has a hub of its own with
    /// Main, its leaf Led and its group Grp holding the leaf A, and app 2 as the caller.
    /// </summary>
    public class CompanionTests {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a new Guid hub name and
        /// never meets app ids 1 or 2 from another test in the static hub table.
        /// </summary>
        private string m_Hub = Guid.NewGuid().ToString();
        private TestCompanion m_Companion;
        private TestLed m_Led;
        private TestLed m_Nested;
        private Caller m_Caller;

        public CompanionTests() {
            m_Companion = new TestCompanion(m_Hub);
            TestGroup group = new TestGroup(m_Companion.Client, "Grp", m_Companion.OwnerName);
            m_Led = new TestLed(m_Companion.Client, "Led", m_Companion.OwnerName);
            // The leaf gets the group's OwnerName, so the call test expects to reach it at
            // main.grp.a.
            m_Nested = new TestLed(m_Companion.Client, "A", group.OwnerName);
            m_Companion.TryToAddObject(m_Led);
            m_Companion.TryToAddObject(group);
            group.TryToAddObject(m_Nested);
            m_Caller = new Caller(m_Hub, 2);
        }

        [Fact]
        public void JoiningConnectsANewAppIdAndRejectsATakenOne() {
            // This also takes app id 1 on the same hub. The flags are read without Wait, so the
            // event must already have been raised when the constructor returns.
            TestCompanion second = new TestCompanion(m_Hub);

            Assert.True(m_Companion.ConnectedSeen.IsSet);
            Assert.True(second.RejectedSeen.IsSet);
            Assert.False(second.ConnectedSeen.IsSet);
        }

        [Fact]
        public void CallReachesTheMethodWithPayloadAndSenderAndAnswersAtTheLowerCasedPath() {
            // For "Main.Led.Set {"on":true}", the expected reply is the lower-cased path, the
            // payload with appId set to sender 2, and set=true added by Set. A sent appId of 5 is
            // overwritten, and replies come in the order sent.
            m_Caller.Send("Main.Led.Set {\"on\":true}");
            m_Caller.Send("main.grp.a.set");
            m_Caller.Send("main.led.set {\"appId\":5}");

            Assert.Equal("main.led.set {\"on\":true,\"appId\":2,\"set\":true}", m_Caller.Next());
            Assert.Equal("main.grp.a.set {\"appId\":2,\"set\":true}", m_Caller.Next());
            Assert.Equal("main.led.set {\"appId\":2,\"set\":true}", m_Caller.Next());
            // Set records Thread.IsBackground, so the method must run on a background thread.
            Assert.True(m_Led.CalledInBackground);
        }

        [Fact]
        public void UnknownPathsAreNotAnsweredAndMalformedJsonLeavesTheAppIdAlone() {
            // The unknown object, the unknown method and the root-only path get no reply. So the
            // first reply queued belongs to the truncated JSON, which is still called with appId
            // 2.
            m_Caller.Send("main.nothing.set");
            m_Caller.Send("main.led.nothing");
            m_Caller.Send("main");
            m_Caller.Send("main.led.set {\"on\":");

            Assert.Equal("main.led.set {\"appId\":2,\"set\":true}", m_Caller.Next());
        }

        [Fact]
        public void PathEndingAtAnObjectReadsAllOfItsMethods() {
            m_Caller.Send("main.led");

            // Methods are expected in order of registration: set, then level. Unlike a call, this
            // reply has no appId.
            Assert.Equal("main.led {\"set\":true,\"level\":5}", m_Caller.Next());
        }

        [Fact]
        public void OnlyRegisteredAppsAreNotifiedUntilTheyUnregister() {
            Caller other = new Caller(m_Hub, 3);

            // Registering twice answers twice.
            m_Caller.Send("main.led.register");
            m_Caller.Send("main.led.register");
            Assert.Equal("main.led.register {\"appId\":2,\"registered\":true}", m_Caller.Next());
            Assert.Equal("main.led.register {\"appId\":2,\"registered\":true}", m_Caller.Next());

            m_Led.Notify();
            // A notification arrives as the object path with a leading dot and no method name.
            Assert.Equal(".main.led {\"n\":1}", m_Caller.Next());
            // App 3 never registered, so it gets nothing.
            Assert.True(other.NothingReceived);

            m_Caller.Send("main.led.unregister");
            Assert.Equal("main.led.unregister {\"appId\":2,\"registered\":false}", m_Caller.Next());
            m_Led.Notify();
            // A second notification from the duplicate registration would still be queued here and
            // fail this check.
            Assert.True(m_Caller.NothingReceived);
        }

        [Fact]
        public void DisconnectPacketRaisesRejectedAndLaterCallsAreStillAnswered() {
            // An empty string makes a packet with no data, which IsDisconnect treats as a
            // disconnect.
            m_Caller.Send(string.Empty);
            m_Caller.Send("main.led.set");

            Assert.True(m_Companion.RejectedSeen.IsSet);
            Assert.Equal("main.led.set {\"appId\":2,\"set\":true}", m_Caller.Next());
        }

        [Fact]
        public void CheckEventsReachesEveryLeafAndNamesAreUniqueWhateverTheirCase() {
            m_Companion.CheckEvents();

            Assert.Equal(1, m_Led.Checks);
            Assert.Equal(1, m_Nested.Checks);
            // Name checks ignore case: "LED" clashes with "Led", and "REGISTER" clashes with the
            // register method.
            Assert.False(m_Companion.TryToAddObject(new TestLed(m_Companion.Client, "LED", m_Companion.OwnerName)));
            Assert.False(m_Led.AddMethod("REGISTER"));
        }
    }
}
