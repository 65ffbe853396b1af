using System;
using ZENMETOR.Util;

namespace POPs_UpdateMiddleEast.Classes
{
    /// <summary>
    /// The server station's side of Share Update: the stations register with it, it tells them to update, they report back
    /// </summary>
    public class Distributor
    {
        public P2PServer server = new P2PServer();
        public P2PClient P2PClient = new P2PClient("server");

        public event Action<string> ClientRigstered;
        public event Action<string> ClientUpdateDone;

        public bool IsP2PConnected => P2PClient.IsConnected;

        public void Init()
        {
            // Only register and update_done are acted on, any other command is ignored; sender is
            // the station's id.
            P2PClient.CommandReceived += (command, sender, data) =>
            {
                if (command == "register")
                    ClientRigstered?.Invoke(sender);
                else if (command == "update_done")
                    ClientUpdateDone?.Invoke(sender);
            };
            // Started before the distributor's own client connects to this very server.
            server.Start();
            P2PClient.Connect(server);
        }
    }
}
