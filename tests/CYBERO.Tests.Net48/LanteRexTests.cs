/*
 * Starts the wizard through LanteRexRun and checks its behaviour at start-up: the lock file and
 * the log while it is open, the connection check against a Firebird database built for each test,
 * and the language switch. Every check on the window polls, because the window runs on its own
 * thread.
 */
using System;
using System.IO;
using Xunit;

namespace CYBERO.Tests.Net48
{
    public class LanteRexTests
    {
        [Fact]
        public void Start_OpensTheWizard_AndHoldsTheLockUntilClosed()
        {
            // All paths point to the run's folder, so the lock file and the log land where the
            // test looks for them.
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%", "TEMP_PATH", "%DIR%", "LOCK_PATH", "%DIR%", "LOGPATH", "%DIR%", "LOGLEVEL", "10"))
            {
                run.Agent.Start();
                LanteRexRun.Assert(() => File.Exists(Path.Combine(run.Dir, "update.lck")));
                LanteRexRun.Assert(() => run.Agent.Visible("btnNext"));

                // Close waits for Main to end, so the lock file and the thread state are checked
                // after shutdown.
                run.Agent.Close();

                Assert.False(run.Agent.Running);
                Assert.False(File.Exists(Path.Combine(run.Dir, "update.lck")));
                Assert.Contains("LanteRex started", File.ReadAllText(Path.Combine(run.Dir, "LanteRex.log")));
            }
        }

        [Fact]
        public void CheckCon_ListsTheUsersStillLoggedIn_AndGoesOnOnceThereAreNone()
        {
            string db = LanteRexRun.CreateDatabase(
                "insert into user_log values ('anna', 'pc-anna', current_timestamp, null)",
                "insert into user_log values ('bert', 'pc-bert', current_timestamp, current_timestamp)");
            int posted = 0;
            // Both are disposed in reverse order, so the wizard's domain is unloaded before the
            // event listener closes.
            using (var events = new FirebirdSql.Data.FirebirdClient.FbRemoteEvent(db))
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%", "TEMP_PATH", "%DIR%", "LOCK_PATH", "%DIR%", "CHECK_CON", "true", "DB_TYPE", "2", "CNSTR", db))
            {
                events.RemoteEventCounts += (s, e) => posted += e.Counts;
                events.Open();
                // Registered before the wizard starts, so a posting of EV_UPDATE during the check
                // is counted.
                events.QueueEvents(new[] { "EV_UPDATE" });

                run.Agent.Start();

                // Only anna has no logout time; bert logged out, so he is not listed. The blank
                // second entry is part of the expected list.
                LanteRexRun.Assert(() => run.Agent.Visible("lstCon") && run.Agent.Items("lstCon")[0] == "anna (pc-anna)");
                Assert.Equal(new[] { "anna (pc-anna)", "" }, run.Agent.Items("lstCon"));
                Assert.False(run.Agent.Visible("btnNext"));
                LanteRexRun.Assert(() => posted > 0);

                // Once every session has a logout time, the list must hide and Next must appear.
                Firebird.Execute(db, "update user_log set logout_time = current_timestamp");
                LanteRexRun.Assert(() => !run.Agent.Visible("lstCon") && run.Agent.Visible("btnNext"));
            }
        }

        [Fact]
        public void CheckCon_WaitsBeforeItAsksAgain_WhenTheQueryFails()
        {
            // eine Sitzung ohne session_time: das Lesen schlägt fehl; jede Anmeldung an der Datenbank wird gezählt
            string db = LanteRexRun.CreateDatabase(
                "insert into user_log values ('anna', 'pc-anna', null, null)",
                "create table anmeldung (zeit timestamp)",
                "create trigger anmeldung_zaehlen on connect as begin insert into anmeldung values (current_timestamp); end");
            // Pooling=false makes every open a new attachment, so the ON CONNECT trigger counts
            // each attempt.
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%", "TEMP_PATH", "%DIR%", "CHECK_CON", "true", "DB_TYPE", "2", "CNSTR", db + ";Pooling=false"))
            {
                run.Agent.Start();
                LanteRexRun.Assert(() => Convert.ToInt32(Firebird.Scalar(db, "select count(*) from anmeldung")) > 0);
                int vorher = Convert.ToInt32(Firebird.Scalar(db, "select count(*) from anmeldung"));
                System.Threading.Thread.Sleep(3000);

                // Within 3 s at most one more attachment is allowed, so a failing query is not
                // retried at once.
                Assert.True(Convert.ToInt32(Firebird.Scalar(db, "select count(*) from anmeldung")) - vorher <= 1);
            }
        }

        [Theory]
        [InlineData("en-GB", "Next > > >")]
        [InlineData("de", "Weiter > > >")]
        public void Lang_ShowsTheTextsOfTheLanguage(string aLang, string aNext)
        {
            using (var run = new LanteRexRun("BASE_PATH", "%DIR%", "TEMP_PATH", "%DIR%"))
            {
                run.Agent.Start("/LANG", aLang);

                // The exact button text of the chosen language.
                Assert.Equal(aNext, run.Agent.Text("btnNext"));
            }
        }
    }
}
