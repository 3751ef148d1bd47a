/*
 * Launches the sample site's start script through bash as a child process, polls one page until
 * the site answers, and then serves page text through Get, which joins a relative path onto Root.
 * Dispose ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Tests
{
    /// Starts examples/site/start on a loopback port for the SourceCodeTab tests and stops it after.
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// The port here must match the 8181 argument passed to the script in the constructor.
        /// </summary>
        public const string Root = "http://127.0.0.1:8181/Web/4.2/";
        readonly Process site;

        public SiteFixture()
        {
            var script = Path.Combine(RepoDir, "examples", "site", "start");
            site = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" 8181") { UseShellExecute = false });
            // Retries once a second for up to three minutes. A WebException means the site is not
            // up yet. The first successful download returns.
            for (var until = DateTime.Now.AddMinutes(3); DateTime.Now < until; Thread.Sleep(1000))
            {
                try { Get("2.0/Basic/page/Default.aspx"); return; }
                catch (WebException) { }
            }
            throw new TimeoutException("the sample site did not start");
        }

        public static string RepoDir
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries' directory to the nearest ancestor that holds
                // the solution file.
                while (!File.Exists(Path.Combine(dir, "ScientificComputing.sln")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        public string Get(string path)
        {
            using (var client = new WebClient())
                return client.DownloadString(Root + path);
        }

        public void Dispose()
        {
            // Runs kill on the bash process id, then waits up to ten seconds for that process to
            // exit.
            Process.Start("kill", site.Id.ToString()).WaitForExit();
            site.WaitForExit(10000);
        }
    }
}
