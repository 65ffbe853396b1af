/*
 * Tests Logic against a temp folder that serves as the update host, the POPs folder and the shared
 * folder; the constructor writes these paths into the static Settings. Each test builds a fresh
 * Logic through NewLogic and drives CheckForUpdate_Process, FindUpdate or Update_Process directly.
 * It then asserts on the recorded Success and Error kinds and on the files left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using POPs_UpdateMiddleEast.Classes;
using POPs_UpdateMiddleEast.Properties;
using Xunit;
using ZENMETOR.Util;

// The settings are one static object that the tests set: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdateManager.Tests
{
    public class LogicTests
    {
        /// <summary>
        /// Each instance gets a new random root. xUnit builds one instance per test, so tests never
        /// share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string host;
        private readonly string pops;
        /// <summary>
        /// Holds the Success and Error kinds in the order they were raised, boxed so that both
        /// enums fit in one list.
        /// </summary>
        private readonly List<(object Kind, object Data)> events = new List<(object, object)>();

        public LogicTests()
        {
            host = Directory.CreateDirectory(Path.Combine(root, "host")).FullName;
            pops = Directory.CreateDirectory(Path.Combine(root, "pops")).FullName;
            // The host is the local host folder, given as a file URI ending in '/'.
            Settings.Default["UpdateHost"] = new Uri(host).AbsoluteUri + "/";
            Settings.Default["POPsPath"] = pops;
            Settings.Default["SharedFolder"] = Path.Combine(root, "shared");
            Settings.Default["IsServer"] = false;
            // The versions are listed out of order so that FindUpdate must sort them; 3050100 is
            // the next version after 3050012.
            File.WriteAllText(Path.Combine(host, "Versions.xml"),
                "<Versions><Version Number=\"3050012\">Old</Version><Version Number=\"3060001\">Reports</Version><Version Number=\"3050100\">Fixes</Version></Versions>");
        }

        private Logic NewLogic()
        {
            var logic = new Logic();
            logic.Success += (kind, data) => events.Add((kind, data));
            logic.Error += (kind, data) => events.Add((kind, data));
            return logic;
        }

        /// <summary>
        /// Arguments come in name and text pairs, and each pair becomes one entry written as text.
        /// </summary>
        private void Zip(string hostPath, params string[] namesAndTexts)
        {
            var path = Path.Combine(host, hostPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                    using (var writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
                        writer.Write(namesAndTexts[i + 1]);
        }

        /// <summary>
        /// Places the four zips under the pops, mea and sqlqueries version folders and the runner
        /// directly under mea. With no SQL arguments, SQL.zip is empty, so the database step runs
        /// nothing.
        /// </summary>
        private void WritePackages(int version, params string[] sqlNamesAndTexts)
        {
            Zip($"pops/{version}/FILES.zip", "POPs.config", "new", "Reports/Sales.rpt", "report");
            Zip($"pops/{version}/POPS.zip", "POPsRestaurant.exe", "pops");
            Zip($"mea/{version}/MEA.zip", "MEA.dll", "mea");
            Zip($"sqlqueries/{version}/SQL.zip", sqlNamesAndTexts);
            File.WriteAllText(Path.Combine(host, "mea", "POPsRestaurantMEA.exe"), "runner");
        }

        [Fact]
        public void CheckForUpdate_NeedsPosGlobalIniThenALicence()
        {
            // There is no PosGlobal.ini yet, so the check stops with Unknown.
            NewLogic().CheckForUpdate_Process();
            Assert.Equal(Logic.ErrorHandler.Unknown, events.Last().Kind);

            events.Clear();
            File.WriteAllLines(Path.Combine(pops, "PosGlobal.ini"), new[] { "Server=localhost", "Database=POPs", "Serial=ME-1234" });
            // GetUpgradeExpiry returns null for every serial, so the run stops at LicenseNotFound
            // right after the start event.
            NewLogic().CheckForUpdate_Process();
            Assert.Equal(new object[] { Logic.SuccessHandler.CheckForUpdateStart, Logic.ErrorHandler.LicenseNotFound }, events.Select(e => e.Kind));
        }

        [Fact]
        public void FindUpdate_GivesTheNextVersionAndWhatIsNew_OrUpdateNotFoundAtTheNewest()
        {
            var logic = NewLogic();
            // 3050100 is chosen over 3060001 because it is the lowest version above 3050012.
            logic.FindUpdate(3050012);
            Assert.Equal(Logic.SuccessHandler.UpdateFound, events.Last().Kind);
            Assert.Equal(new[] { "3050100", "Fixes" }, events.Last().Data);

            // No listed version lies above 3060001.
            logic.FindUpdate(3060001);
            Assert.Equal(Logic.ErrorHandler.UpdateNotFound, events.Last().Kind);
        }

        [Fact]
        public void FindUpdate_WithoutVersionsXmlOnTheHost_IsUnknownError()
        {
            // Without Versions.xml the fetch fails, and the failure is reported as UnknownError.
            File.Delete(Path.Combine(host, "Versions.xml"));
            NewLogic().FindUpdate(3050012);
            Assert.Equal(Logic.ErrorHandler.UnknownError, events.Last().Kind);
        }

        [Fact]
        public void Update_InstallsThePackagesOverOldFiles_AndSharesThemOnTheServer()
        {
            // IsServer makes Update_Process copy the files into the shared folder. No
            // PosGlobal.ini is needed because SQL.zip holds no scripts.
            Settings.Default["IsServer"] = true;
            WritePackages(3050100);
            // An existing file that FILES.zip must overwrite.
            File.WriteAllText(Path.Combine(pops, "POPs.config"), "old");
            var logic = NewLogic();
            // Sets foundVersion to 3050100 before the update.
            logic.FindUpdate(3050012);

            logic.Update_Process();

            Assert.Equal(Logic.SuccessHandler.UpdateInstalled, events.Last().Kind);
            Assert.Equal("new", File.ReadAllText(Path.Combine(pops, "POPs.config")));
            Assert.Equal("report", File.ReadAllText(Path.Combine(pops, "Reports", "Sales.rpt")));
            Assert.Equal("runner", File.ReadAllText(Path.Combine(pops, "POPsRestaurantMEA.exe")));
            // The copy in the shared version folder makes 3050100 the newest shared version.
            Assert.Equal(3050100, SharedFolder.GetLastVersion(3050012, (int)clsConfig.appType));
        }

        [Fact]
        public void Update_WithAPackageMissingOnTheHost_IsUnknownErrorAndInstallsNothing()
        {
            WritePackages(3050100);
            // Without MEA.zip the third download fails, so extraction never starts and POPs.config
            // is never created.
            File.Delete(Path.Combine(host, "mea", "3050100", "MEA.zip"));
            var logic = NewLogic();
            logic.FindUpdate(3050012);

            logic.Update_Process();

            Assert.Equal(Logic.ErrorHandler.UnknownError, events.Last().Kind);
            Assert.DoesNotContain(events, e => Logic.SuccessHandler.UpdateInstalled.Equals(e.Kind));
            Assert.False(File.Exists(Path.Combine(pops, "POPs.config")));
        }

        [Fact]
        public void Update_WhenTheDatabaseCannotBeReached_IsUnknownError()
        {
            // The script forces the database step, which runs after the files are installed. When
            // the query throws, the run ends as UnknownError.
            WritePackages(3050100, "1.sql", "UPDATE Settings SET Version = 3050100");
            File.WriteAllLines(Path.Combine(pops, "PosGlobal.ini"), new[] { "Server=localhost", "Database=POPs", "User=sa", "Password=pops" });
            var logic = NewLogic();
            logic.FindUpdate(3050012);

            logic.Update_Process();

            Assert.Equal(Logic.ErrorHandler.UnknownError, events.Last().Kind);
            Assert.DoesNotContain(events, e => Logic.SuccessHandler.UpdateInstalled.Equals(e.Kind));
        }
    }
}
