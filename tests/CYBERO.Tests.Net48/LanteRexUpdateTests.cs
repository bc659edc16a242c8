/*
 * Runs the wizard end to end on a Unix-like system, using stat, chmod, /bin/sh and /proc. Packages
 * are built with Paket.Create from a version, the version it requires, script actions, a flag and
 * the files it carries. The tests click through the pages and then check files, permissions,
 * database rows and started processes. The tests cover a chained local update, /SCRIPT without a
 * window, the command-line switches and a self-update that restarts the program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CYBERO.Tests.Net48
{
    public class LanteRexUpdateTests
    {
        /// <summary>
        /// stat -c %a prints the octal permission digits, for example "640" after the Chmod action.
        /// </summary>
        private static string Stat(string aFile)
        {
            var p = Process.Start(new ProcessStartInfo("stat", "-c %a \"" + aFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string mode = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return mode;
        }

        [Fact]
        public void LocalUpdate_ListsThePackagesChainedFromCcVersion_RunsThem_LogsSwUpdate_AndStartsTheAppOnClose()
        {
            // CC$VERSION makes 1.0.0 the current version, and the two sw_update rows must be
            // marked finished afterwards.
            string db = LanteRexRun.CreateDatabase(
                "insert into CC$VERSION values ('1.0.0', current_timestamp)",
                "insert into sw_update values ('1.1.0', 0, null, 0)",
                "insert into sw_update values ('1.2.0', 0, null, 0)");
            // A fresh registry key for each run keeps SetParam and GetParam apart from other runs.
            string key = @"HKEY_CURRENT_USER\Software\CYBERO-Test\" + Guid.NewGuid().ToString("N");
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%/base", "TEMP_PATH", "%DIR%/temp", "PAKET_PATH", "%DIR%/pakete",
                                             "EXE_VERSION", "", "DBLOG", "true", "DB_TYPE", "2", "CNSTR", db,
                                             "START_APP", "%DIR%/start.sh", "LOGPATH", "%DIR%", "LOGLEVEL", "10"))
            {
                string pakete = Path.Combine(run.Dir, "pakete");
                // The order of actions matters: SetParam stores %VERSION% and GetParam reads it
                // back into GELESEN. The next FileCopy therefore writes base/1.1.0.txt, as checked
                // below.
                Paket.Create(pakete, "1.1.0", "1.0.0",
                    "<MakeDir Dir=\"%BASE%/daten\" />" +
                    "<FileCopy Source=\"neu.txt\" Dest=\"%BASE%/daten/neu.txt\" />" +
                    "<Unzip Source=\"bilder.zip\" Dest=\"%BASE%/bilder\" />" +
                    "<Execute File=\"/bin/sh\" Args=\"-c &quot;echo ausgefuehrt &gt; %BASE%/execute.txt&quot;\" />" +
                    "<SetParam Key=\"" + key + "\" Name=\"Pfad\" Value=\"%VERSION%\" />" +
                    "<GetParam Key=\"" + key + "\" Name=\"Pfad\" Param=\"GELESEN\" />" +
                    "<FileCopy Source=\"neu.txt\" Dest=\"%BASE%/%GELESEN%.txt\" />" +
                    "<Chmod File=\"%BASE%/daten/neu.txt\" Mode=\"640\" />",
                    false, Paket.File("neu.txt", "Version 1.1"), Paket.File("bilder.zip", Paket.Zip(Paket.File("logo.txt", "Logo"))));
                // Requires 1.1.0 and checks for a file that 1.1.0 created, so it only works after
                // the first package.
                Paket.Create(pakete, "1.2.0", "1.1.0", "<CheckFile File=\"%BASE%/daten/neu.txt\" /><FileCopy Source=\"zwei.txt\" Dest=\"%BASE%/zwei.txt\" />",
                    false, Paket.File("zwei.txt", "Version 1.2"));
                // Also requires 1.0.0, but is created with true as the flag and must not appear in
                // the package list.
                Paket.Create(pakete, "9.9.9", "1.0.0", "<FileDelete File=\"%BASE%/daten/neu.txt\" />", true);
                // The start script only touches a marker file, so the test can see that START_APP
                // ran.
                File.WriteAllText(Path.Combine(run.Dir, "start.sh"), "#!/bin/sh\ntouch " + Path.Combine(run.Dir, "gestartet") + "\n");
                Process.Start("chmod", "+x " + Path.Combine(run.Dir, "start.sh")).WaitForExit();

                run.Agent.Start();
                LanteRexRun.Assert(() => run.Agent.Visible("btnNext"));
                run.Agent.Click("btnNext");
                // The chain is 1.0.0 to 1.1.0 to 1.2.0.
                Assert.Equal(new[] { "1.1.0", "1.2.0" }, run.Agent.Items("lstPaket"));
                Assert.True(run.Agent.Visible("btnNext"));
                run.Agent.Click("btnNext");
                run.Agent.Click("btnStart");

                // The Next button reading "Finish" marks the end of the run.
                LanteRexRun.Assert(() => run.Agent.Text("btnNext") == "Finish" && run.Agent.Visible("btnNext"));
                string[] progress = run.Agent.Items("lstAktivity");
                Assert.Equal("Starting package 1.1.0", progress[0]);
                // The expected line has two slashes after the base path and is matched exactly.
                Assert.Contains("  Copying to " + Path.Combine(run.Dir, "base") + "//daten/neu.txt", progress);
                Assert.Equal("Starting package 1.2.0", progress[progress.Length - 5]);
                Assert.DoesNotContain(progress, l => l.Contains("Error"));
                // One step for each package.
                Assert.Equal(2, run.Agent.Value("pgbTotal"));

                string basis = Path.Combine(run.Dir, "base");
                Assert.Equal("Version 1.1", File.ReadAllText(Path.Combine(basis, "daten", "neu.txt")));
                Assert.Equal("640", Stat(Path.Combine(basis, "daten", "neu.txt")));
                Assert.Equal("Logo", File.ReadAllText(Path.Combine(basis, "bilder", "logo.txt")));
                Assert.Equal("ausgefuehrt", File.ReadAllText(Path.Combine(basis, "execute.txt")).Trim());
                Assert.True(File.Exists(Path.Combine(basis, "1.1.0.txt")));
                Assert.Equal("Version 1.2", File.ReadAllText(Path.Combine(basis, "zwei.txt")));
                // Both sw_update rows must be finished, with status 1 and an update time.
                Assert.Equal(2, Convert.ToInt32(Firebird.Scalar(db, "select count(*) from sw_update where fl_finished = -1 and status = 1 and update_time is not null")));

                // Finish must run START_APP and end Main.
                run.Agent.Click("btnNext");
                LanteRexRun.Assert(() => File.Exists(Path.Combine(run.Dir, "gestartet")));
                LanteRexRun.Assert(() => !run.Agent.Running);
            }
        }
    
        [Fact]
        public void Script_RunsOneUpdateScriptWithoutTheWizard()
        {
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%/base", "TEMP_PATH", "%DIR%/temp"))
            {
                string script = Path.Combine(run.Dir, "script", "update.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(script));
                File.WriteAllText(Path.Combine(run.Dir, "script", "a.txt"), "aus dem Script");
                File.WriteAllText(script, Paket.Script("2.0", "", "<FileCopy Source=\"a.txt\" Dest=\"%BASE%/a.txt\" /><FileDelete File=\"%BASE%/alt.txt\" />"));
                Directory.CreateDirectory(Path.Combine(run.Dir, "base"));
                File.WriteAllText(Path.Combine(run.Dir, "base", "alt.txt"), "alt");

                // Blocks until the script is done; no window is opened.
                run.Agent.Main("/SCRIPT", script);

                Assert.Equal("aus dem Script", File.ReadAllText(Path.Combine(run.Dir, "base", "a.txt")));
                Assert.False(File.Exists(Path.Combine(run.Dir, "base", "alt.txt")));
                // False because Main was called directly and no thread was started.
                Assert.False(run.Agent.Running);
            }
        }

        [Fact]
        public void Switches_BaseAndTempPath_NoVersionCheck_AndExitOnFinish()
        {
            // EXE_VERSION points to the copied executable, whose version the package requirement
            // is compared against.
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%/base", "TEMP_PATH", "%DIR%/temp", "PAKET_PATH", "%DIR%/pakete", "EXE_VERSION", "%DIR%/app/LanteRex.exe"))
            {
                // benötigt Version 0.9, die aktuelle ist 1.0.0: nur ohne Versionsprüfung in der Liste
                Paket.Create(Path.Combine(run.Dir, "pakete"), "3.0", "0.9", "<FileCopy Source=\"b.txt\" Dest=\"%BASE%/b.txt\" />", false, Paket.File("b.txt", "B"));
                string basis = Path.Combine(run.Dir, "anderebasis");
                string temp = Path.Combine(run.Dir, "anderestemp");

                // /BASEPATH and /TEMPPATH override the configured paths, and /EXITONFINISH ends
                // Main without a click on Finish.
                run.Agent.Start("/NOVERSIONCHECK", "/BASEPATH", basis, "/TEMPPATH", temp, "/EXITONFINISH");
                LanteRexRun.Assert(() => run.Agent.Visible("btnNext"));
                run.Agent.Click("btnNext");
                Assert.Equal(new[] { "3.0" }, run.Agent.Items("lstPaket"));
                run.Agent.Click("btnNext");
                run.Agent.Click("btnStart");

                LanteRexRun.Assert(() => !run.Agent.Running);
                Assert.Equal("B", File.ReadAllText(Path.Combine(basis, "b.txt")));
                // Each package is unpacked into update_<version> below the temp path.
                Assert.True(Directory.Exists(Path.Combine(temp, "update_3.0")));
                // The configured base path is never used.
                Assert.False(Directory.Exists(Path.Combine(run.Dir, "base")));
            }
        }

        [Fact]
        public void Selfupdate_RestartsLanteRexThroughSelfupdateExe()
        {
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%/base", "TEMP_PATH", "%DIR%/temp", "PAKET_PATH", "%DIR%/pakete",
                                             "EXE_VERSION", "%DIR%/app/LanteRex.exe", "LOCK_PATH", "%DIR%", "LOGPATH", "%DIR%", "LOGLEVEL", "10"))
            {
                byte[] lanterex = File.ReadAllBytes(Path.Combine(run.App, "LanteRex.exe"));
                // The package carries a copy of the program's own executable.
                Paket.Create(Path.Combine(run.Dir, "pakete"), "1.1.0", "1.0.0", "<Selfupdate Source=\"LanteRex.exe\" />", false, Paket.File("LanteRex.exe", lanterex));

                run.Agent.Start();
                LanteRexRun.Assert(() => run.Agent.Visible("btnNext"));
                run.Agent.Click("btnNext");
                run.Agent.Click("btnNext");
                run.Agent.Click("btnStart");
                // Polls until a message box is open and answers it with OK.
                LanteRexRun.Assert(() => run.Agent.AnswerMessage(DialogResult.OK) != "");

                // der Wizard beendet sich, selfupdate.exe legt LanteRex.exe.new an seinen Platz und startet es neu
                LanteRexRun.Assert(() => !run.Agent.Running);
                Assert.True(File.Exists(Path.Combine(run.App, "selfupdate.exe")));
                string log = Path.Combine(run.Dir, "LanteRex.log");
                // Two start lines in the log: the first run and the restarted one.
                LanteRexRun.Assert(() => File.ReadAllLines(log).Count(l => l.EndsWith("LanteRex started")) == 2);
                Assert.False(File.Exists(Path.Combine(run.App, "LanteRex.exe.new")));

                // The restarted process runs outside the test. Any process whose /proc cmdline
                // mentions the copied executable is killed, and errors from processes that vanish
                // or cannot be read are ignored.
                foreach (string proc in Directory.GetDirectories("/proc"))
                {
                    try
                    {
                        if (File.ReadAllText(Path.Combine(proc, "cmdline")).Contains(Path.Combine(run.App, "LanteRex.exe")))
                            Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill();
                    }
                    catch (Exception) { }
                }
            }
        }
    }
}
