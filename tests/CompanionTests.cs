using Xunit;

namespace CompanionLib.Tests {
    /// <summary>
    /// The jobs of the object tree behind a hub connection, each on a hub of its own.
    /// </summary>
    public class CompanionTests {
        private static TestCompanion Start(string hub, out TestLed led) {
            TestCompanion companion = new TestCompanion(hub);
            led = new TestLed(companion.Client, "Led", companion.OwnerName);
            companion.TryToAddObject(led);
            return companion;
        }

        [Fact]
        public void JoiningConnectsANewAppIdAndRejectsATakenOne() {
            TestCompanion first = new TestCompanion("join");
            TestCompanion second = new TestCompanion("join");

            Assert.True(first.ConnectedSeen.IsSet);
            Assert.True(second.RejectedSeen.IsSet);
            Assert.False(second.ConnectedSeen.IsSet);
        }

        [Fact]
        public void CallReachesTheMethodWithPayloadAndSenderAndAnswersAtTheLowerCasedPath() {
            TestLed led;
            TestCompanion companion = Start("call", out led);
            TestGroup group = new TestGroup(companion.Client, "Grp", companion.OwnerName);
            group.TryToAddObject(new TestLed(companion.Client, "A", group.OwnerName));
            companion.TryToAddObject(group);
            Caller caller = new Caller("call", 2);

            caller.Send("Main.Led.Set {\"on\":true}");
            caller.Send("main.grp.a.set");

            Assert.Equal("main.led.set {\"on\":true,\"appId\":2,\"set\":true}", caller.Next());
            Assert.Equal("main.grp.a.set {\"appId\":2,\"set\":true}", caller.Next());
        }

        [Fact]
        public void UnknownPathsAreNotAnsweredAndMalformedJsonLeavesTheAppIdAlone() {
            TestLed led;
            Start("unknown", out led);
            Caller caller = new Caller("unknown", 2);

            caller.Send("main.nothing.set");
            caller.Send("main.led.nothing");
            caller.Send("main");
            caller.Send("main.led.set {\"on\":");

            Assert.Equal("main.led.set {\"appId\":2,\"set\":true}", caller.Next());
        }

        [Fact]
        public void PathEndingAtAnObjectReadsAllOfItsMethods() {
            TestLed led;
            Start("all", out led);
            Caller caller = new Caller("all", 2);

            caller.Send("main.led");

            Assert.Equal("main.led {\"set\":true,\"level\":5}", caller.Next());
        }

        [Fact]
        public void OnlyRegisteredAppsAreNotifiedUntilTheyUnregister() {
            TestLed led;
            Start("subscribe", out led);
            Caller caller = new Caller("subscribe", 2);
            Caller other = new Caller("subscribe", 3);

            caller.Send("main.led.register");
            caller.Send("main.led.register");
            Assert.Equal("main.led.register {\"appId\":2,\"registered\":true}", caller.Next());
            Assert.Equal("main.led.register {\"appId\":2,\"registered\":true}", caller.Next());

            led.Notify();
            Assert.Equal(".main.led {\"n\":1}", caller.Next());
            Assert.True(other.NothingReceived);

            caller.Send("main.led.unregister");
            Assert.Equal("main.led.unregister {\"appId\":2,\"registered\":false}", caller.Next());
            led.Notify();
            Assert.True(caller.NothingReceived);
        }

        [Fact]
        public void DisconnectPacketRaisesRejectedAndIsNotDispatched() {
            TestLed led;
            TestCompanion companion = Start("disconnect", out led);
            Caller caller = new Caller("disconnect", 2);

            caller.Send(string.Empty);
            caller.Send("main.led.set");

            Assert.True(companion.RejectedSeen.IsSet);
            Assert.Equal("main.led.set {\"appId\":2,\"set\":true}", caller.Next());
        }

        [Fact]
        public void CheckEventsReachesEveryLeafAndNamesAreUniqueWhateverTheirCase() {
            TestLed led;
            TestCompanion companion = Start("check", out led);
            TestGroup group = new TestGroup(companion.Client, "Grp", companion.OwnerName);
            TestLed nested = new TestLed(companion.Client, "A", group.OwnerName);
            group.TryToAddObject(nested);
            companion.TryToAddObject(group);

            companion.CheckEvents();

            Assert.Equal(1, led.Checks);
            Assert.Equal(1, nested.Checks);
            Assert.False(companion.TryToAddObject(new TestLed(companion.Client, "LED", companion.OwnerName)));
            Assert.False(led.AddMethod("REGISTER"));
        }
    }
}
