/*
 * Builds the path of POPsRestaurant.exe inside the configured POPs folder; its file version is the
 * installed version.
 */
using System.IO;
using POPs_UpdateMiddleEast.Properties;

namespace POPsVersionConverterTool
{
    public static class PathHelper
    {
        public static string GetPOPsExecutablePath()
        {
            return Path.Combine(Settings.Default.POPsPath, "POPsRestaurant.exe");
        }
    }
}
