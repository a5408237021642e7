using System;
using System.Text;
using System.Threading;
using Saitek.Multiplexer;

namespace Example {
    /// <summary>
    /// Sends each line of standard input from app 2 to Main and prints what comes back.
    /// </summary>
    public static class Program {
        public static void Main() {
            MainCompanion companion = new MainCompanion();
            MultiplexerClient caller = new MultiplexerClient(2, "Example");
            caller.MessageReceived += new EventHandler<MultiPacketEventArgs>(Print);
            caller.StartConnect();

            string line;
            while ((line = Console.ReadLine()) != null) {
                caller.Write(new MultiPacket(caller.AppId, companion.AppId, Encoding.UTF8.GetBytes(line)));
            }
            // Let the dispatch thread answer before the process ends.
            Thread.Sleep(1000);
        }
        private static void Print(object sender, MultiPacketEventArgs args) {
            Console.WriteLine(Encoding.UTF8.GetString(args.Message.Data));
        }
    }
}
