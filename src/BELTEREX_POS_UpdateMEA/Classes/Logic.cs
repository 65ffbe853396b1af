/*
 * Finds and installs the next POPs version for this station. CheckForUpdate_Process reads
 * PosGlobal.ini, asks the licence service for the upgrade expiry and, if that date has not passed,
 * calls FindUpdate, which stores the chosen version in foundVersion. Update_Process then downloads
 * that version's five files one at a time, extracts and copies them over the POPs folder, runs the
 * SQL scripts on the database named in PosGlobal.ini and, on the server station, copies the files
 * into the shared folder. CheckForUpdate_Process, FindUpdate and Update_Process report failures
 * through Error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using POPs_UpdateMiddleEast.Properties;
using POPsVersionConverterTool;
using ZENMETOR.Util;

namespace POPs_UpdateMiddleEast.Classes
{
    /// <summary>
    /// Checks the update host for a newer POPs version and installs it into the POPs folder
    /// </summary>
    public class Logic
    {
        /// <summary>
        /// The object passed with Success is null for CheckForUpdateStart, UpdateStart and
        /// UpdateInstalled. For License it is the expiry as a short date string, and for
        /// UpdateFound it is a two-string array of the version number and the what's-new text.
        /// </summary>
        public enum SuccessHandler { CheckForUpdateStart, License, UpdateFound, UpdateStart, UpdateInstalled }
        /// <summary>
        /// Error carries ex.Message for an UnknownError from a caught exception, and the
        /// downloader's message for a failed download. It carries null otherwise, including for the
        /// UnknownError from a WebException in FindUpdate.
        /// </summary>
        public enum ErrorHandler { Unknown, LicneseCheckUnknownError, LicenseNotFound, LicenseCannotMakeUpdate, UpdateNotFound, UnknownError }

        public event Action<double, double> ProgressChanged;
        public event Action<SuccessHandler, object> Success;
        public event Action<ErrorHandler, object> Error;
        public event Action<string> StatusChanged;

        private readonly HTTP_Helper http;
        /// <summary>
        /// The downloader's completion event releases this. Update_Process waits on it after
        /// starting each download, so the downloads run strictly one after another.
        /// </summary>
        private readonly AutoResetEvent downloadDone = new AutoResetEvent(false);
        /// <summary>
        /// The downloader's error event sets this, and it is cleared before each download. A
        /// non-null value after the wait aborts the update.
        /// </summary>
        private string downloadError;
        /// <summary>
        /// Index of the file being downloaded. It is also the loop counter in Update_Process, so
        /// the progress handler can read it.
        /// </summary>
        private int downloadStep;
        /// <summary>
        /// Only a successful FindUpdate sets this. Update_Process uses it for the download, temp
        /// and shared folder names, so FindUpdate must run first or version 0 is used.
        /// </summary>
        private int foundVersion;

        /// <summary>
        /// Must equal the number of entries in the downloads table, because both progress figures
        /// and the status count divide by it.
        /// </summary>
        private const int DownloadSteps = 5;

        public Logic()
        {
            http = new HTTP_Helper(Settings.Default.UpdateHost, Settings.Default.UpdateUsername, Settings.Default.UpdatePassword);
            http.DownloadError += message => downloadError = message;
            // The first argument is the current file's percent and the second is the overall
            // percent. With downloadStep 2 at 50 percent, (2*100+50)/5 gives 50.
            http.DownloadProgress += percent => ProgressChanged?.Invoke(percent, (downloadStep * 100 + percent) / DownloadSteps);
            http.DownloadDataComplete += () => downloadDone.Set();
        }

        public string GetPOPsCurrnetVersionString()
        {
            // Pads to seven digits and inserts dots after the first, second and third digits. For
            // example, 3050012 gives 3.0.5.0012, and a missing executable gives 0.0.0.0000.
            return GetPOPsCurrnetVersion().ToString("D7").Insert(1, ".").Insert(3, ".").Insert(5, ".");
        }

        private int GetPOPsCurrnetVersion()
        {
            var path = PathHelper.GetPOPsExecutablePath();
            // A missing executable counts as version 0, so any positive listed version is newer.
            if (!File.Exists(path))
                return 0;

            var info = FileVersionInfo.GetVersionInfo(path);
            return info.FileMajorPart * 1000000 + info.FileMinorPart * 100000 + info.FileBuildPart * 10000 + info.FilePrivatePart;
        }

        /// <summary>
        /// The version set from the window's icon, else the installed one; kept apart so that the steps before it never load the window
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetLocalVersion()
        {
            return MainWindow.customVersion ?? GetPOPsCurrnetVersion();
        }

        private static Dictionary<string, string> ReadPosGlobal()
        {
            var path = Path.Combine(Settings.Default.POPsPath, "PosGlobal.ini");
            if (!File.Exists(path))
                return null;

            // Each line splits at its first '=' only, so Password=a=b keeps the value a=b. Lines
            // with no '=', such as section headers, are dropped, and keys and values are trimmed.
            // A repeated key makes ToDictionary throw.
            return File.ReadAllLines(path)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
        }

        public void CheckForUpdate_Process()
        {
            try
            {
                Success?.Invoke(SuccessHandler.CheckForUpdateStart, null);

                var posGlobal = ReadPosGlobal();
                if (posGlobal == null)
                {
                    // A missing PosGlobal.ini is reported as Unknown with no data.
                    Error?.Invoke(ErrorHandler.Unknown, null);
                    return;
                }

                DateTime? expiry;
                try
                {
                    // The catch also covers a PosGlobal.ini without a Serial key, because the
                    // indexer throws KeyNotFoundException here.
                    expiry = clsLicense.GetUpgradeExpiry(posGlobal["Serial"]);
                }
                catch
                {
                    Error?.Invoke(ErrorHandler.LicneseCheckUnknownError, null);
                    return;
                }

                if (expiry == null)
                {
                    Error?.Invoke(ErrorHandler.LicenseNotFound, null);
                    return;
                }

                // The expiry date is reported before it is judged, so the caller gets it even when
                // it has passed.
                Success?.Invoke(SuccessHandler.License, expiry.Value.ToShortDateString());
                // Only a date before today blocks the update; an expiry of today still proceeds.
                if (expiry.Value < DateTime.Today)
                {
                    Error?.Invoke(ErrorHandler.LicenseCannotMakeUpdate, null);
                    return;
                }

                FindUpdate(GetLocalVersion());
            }
            catch (Exception ex)
            {
                Error?.Invoke(ErrorHandler.UnknownError, ex.Message);
            }
        }

        /// <summary>
        /// The lowest version in the host's Versions.xml above the local one
        /// </summary>
        public void FindUpdate(int localVersion)
        {
            try
            {
                // With entries 3050012, 3060001 and 3050100 and a local version of 3050012, the
                // filter keeps 3060001 and 3050100, and ordering picks 3050100. A Version element
                // without a Number attribute makes the cast throw, which lands in the general
                // catch.
                var next = XDocument.Parse(http.GetVersionsXML()).Root.Elements("Version")
                    .Select(v => new { Number = (int)v.Attribute("Number"), WhatsNew = v.Value })
                    .Where(v => v.Number > localVersion)
                    .OrderBy(v => v.Number)
                    .FirstOrDefault();

                // No entry above the local version, or no Version elements at all, gives
                // UpdateNotFound.
                if (next == null)
                {
                    Error?.Invoke(ErrorHandler.UpdateNotFound, null);
                    return;
                }

                foundVersion = next.Number;
                Success?.Invoke(SuccessHandler.UpdateFound, new[] { next.Number.ToString(), next.WhatsNew });
            }
            catch (WebException)
            {
                // A WebException is reported with no data, while other failures pass their
                // message.
                Error?.Invoke(ErrorHandler.UnknownError, null);
            }
            catch (Exception ex)
            {
                Error?.Invoke(ErrorHandler.UnknownError, ex.Message);
            }
        }

        public void Update_Process()
        {
            try
            {
                Success?.Invoke(SuccessHandler.UpdateStart, null);

                // The folder is named by version, so a second attempt at the same version reuses
                // it; CreateDirectory does nothing when the folder exists.
                var downloadFolder = Path.Combine(Path.GetTempPath(), "POPsUpdate", foundVersion.ToString());
                Directory.CreateDirectory(downloadFolder);

                // Entry order sets both the download order and the step number shown. The runner
                // executable is the only download not tied to foundVersion.
                var downloads = new (string File, Action<string> Download)[]
                {
                    ("FILES.zip", path => http.Download_FilesZip(foundVersion, path)),
                    ("POPS.zip", path => http.Download_POPsExeZip(foundVersion, path)),
                    ("MEA.zip", path => http.Donwload_MEAExeZip(foundVersion, path)),
                    ("SQL.zip", path => http.Donwload_SQLCHANGE(foundVersion, path)),
                    ("POPsRestaurantMEA.exe", path => http.Download_POPsMEARunner(path)),
                };

                for (downloadStep = 0; downloadStep < downloads.Length; downloadStep++)
                {
                    var download = downloads[downloadStep];
                    StatusChanged?.Invoke("Downloading " + download.File + " (" + (downloadStep + 1) + "/" + DownloadSteps + ")");
                    // Cleared first so that an error from an earlier file cannot fail this one.
                    // The check after the wait sees an error only if the error event fires before
                    // the completion event.
                    downloadError = null;
                    download.Download(Path.Combine(downloadFolder, download.File));
                    downloadDone.WaitOne();
                    if (downloadError != null)
                    {
                        Error?.Invoke(ErrorHandler.UnknownError, downloadError);
                        return;
                    }
                    // Reports the finished step: after the third file, the overall figure is
                    // 3*100/5 = 60.
                    ProgressChanged?.Invoke(100, (downloadStep + 1) * 100.0 / DownloadSteps);
                }

                StatusChanged?.Invoke("Installing the update");
                var popsPath = Settings.Default.POPsPath;
                // Extraction starts only after all five downloads succeed, so a failed download
                // leaves the POPs folder untouched. The packages are extracted in this order, so a
                // file found in more than one package keeps the later package's copy.
                foreach (var package in new[] { "FILES.zip", "POPS.zip", "MEA.zip" })
                {
                    Extract(Path.Combine(downloadFolder, package), popsPath);
                }
                File.Copy(Path.Combine(downloadFolder, "POPsRestaurantMEA.exe"), Path.Combine(popsPath, "POPsRestaurantMEA.exe"), true);

                StatusChanged?.Invoke("Updating the database");
                // PosGlobal.ini is read again here. If it is missing, indexing null throws at the
                // first .sql entry, after the files are already installed. A SQL.zip without .sql
                // entries never uses it.
                var posGlobal = ReadPosGlobal();
                using (var sqlZip = ZipFile.OpenRead(Path.Combine(downloadFolder, "SQL.zip")))
                {
                    // Scripts run in name order under the default string comparison, so 10.sql
                    // runs before 2.sql. Name drops the folder part of each entry. Each script is
                    // its own ExecuteQuery call, and a failing one stops those after it.
                    foreach (var entry in sqlZip.Entries.Where(e => e.Name.EndsWith(".sql", StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.Name))
                    {
                        using (var reader = new StreamReader(entry.Open()))
                        {
                            DatabaseQuery.ExecuteQuery(posGlobal["Server"], posGlobal["Database"], posGlobal["User"], posGlobal["Password"], reader.ReadToEnd());
                        }
                    }
                }

                // Reads the setting at call time rather than App.IsServer, which holds the value
                // from startup.
                if (Settings.Default.IsServer)
                {
                    StatusChanged?.Invoke("Sharing the update with the stations");
                    // All five downloaded files, including SQL.zip, go into the appType number's
                    // version folder that SharedFolder.GetLastVersion scans, replacing any files
                    // already there.
                    var sharedVersionFolder = Path.Combine(SharedFolder.GetTypeFolder((int)clsConfig.appType), foundVersion.ToString());
                    Directory.CreateDirectory(sharedVersionFolder);
                    foreach (var download in downloads)
                    {
                        File.Copy(Path.Combine(downloadFolder, download.File), Path.Combine(sharedVersionFolder, download.File), true);
                    }
                }

                Success?.Invoke(SuccessHandler.UpdateInstalled, null);
            }
            catch (Exception ex)
            {
                Error?.Invoke(ErrorHandler.UnknownError, ex.Message);
            }
        }

        /// <summary>
        /// Extracts the package into the folder, replacing the older files
        /// </summary>
        private static void Extract(string zipPath, string destination)
        {
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in zip.Entries)
                {
                    // FullName keeps the entry's folders, so Reports/Sales.rpt lands in a Reports
                    // subfolder of the destination.
                    var target = Path.Combine(destination, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Folder entries have an empty Name, so for them only the folder is created.
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
