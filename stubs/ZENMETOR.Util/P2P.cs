// Stand-in for the P2P messaging library that links the POS stations to the distributor (not in this repository).
// It relays commands between the clients connected to one server, inside this process, as they are sent.
using System;
using System.Collections.Generic;

namespace ZENMETOR.Util
{
    public class P2PServer
    {
        internal readonly Dictionary<string, P2PClient> Clients = new Dictionary<string, P2PClient>();

        public bool Started { get; private set; }

        public void Start()
        {
            Started = true;
        }
    }

    public class P2PClient
    {
        private readonly string id;
        private P2PServer server;

        public event Action<string, string, object> CommandReceived;

        public P2PClient(string id)
        {
            this.id = id;
        }

        public bool IsConnected => server != null;

        public void Connect(P2PServer server)
        {
            if (!server.Started)
                throw new InvalidOperationException("The P2P server is not started");
            lock (server.Clients)
                server.Clients[id] = this;
            this.server = server;
        }

        /// <summary>Delivers the command to the target before returning, so every send waits.</summary>
        public void SendCommand(string command, string target, object data, bool wait)
        {
            P2PClient client = null;
            if (server != null)
                lock (server.Clients)
                    server.Clients.TryGetValue(target, out client);
            if (client == null)
                throw new InvalidOperationException(target + " is not connected");
            client.CommandReceived?.Invoke(command, id, data);
        }
    }
}
