/*
 * End-to-end tests that run the built updater under mono against a throwaway folder tree. The
 * constructor builds an old version 1 of a program: a shell script that records which version it
 * launched, plus data files. It also builds a fake HOME, and the assertions expect the updater's
 * working folder at HOME/Norletro. Each test serves one HTTP response from a loopback listener and
 * starts the updater pointed at it. It then checks the files left behind, or looks for an error
 * box on the X display. Dispose removes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Updater.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named root
        /// and no test sees another's files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
        private readonly string home;
        private readonly string programFolder;
        private readonly string appFolder;

        public UpdaterTests()
        {
            this.home = Path.Combine(this.root, "home");
            this.programFolder = Path.Combine(this.home, "Norletro");
            this.appFolder = Path.Combine(this.root, "app");
            Directory.CreateDirectory(this.programFolder);
            Directory.CreateDirectory(Path.Combine(this.appFolder, "data"));
            // The script switches to its own folder and copies version.txt into launched.txt, so
            // launched.txt shows which version was actually started.
            File.WriteAllText(Path.Combine(this.appFolder, "app.sh"), "#!/bin/sh\ncd \"$(dirname \"$0\")\" && cat version.txt > launched.txt\n");
            // Needs a Unix-like host with chmod; without the execute bit the updater could not
            // start the script directly.
            Process.Start("chmod", "+x " + Path.Combine(this.appFolder, "app.sh")).WaitForExit(10000);
            File.WriteAllText(Path.Combine(this.appFolder, "version.txt"), "1");
            File.WriteAllText(Path.Combine(this.appFolder, "data", "a.txt"), "old a");
        }

        public void Dispose()
        {
            Directory.Delete(this.root, true);
        }

        [Fact]
        public void WholeUpdateReplacesFilesArchivesBackupAndRelaunches()
        {
            string source = Path.Combine(this.root, "zipsource");
            Directory.CreateDirectory(Path.Combine(source, "data"));
            File.WriteAllText(Path.Combine(source, "version.txt"), "2");
            File.WriteAllText(Path.Combine(source, "data", "a.txt"), "new a");
            File.WriteAllText(Path.Combine(source, "data", "b.txt"), "new b");
            string zip = Path.Combine(this.root, "update.zip");
            ZipFile.CreateFromDirectory(source, zip);
            // A stale Extracted folder from an earlier run; the later assertion that temp is gone
            // shows the updater must cope with and clear such leftovers.
            Directory.CreateDirectory(Path.Combine(this.programFolder, "temp", "Extracted"));
            File.WriteAllText(Path.Combine(this.programFolder, "temp", "Extracted", "version.txt"), "left by an earlier run");

            using (HttpListener listener = this.Serve(200, File.ReadAllBytes(zip), out string url))
            using (Process updater = this.StartUpdater(url))
            {
                Assert.True(updater.WaitForExit(60000), "the updater did not exit by itself");
            }

            string launched = Path.Combine(this.appFolder, "launched.txt");
            // Polled because the relaunched script runs on after the updater exits; the non-empty
            // check avoids reading launched.txt while it is still empty.
            Assert.True(WaitFor(() => File.Exists(launched) && File.ReadAllText(launched).Trim() != ""), "the updated program was not started");
            Assert.Equal("2", File.ReadAllText(launched).Trim());
            Assert.Equal("2", File.ReadAllText(Path.Combine(this.appFolder, "version.txt")));
            Assert.Equal("new a", File.ReadAllText(Path.Combine(this.appFolder, "data", "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(this.appFolder, "data", "b.txt")));
            // app.sh is not in the zip, so its survival shows the update overlays the folder
            // rather than replacing it wholesale.
            Assert.True(File.Exists(Path.Combine(this.appFolder, "app.sh")));
            Assert.False(Directory.Exists(Path.Combine(this.programFolder, "temp")));
            Assert.False(Directory.Exists(Path.Combine(this.programFolder, "backup")));
            // The old version is expected to end up zipped as OldBackup.zip, with entries under a
            // "backup/" prefix.
            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(this.programFolder, "OldBackup.zip")))
            using (StreamReader reader = new StreamReader(archive.GetEntry("backup/version.txt").Open()))
            {
                Assert.Equal("1", reader.ReadToEnd());
            }
        }

        [Fact]
        public void FailedDownloadLeavesProgramAsItWasAndShowsErrorBox()
        {
            using (HttpListener listener = this.Serve(404, new byte[0], out string url))
            using (Process updater = this.StartUpdater(url))
            {
                try
                {
                    // The listener stops itself after answering its single request, so IsListening
                    // turning false means the 404 has been sent.
                    Assert.True(WaitFor(() => !listener.IsListening), "the updater did not ask for the zip");
                    // After a grace period, a still-running updater is taken as blocked on its
                    // modal error box.
                    Thread.Sleep(3000);
                    Assert.False(updater.HasExited, "the updater exited instead of showing its error box");
                }
                finally
                {
                    // Killed in finally so that a failed assertion does not leave the updater
                    // waiting on its box.
                    Process.GetProcessById(updater.Id).Kill();
                }
            }

            // After a failed download the program files still hold version 1, the backup copy
            // remains, and nothing was extracted.
            Assert.Equal("1", File.ReadAllText(Path.Combine(this.appFolder, "version.txt")));
            Assert.Equal("old a", File.ReadAllText(Path.Combine(this.appFolder, "data", "a.txt")));
            Assert.False(File.Exists(Path.Combine(this.appFolder, "data", "b.txt")));
            Assert.Equal("1", File.ReadAllText(Path.Combine(this.programFolder, "backup", "version.txt")));
            Assert.False(Directory.Exists(Path.Combine(this.programFolder, "temp", "Extracted")));
        }

        [Fact]
        public void FailedCopyShowsErrorBox()
        {
            // A plain file named lib sits where the zip holds a lib directory, so copying
            // lib/x.txt into the program folder cannot succeed.
            File.WriteAllText(Path.Combine(this.appFolder, "lib"), "old lib");
            string source = Path.Combine(this.root, "zipsource");
            Directory.CreateDirectory(Path.Combine(source, "lib"));
            File.WriteAllText(Path.Combine(source, "lib", "x.txt"), "new x");
            string zip = Path.Combine(this.root, "update.zip");
            ZipFile.CreateFromDirectory(source, zip);

            using (HttpListener listener = this.Serve(200, File.ReadAllBytes(zip), out string url))
            using (Process updater = this.StartUpdater(url))
            {
                try
                {
                    Assert.True(WaitFor(() => !listener.IsListening), "the updater did not ask for the zip");
                    // ErrorBoxShown is polled for up to about 30 seconds.
                    Assert.True(WaitFor(ErrorBoxShown), "the updater showed no error box when the copy failed");
                }
                finally
                {
                    Process.GetProcessById(updater.Id).Kill();
                }
            }
        }

        /// <summary>
        /// Lists every window on the X display with xwininfo and treats a window named "OK" as the
        /// error box's button; needs a running X server.
        /// </summary>
        private static bool ErrorBoxShown()
        {
            ProcessStartInfo info = new ProcessStartInfo("xwininfo", "-root -tree");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process xwininfo = Process.Start(info))
            {
                return xwininfo.StandardOutput.ReadToEnd().Contains("\"OK\"");
            }
        }

        private HttpListener Serve(int status, byte[] body, out string url)
        {
            // Binding to port 0 makes the OS pick a free port, which is read off and released for
            // HttpListener to use.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/update.zip";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Answers exactly one request with the given status and body, then stops the listener;
            // as a background thread it cannot keep the test process alive while blocked in
            // GetContext.
            new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                listener.Stop();
            }) { IsBackground = true }.Start();
            return listener;
        }

        private Process StartUpdater(string url)
        {
            // Arguments in the order Program passes them to Form1: download URL, culture name,
            // then the script to relaunch; paths are quoted because the temp folder may contain
            // spaces.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Form1).Assembly.Location + "\" " + url + " en-US \"" + Path.Combine(this.appFolder, "app.sh") + "\"");
            info.UseShellExecute = false;
            // Redirects HOME so the updater's folder under it lands inside the test root.
            info.EnvironmentVariables["HOME"] = this.home;
            return Process.Start(info);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Checks up to 300 times, 100 ms apart (about 30 seconds); the final check after the
            // loop counts a condition that became true during the last sleep.
            for (int i = 0; i < 300; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
