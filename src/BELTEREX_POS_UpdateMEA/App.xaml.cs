/*
 * Holds process-wide values read once at startup: the server-station setting, whether /auto was
 * passed on the command line, and one shared Distributor.
 */
using POPs_UpdateMiddleEast.Classes;
using POPs_UpdateMiddleEast.Properties;
using System;
using System.Linq;
using System.Windows;

namespace POPs_UpdateMiddleEast
{
    public partial class App : Application
    {
        public static bool IsServer = Settings.Default.IsServer;
        public static bool AutoUpdate = Environment.GetCommandLineArgs().Contains("/auto");
        public static Distributor server = new Distributor();
    }
}
