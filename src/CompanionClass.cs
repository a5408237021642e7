/*
 * Root of the command tree, owning the multiplexer connection: the constructor creates the client,
 * starts a background dispatch thread, hooks the connection events and begins connecting. Received
 * packets are queued under _asyncLock. That thread handles them one at a time, in arrival order,
 * by splitting the text into a dotted path and routing it through Call. Disconnect packets bypass
 * the queue and go to Rejected.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Saitek.Multiplexer;

namespace CompanionLib {
    public abstract class CompanionClass : ApiObjectGroup {
        protected abstract void Connected(object sender, EventArgs e);
        protected abstract void Rejected(object sender, EventArgs e);

        private Thread dispatchThread;
        private Queue<MultiPacket> dispatchQueue = new Queue<MultiPacket>();

        public AutoResetEvent EventReady = new AutoResetEvent(false);

        public CompanionClass(string name, string multiplexerName, UInt16 appId) : base(new MultiplexerClient(appId, multiplexerName), name, string.Empty) {
            // The thread starts before the handlers are attached and simply waits until the first
            // packet is queued.
            dispatchThread = new Thread(Dispatch);
            dispatchThread.IsBackground = true;
            dispatchThread.Start();
            Client.Connected += new EventHandler(Connected);
            Client.Rejected += new EventHandler(Rejected);
            Client.MessageReceived += new EventHandler<MultiPacketEventArgs>(MessageReceived);
            Client.StartConnect();
        }
        public UInt16 AppId {
            get { return m_Client.AppId; }
        }
        private object _asyncLock = new object();
        private AutoResetEvent m_MessageQueued = new AutoResetEvent(false);
        private bool CheckQueue {
            get {
                lock (_asyncLock) {
                    return this.dispatchQueue.Count > 0;
                }
            }
        }
        private void Dispatch() {
            // The loop never exits; the thread is a background one, so it ends with the process.
            while (true) {
                MultiPacket message = null;

                lock (_asyncLock) {
                    if (this.dispatchQueue.Count > 0) {
                        message = this.dispatchQueue.Dequeue();
                    }
                }

                if (message != null) {
                    Process(message);
                }

                // Sleeps only when the queue is empty. A packet queued after this check set the
                // event when the queue went from 0 to 1 item, and an AutoResetEvent stays set
                // until waited on, so that wake-up is not lost.
                if (!CheckQueue) {
                    System.GC.Collect();
                    this.m_MessageQueued.WaitOne();
                }
            }
        }
        private void Process(MultiPacket packet) {
            // Packets without data are dropped.
            if (packet != null && packet.Data != null) {
                ParseIncomingMessage(packet);
            }
        }
        private void MessageReceived(object fromObj, MultiPacketEventArgs args) {
            MultiplexerClient client = fromObj as MultiplexerClient;
            if (client == null) {
                return;
            }

            MultiPacket message = args.Message;
            if (message.IsDisconnect) {
                // Client has become unresponsive and needs to be restarted
                Rejected(this, new EventArgs());
                return;
            }
            lock (_asyncLock) {
                this.dispatchQueue.Enqueue(message);

                // Signalling only on the first item is enough, because the dispatcher waits only
                // after seeing an empty queue.
                if (1 == this.dispatchQueue.Count) {
                    this.m_MessageQueued.Set();
                }
            }
        }
        private void ParseIncomingMessage(MultiPacket message) {
            string[] namespaceFn = GetNamespaceAndFnFromMsg(message);
            Call(namespaceFn, message);
        }
    }
}
