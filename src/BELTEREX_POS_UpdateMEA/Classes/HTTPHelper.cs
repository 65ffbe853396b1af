/*
 * Wraps one web client that talks to an update host using fixed credentials and a six-hour
 * timeout. The versions list is fetched synchronously as UTF-8 text. Package downloads run
 * asynchronously and report back through three events. On completion, any error message is raised
 * first, and the completion event follows in every case.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using POPs_UpdateMiddleEast.Properties;

namespace POPs_UpdateMiddleEast.Classes
{
    class HTTP_Helper
    {
        private string _host;
        private string _baseDirectory;
        private WebClientEx wc;

        public event Action DownloadDataComplete;
        public event Action<double> DownloadProgress;
        public event Action<string> DownloadError;

        public HTTP_Helper(string host, string username, string password)
        {
            this._host = host;
            this._baseDirectory = host;

            this.wc = new WebClientEx();
            this.wc.Timeout = TimeSpan.FromHours(6);
            this.wc.Credentials = new NetworkCredential(username, password);

            // DownloadDataComplete fires even after a failed download, so a listener that must
            // tell success from failure has to watch DownloadError as well.
            wc.DownloadFileCompleted += (s, o) =>
            {
                if (o.Error != null)
                {
                    DownloadError?.Invoke(o.Error.Message);
                }
                DownloadDataComplete?.Invoke();
            };

            wc.DownloadProgressChanged += (s, o) =>
            {
                DownloadProgress?.Invoke(o.ProgressPercentage);
            };
        }

        public string GetVersionsXML()
        {
            var url = Path.Combine(_baseDirectory, "Versions.xml");
            return Encoding.UTF8.GetString(this.wc.DownloadData(url));
        }

        public void Download_FilesZip(int version, string desinationPath)
        {
            // The version goes into the path unchanged, so version 1020304 gives
            // pops/1020304/FILES.zip under the base directory.
            var url = Path.Combine(_baseDirectory, "pops/" + version + "/FILES.zip");
            this.wc.DownloadFileAsync(new Uri(url), desinationPath);
        }

        public void Download_POPsExeZip(int version, string desinationPath)
        {
            var url = Path.Combine(_baseDirectory, "pops/" + version + "/POPS.zip");
            this.wc.DownloadFileAsync(new Uri(url), desinationPath);
        }

        public void Download_POPsMEARunner(string desinationPath)
        {
            var url = Path.Combine(_baseDirectory, "mea/POPsRestaurantMEA.exe");
            this.wc.DownloadFileAsync(new Uri(url), desinationPath);
        }

        public void Donwload_MEAExeZip(int version, string desinationPath)
        {
            var url = Path.Combine(_baseDirectory, "mea/" + version + "/MEA.zip");
            this.wc.DownloadFileAsync(new Uri(url), desinationPath);
        }

        public void Donwload_SQLCHANGE(int version, string desinationPath)
        {
            var url = Path.Combine(_baseDirectory, "sqlqueries/" + version + "/SQL.zip");
            this.wc.DownloadFileAsync(new Uri(url), desinationPath);
        }

        public delegate void StatusChangedArgs(string status);
    }
}
