using Saitek.Multiplexer;

namespace CompanionLib.Tests {
    /// <summary>
    /// A plain group for nesting objects below the root.
    /// </summary>
    public class TestGroup : ApiObjectGroup {
        public TestGroup(MultiplexerClient client, string name, string ownerName) : base(client, name, ownerName) {
        }
    }
}
