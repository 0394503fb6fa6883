using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Belvotra.IxveLin.Update;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Belvotra.IxveLin.Update.Tests
{
    /// <summary>
    /// Runs the built updater (with the stand-in main program beside it) on a copy of its folder.
    /// </summary>
    public class UpdaterTests
    {
        static string CopyUpdater(string root)
        {
            string dir = Path.Combine(root, "app");
            Directory.CreateDirectory(Path.Combine(dir, "Update"));
            string bin = Path.GetDirectoryName(typeof(CyreRia).Assembly.Location);
            foreach (string file in Directory.GetFiles(bin).Where(f => f.EndsWith(".exe") || f.EndsWith(".dll") || f.EndsWith(".config")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }

        static void RunUpdater(string dir, string args)
        {
            var start = new ProcessStartInfo("mono", "CyreRia.exe " + args) { WorkingDirectory = dir, UseShellExecute = false };
            using (Process p = Process.Start(start))
                Assert.True(p.WaitForExit(60000), "the updater did not end");
        }

        static string MainProgramRecord(string dir)
        {
            string log = Path.Combine(dir, "IxveLin.log");
            for (int i = 0; i < 200 && !File.Exists(log); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            return File.ReadAllText(log);
        }

        static void WritePackage(string path, params string[] names)
        {
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                foreach (string name in names)
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    byte[] data = Encoding.UTF8.GetBytes("data of " + name);
                    zip.Write(data, 0, data.Length);
                }
            }
        }

        static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "cyreria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        [Fact]
        public void FinishedUpdateIsAppliedAndMainProgramStartedWithFirstFourArguments()
        {
            string root = NewRoot();
            string dir = CopyUpdater(root);
            Directory.CreateDirectory(Path.Combine(dir, "blocked.txt"));
            WritePackage(Path.Combine(dir, "Update", "CyreRiaFile.zip"), "a.txt", "../outside.txt", "blocked.txt", "sub/b.txt");
            File.Create(Path.Combine(dir, "Update", "Completed")).Close();

            RunUpdater(dir, "1 2 3 4 5");

            Assert.Equal("data of a.txt", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("data of sub/b.txt", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
            Assert.Contains("blocked.txt", File.ReadAllText(Path.Combine(dir, "UpdateError.txt"), Encoding.GetEncoding("gb2312")));
            Assert.False(File.Exists(Path.Combine(dir, "Update", "CyreRiaFile.zip")));
            Assert.False(File.Exists(Path.Combine(dir, "Update", "Completed")));
            Assert.Contains("started with 4 argument(s): 1 2 3 4" + Environment.NewLine, MainProgramRecord(dir));
        }

        [Fact]
        public void BmpPackageIsAppliedWhenZipIsAbsentAndFewerArgumentsStartMainProgramWithNone()
        {
            string dir = CopyUpdater(NewRoot());
            WritePackage(Path.Combine(dir, "Update", "CyreRiaFile_zip.bmp"), "c.txt");
            File.Create(Path.Combine(dir, "Update", "Completed")).Close();

            RunUpdater(dir, "1 2 3");

            Assert.Equal("data of c.txt", File.ReadAllText(Path.Combine(dir, "c.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "Update", "CyreRiaFile_zip.bmp")));
            Assert.Contains("started with 0 argument(s)", MainProgramRecord(dir));
        }

        /// <summary>
        /// Serves the package on 127.0.0.1, answering the first requests with an error; a request
        /// with a Range header gets the rest from its start. Returns the URL.
        /// </summary>
        static string ServePackage(byte[] package, int failures, StringBuilder requests)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string range = context.Request.Headers["Range"];
                    lock (requests) requests.AppendLine("GET " + range);
                    if (failures-- > 0)
                        context.Response.StatusCode = 500;
                    else
                    {
                        int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                        if (range != null)
                        {
                            context.Response.StatusCode = 206;
                            context.Response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, package.Length - 1, package.Length));
                        }
                        context.Response.ContentLength64 = package.Length - from;
                        context.Response.OutputStream.Write(package, from, package.Length - from);
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return string.Format("http://127.0.0.1:{0}/CyreRiaFile_zip.bmp", port);
        }

        [Fact]
        public void DownloadWritesPackageAndCompletedMarker()
        {
            string dir = CopyUpdater(NewRoot());
            byte[] package = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();

            RunUpdater(dir, ServePackage(package, 0, new StringBuilder()));

            Assert.Equal(package, File.ReadAllBytes(Path.Combine(dir, "Update", "CyreRiaFile.zip")));
            Assert.True(File.Exists(Path.Combine(dir, "Update", "Completed")));
        }

        [Fact]
        public void FailedDownloadIsRetriedOnceThenResumedWithRangeRequest()
        {
            string dir = CopyUpdater(NewRoot());
            byte[] package = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
            var requests = new StringBuilder();

            RunUpdater(dir, ServePackage(package, 2, requests));

            Assert.Equal(package, File.ReadAllBytes(Path.Combine(dir, "Update", "CyreRiaFile.zip")));
            Assert.True(File.Exists(Path.Combine(dir, "Update", "Completed")));
            Assert.EndsWith("GET bytes=0-" + Environment.NewLine, requests.ToString());
        }
    }
}
