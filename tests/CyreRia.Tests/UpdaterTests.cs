/*
 * Runs the real updater executable end to end under mono in a fresh temporary folder per test and
 * checks its effects on disk. Each test copies the built binaries into root/app with an empty
 * Update folder. It then either places a package and a Completed marker there, or passes a URL
 * served by ServePackage on loopback, and finally inspects the extracted files, UpdateError.txt,
 * the downloaded package and the log the main program writes. The started process reads only its
 * working directory and arguments, so tests share nothing but the temp folder and the build
 * output.
 */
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
        /// <summary>
        /// Copies every .exe, .dll and .config from the folder holding the CyreRia assembly, so the
        /// updater runs beside its libraries and the main program it starts.
        /// </summary>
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
            // UseShellExecute is false because WorkingDirectory must apply to the process; the
            // updater finds Update and writes its files relative to that folder.
            var start = new ProcessStartInfo("mono", "CyreRia.exe " + args) { WorkingDirectory = dir, UseShellExecute = false };
            using (Process p = Process.Start(start))
                Assert.True(p.WaitForExit(60000), "the updater did not end");
        }

        /// <summary>
        /// The main program may start after the updater exits, so this polls up to 20 seconds for
        /// the log and then waits 200 ms more so the write can finish.
        /// </summary>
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
                // Each entry's content is "data of " plus its name, which lets the assertions tell
                // the extracted files apart.
                zip.NameTransform = null;//names as given, with '\\' as some zip tools write them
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
            // A directory named blocked.txt makes writing the entry of that name fail; the test
            // expects the failure to be recorded in UpdateError.txt.
            Directory.CreateDirectory(Path.Combine(dir, "blocked.txt"));
            // The entries cover a plain file, a "../" name that would land beside app, a blocked
            // name, and forward and backslash subfolders; the assertions expect both separator
            // styles to become real folders.
            WritePackage(Path.Combine(dir, "Update", "CyreRiaFile.zip"), "a.txt", "../outside.txt", "blocked.txt", "sub/b.txt", "win\\sub\\c.txt");
            // The empty Completed marker is what the test relies on to make the updater apply the
            // package instead of downloading.
            File.Create(Path.Combine(dir, "Update", "Completed")).Close();

            // Five arguments are passed; the last assertion expects the main program to receive
            // only the first four, "1 2 3 4".
            RunUpdater(dir, "1 2 3 4 5");

            Assert.Equal("data of a.txt", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("data of sub/b.txt", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.Equal("data of win\\sub\\c.txt", File.ReadAllText(Path.Combine(dir, "win", "sub", "c.txt")));
            Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
            // The error file is read with the gb2312 encoding, the encoding the test expects the
            // updater to write it in.
            Assert.Contains("blocked.txt", File.ReadAllText(Path.Combine(dir, "UpdateError.txt"), Encoding.GetEncoding("gb2312")));
            // After a successful run both the package and the Completed marker are expected to be
            // gone, so a second start would not apply it again.
            Assert.False(File.Exists(Path.Combine(dir, "Update", "CyreRiaFile.zip")));
            Assert.False(File.Exists(Path.Combine(dir, "Update", "Completed")));
            Assert.Contains("started with 4 argument(s): 1 2 3 4" + Environment.NewLine, MainProgramRecord(dir));
        }

        [Fact]
        public void BmpPackageIsAppliedWhenZipIsAbsentAndFewerArgumentsStartMainProgramWithNone()
        {
            string dir = CopyUpdater(NewRoot());
            // Only the _zip.bmp package name is present here, so this checks the updater's second
            // package name.
            WritePackage(Path.Combine(dir, "Update", "CyreRiaFile_zip.bmp"), "c.txt");
            File.Create(Path.Combine(dir, "Update", "Completed")).Close();

            // With three arguments, fewer than four, the main program is expected to start with no
            // arguments at all.
            RunUpdater(dir, "1 2 3");

            Assert.Equal("data of c.txt", File.ReadAllText(Path.Combine(dir, "c.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "Update", "CyreRiaFile_zip.bmp")));
            Assert.Contains("started with 0 argument(s)", MainProgramRecord(dir));
        }

        /// <summary>
        /// Serves the package on 127.0.0.1, breaking the first requests off halfway with a reset; a
        /// request with a Range header gets the rest from its start, or the whole package when the
        /// range is ignored. Returns the URL.
        /// </summary>
        static string ServePackage(byte[] package, int failures, StringBuilder requests, bool honourRange = true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        string line, range = null;
                        // Headers are read up to the blank line; "Range: bytes=50000-" becomes
                        // "50000" since Substring(13) drops the 13-character prefix and TrimEnd
                        // removes the dash.
                        while ((line = reader.ReadLine()) != "")
                            if (line.StartsWith("Range: bytes=")) range = line.Substring(13).TrimEnd('-');
                        lock (requests) requests.AppendLine("GET " + range);
                        // When the range is ignored, from stays 0 and the reply is a plain 200
                        // with the whole package, even though a range was asked.
                        int from = range != null && honourRange ? int.Parse(range) : 0;
                        string status = range != null && honourRange
                            ? string.Format("206 Partial Content\r\nContent-Range: bytes {0}-{1}/{2}", from, package.Length - 1, package.Length)
                            : "200 OK";
                        // Content-Length is what remains from from; for a 100000-byte package and
                        // from = 50000 it is 50000.
                        byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", status, package.Length - from));
                        stream.Write(head, 0, head.Length);
                        // The post-decrement means failures = 2 breaks the first two connections
                        // (2 > 0, 1 > 0) and serves the third in full.
                        if (failures-- > 0)
                        {
                            // A broken reply always sends the first half of the package from
                            // offset 0, 50000 bytes of 100000, whatever range was asked.
                            stream.Write(package, 0, package.Length / 2);
                            Thread.Sleep(200);
                            // Linger with a zero timeout makes Close send a TCP reset instead of a
                            // normal close, so the client sees an error and not a short but clean
                            // end.
                            client.LingerState = new LingerOption(true, 0);
                            client.Client.Close();
                        }
                        else
                            stream.Write(package, from, package.Length - from);
                    }
                    catch (IOException) { }
                    client.Close();
                }
            }) { IsBackground = true }.Start();
            return string.Format("http://127.0.0.1:{0}/CyreRiaFile_zip.bmp", ((IPEndPoint)listener.LocalEndpoint).Port);
        }

        [Fact]
        public void DownloadWritesPackageAndCompletedMarker()
        {
            string dir = CopyUpdater(NewRoot());
            byte[] package = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();

            // A URL as the only argument is expected to make the updater download instead of
            // applying a package.
            RunUpdater(dir, ServePackage(package, 0, new StringBuilder()));

            // The served name ends in _zip.bmp, yet the test expects the data saved as
            // Update/CyreRiaFile.zip, byte for byte, with the Completed marker beside it.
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
            // Only the last request is checked: it must ask for the range from 50000, the half
            // that the broken transfers delivered.
            Assert.EndsWith("GET 50000" + Environment.NewLine, requests.ToString());
        }

        [Fact]
        public void ResumeFromServerIgnoringRangeKeepsOnlyTheWholePackage()
        {
            string dir = CopyUpdater(NewRoot());
            byte[] package = Enumerable.Range(0, 100000).Select(i => (byte)(i * 3)).ToArray();

            // With honourRange false, a resumed request gets a 200 with the full package; the test
            // expects the file to hold exactly that package and not the earlier half joined to it.
            RunUpdater(dir, ServePackage(package, 2, new StringBuilder(), false));

            Assert.Equal(package, File.ReadAllBytes(Path.Combine(dir, "Update", "CyreRiaFile.zip")));
        }
    }
}
