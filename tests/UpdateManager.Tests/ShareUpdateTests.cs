/*
 * Checks the Share Update exchange through Distributor, where each command reaches its handler
 * before SendCommand returns, and checks SharedFolder.GetLastVersion over a temp shared folder.
 */
using System.IO;
using POPs_UpdateMiddleEast.Classes;
using POPs_UpdateMiddleEast.Properties;
using Xunit;
using ZENMETOR.Util;

namespace UpdateManager.Tests
{
    public class ShareUpdateTests
    {
        [Fact]
        public void Distributor_RegistersAStation_TellsItToUpdate_AndHearsItIsDone()
        {
            var distributor = new Distributor();
            string registered = null, received = null, done = null;
            distributor.ClientRigstered += posId => registered = posId;
            distributor.ClientUpdateDone += posId => done = posId;
            // Init starts the server and connects the distributor's client under the id server,
            // which the stations address.
            distributor.Init();
            Assert.True(distributor.IsP2PConnected);

            var station = new P2PClient("POS2");
            station.CommandReceived += (command, sender, data) => received = command + " from " + sender;
            station.Connect(distributor.server);
            // SendCommand invokes the target's handler before returning, so the assert can follow
            // at once. The sender id POS2 is what reaches ClientRigstered.
            station.SendCommand("register", "server", null, false);
            Assert.Equal("POS2", registered);

            // The distributor's client sends as server, so the station sees that sender name.
            distributor.P2PClient.SendCommand("do_update", "POS2", null, false);
            Assert.Equal("do_update from server", received);

            station.SendCommand("update_done", "server", null, false);
            Assert.Equal("POS2", done);
        }

        [Fact]
        public void GetLastVersion_IsTheNewestSharedVersionOfThatTypeAboveTheLocalOne()
        {
            var shared = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Settings.Default["SharedFolder"] = shared;
            // 3070000 sits under type 1, so it must not count for type 0.
            foreach (var folder in new[] { "0/3050012", "0/3060001", "0/3050100", "1/3070000" })
                Directory.CreateDirectory(Path.Combine(shared, folder));

            // The highest type-0 folder above 3050012 is 3060001.
            Assert.Equal(3060001, SharedFolder.GetLastVersion(3050012, 0));
            Assert.Equal(3060005, SharedFolder.GetLastVersion(3060005, 0));
            // Type 2 has no folder, so the local version comes back.
            Assert.Equal(3050012, SharedFolder.GetLastVersion(3050012, 2));
        }
    }
}
