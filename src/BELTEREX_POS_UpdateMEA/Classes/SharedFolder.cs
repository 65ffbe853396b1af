/*
 * Locates versions stored in the shared folder for each POS type, and reads a station's version
 * from the POS table.
 */
using System.IO;
using System.Linq;
using POPs_UpdateMiddleEast.Properties;
using ZENMETOR.Util;

namespace POPs_UpdateMiddleEast.Classes
{
    /// <summary>
    /// The server's store of installed versions for the other stations: &lt;SharedFolder&gt;\&lt;posType&gt;\&lt;version&gt;\
    /// </summary>
    public static class SharedFolder
    {
        public static string GetTypeFolder(int posType)
        {
            return Path.Combine(Settings.Default.SharedFolder, posType.ToString());
        }

        public static int GetLastVersion(int localVersion, int posType)
        {
            var folder = GetTypeFolder(posType);
            // If the type has no folder, the local version is returned.
            if (!Directory.Exists(folder))
                return localVersion;

            // Subfolder names that are not numbers count as 0, and the local version is always in
            // the set, so the result is never below it. With 3050012, 3060001 and 3050100 stored
            // and a local version of 3060005, the result is 3060005.
            return Directory.GetDirectories(folder)
                .Select(d => int.TryParse(Path.GetFileName(d), out int version) ? version : 0)
                .Concat(new[] { localVersion })
                .Max();
        }

        public static int GetDBVersion(string posId)
        {
            // Single quotes in posId are doubled inside the literal. If no row matches, DBSelect
            // gives null and int.Parse throws.
            return int.Parse(clsDBProcess.DBSelect($"SELECT VERSION FROM POS WHERE POS_ID = '{posId?.Replace("'", "''")}'", true));
        }
    }
}
