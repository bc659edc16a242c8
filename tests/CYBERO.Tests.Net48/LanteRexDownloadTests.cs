/*
 * Tests the download path in two ways. The first test starts the wizard with /DOWNLOAD and reads
 * its window through the agent. The second drives DownloadManager directly, with ServiceURL set to
 * a local folder that holds package files named by their numeric id. Before the second test
 * downloads, it seeds the package folder with one truncated package and one corrupt package, each
 * with a "_<version>" descriptor. It then checks that StartDownload completes both, that a package
 * the service cannot deliver ends with -1, and that UpdateManager afterwards finds both packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CYBERO.AutoUpdate;
using Xunit;

namespace CYBERO.Tests.Net48
{
    public class LanteRexDownloadTests
    {
        [Fact]
        public void Download_ShowsTheRefusalOfTheUpdateService_AndOffersNoNext()
        {
            // Arguments come as key/value pairs, and %DIR% becomes the run's own temp folder.
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%/base", "TEMP_PATH", "%DIR%/temp", "PAKET_PATH", "%DIR%/pakete"))
            {
                Directory.CreateDirectory(Path.Combine(run.Dir, "pakete"));
                // A leftover descriptor that /CLEANUPPACKAGESBEFOREDOWNLOAD must remove; the next
                // asserts check that the folder is empty right after Start.
                File.WriteAllText(Path.Combine(run.Dir, "pakete", "_0.9"), "alt");

                run.Agent.Start("/DOWNLOAD", "/LIC", "anything", "/VERSION", "1.0.0", "/CLEANUPPACKAGESBEFOREDOWNLOAD");
                Assert.Empty(Directory.GetFiles(Path.Combine(run.Dir, "pakete")));
                // Polled, because the wizard runs on its own thread and Next may not be shown yet.
                LanteRexRun.Assert(() => run.Agent.Visible("btnNext"));
                run.Agent.Click("btnNext");

                // The list item strings are compared exactly as their ToString yields them.
                Assert.Equal(new[] { "Update not allowed|-1|1" }, run.Agent.Items("lstDownload"));
                Assert.True(run.Agent.LaidOut("lstDownload"));
                Assert.False(run.Agent.Visible("btnNext"));
                Assert.False(run.Agent.Visible("btnBack"));
            }
        }

        /// <summary>
        /// BitConverter gives "AB-CD-…" and Replace drops the dashes, so the 16 hash bytes become
        /// 32 uppercase hex characters, as the descriptor files hold them.
        /// </summary>
        private static string Md5(byte[] aData)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(aData)).Replace("-", "");
            }
        }

        [Fact]
        public void DownloadManager_LoadsThePackagesInChunks_ResumesACutDownload_AndLoadsACorruptOneAgain()
        {
            string dir = LanteRexRun.NewDir();
            string server = Path.Combine(dir, "server");
            string pakete = Path.Combine(dir, "pakete");
            Directory.CreateDirectory(server);
            Directory.CreateDirectory(pakete);
            // 5 MiB from a fixed seed, so the package is larger than the 2 MiB already on disk and
            // is the same on every run.
            var big = new byte[5 * 1024 * 1024];
            new Random(1).NextBytes(big);
            // Package a updates 1.0.0 to 1.1.0, and b updates 1.1.0 to 1.2.0.
            byte[] a = Paket.Zip(Paket.File("update.xml", Paket.Script("1.1.0", "1.0.0", "")), Paket.File("gross.bin", big));
            byte[] b = Paket.Zip(Paket.File("update.xml", Paket.Script("1.2.0", "1.1.0", "")));
            // On the server, files are named by the id later passed to AddPaket (11 and 12).
            File.WriteAllBytes(Path.Combine(server, "11.dat"), a);
            File.WriteAllBytes(Path.Combine(server, "12.dat"), b);

            // 1.1.0 wurde nach dem ersten Teil abgebrochen, von 1.2.0 liegt ein beschädigter Teil da
            File.WriteAllBytes(Path.Combine(pakete, "1.1.0.dat"), a.Take(2 * 1024 * 1024).ToArray());
            // Descriptor lines: version, id, MD5, full length and bytes already on disk; here 2
            // MiB, matching the truncated file, so the download must resume there.
            File.WriteAllLines(Path.Combine(pakete, "_1.1.0"), new[] { "1.1.0", "11", Md5(a), a.Length.ToString(), (2 * 1024 * 1024).ToString() });
            // 100 zero bytes with a descriptor that claims 100 bytes. The content cannot match
            // Md5(b), so the check fails and 1.2.0 is loaded again, as the log asserts expect.
            File.WriteAllBytes(Path.Combine(pakete, "1.2.0.dat"), new byte[100]);
            File.WriteAllLines(Path.Combine(pakete, "_1.2.0"), new[] { "1.2.0", "12", Md5(b), b.Length.ToString(), "100" });

            var log = new List<string>();
            var download = new DownloadManager { TempPath = pakete, ServiceURL = server, LizKey = "anything" };
            // The lock guards the list in case log messages arrive from more than one thread.
            download.OnLog = (m, l) => { lock (log) log.Add(m); };
            download.AddPaket("1.1.0", 11, Md5(a), a.Length);
            download.AddPaket("1.2.0", 12, Md5(b), b.Length);

            Assert.Equal(1, download.StartDownload());

            Assert.Equal(a, File.ReadAllBytes(Path.Combine(pakete, "1.1.0.dat")));
            Assert.Equal(b, File.ReadAllBytes(Path.Combine(pakete, "1.2.0.dat")));
            Assert.Contains("(1.1.0) Setze Download fort ...", log);
            Assert.DoesNotContain(log, l => l.StartsWith("(1.1.0) MD5 Prüfung nicht OK"));
            Assert.Contains("(1.2.0) MD5 Prüfung nicht OK", log);

            // ein Paket, das der Dienst nicht liefert: der Download endet mit Fehler
            var abgelehnt = new DownloadManager { TempPath = pakete, ServiceURL = server, LizKey = "anything" };
            abgelehnt.AddPaket("1.3.0", 13, Md5(b), b.Length);
            // Run on a task with a 30 s limit, so a hang fails the test instead of blocking it.
            Task<int> ende = Task.Run(() => abgelehnt.StartDownload());
            Assert.True(ende.Wait(30000));
            Assert.Equal(-1, ende.Result);

            // FindUpdates reads the descriptors left in the package folder and must list them in
            // version order.
            var update = new UpdateManager { PaketPath = pakete, ExeVersion = typeof(LanteRex.MainForm).Assembly.Location };
            Assert.True(update.FindUpdates());
            Assert.Equal(new[] { "1.1.0", "1.2.0" }, new[] { update[0].Version, update[1].Version });
        }
    }
}
