using System;
using System.IO;
using System.Threading;
using CYBERO.Utils;
using Xunit;

namespace CYBERO.Tests
{
    /// <summary>
    /// Dateilogging von CYBERO.Utils (beide Ausprägungen)
    /// </summary>
    public class LoggingTests
    {
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cybero-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        [Fact]
        public void WritesMessagesBelowTheLogLevel_IntoTheDayFile()
        {
            string dir = NewDir();
            var log = new Logging(dir, 10, "App");

            log.WriteLog("Info", "Test.Write", "geschrieben", 2);
            log.WriteLog("Debug", "Test.Write", "zu ausführlich", 25);

            string text = File.ReadAllText(Path.Combine(dir, "global_App_" + Today + ".log"));
            Assert.Contains(" (2): ", text);
            Assert.Contains("(Info) Test.Write: geschrieben", text);
            Assert.DoesNotContain("zu ausführlich", text);
        }

        [Fact]
        public void PerVehicleFiles_MonthFiles_AndTheSizeLimit()
        {
            string dir = NewDir();
            var log = new Logging(dir, 10, "Fz", true, 1, true, 5);

            log.WriteLog("W-123", "Info", "Test", "Fahrzeug eins", 1);
            log.WriteLog("G-9", "Info", "Test", "Fahrzeug zwei", 1);
            log.WriteLog("W-123", "Info", "Test", new string('x', 2500), 1);
            log.WriteLog("W-123", "Info", "Test", "nach dem Limit", 1);

            string month = DateTime.Now.ToString("yyyy-MM");
            Assert.Contains("Fahrzeug zwei", File.ReadAllText(Path.Combine(dir, "G-9_Fz_" + month + ".log")));
            string w = File.ReadAllText(Path.Combine(dir, "W-123_Fz_" + month + ".log"));
            Assert.StartsWith(DateTime.Now.ToString("dd.MM.yyyy"), w);
            Assert.Contains("NEUES LOGFILE WURDE ERSTELLT", w);
            Assert.DoesNotContain("Fahrzeug eins", w);
            Assert.Contains("nach dem Limit", w);
#if NET
            log.WriteLog("allgemein", 1);
            Assert.Contains("allgemein", File.ReadAllText(log.GetCurrentLogFilename()));
#endif
        }

        [Fact]
        public void CachedMode_WritesTheCollectedMessagesLater()
        {
            string dir = NewDir();
            var log = new Logging(dir, 10, "Cache");
            log.AktivateCachedMode();
            Thread.Sleep(300);

            log.WriteLog("gesammelt", 1);
            string file = Path.Combine(dir, "global_Cache_" + Today + ".log");
            Assert.False(File.Exists(file));

            for (int i = 0; i < 50 && !File.Exists(file); i++) Thread.Sleep(100);
            Assert.Contains("gesammelt", File.ReadAllText(file));
        }

        [Fact]
        public void CachedMode_PerVehicleFiles_AVehicleThatCannotBeWrittenDoesNotStopTheOthers()
        {
            string dir = NewDir();
            var log = new Logging(dir, 10, "Fz", true, 0, true, 5);
            log.AktivateCachedMode();

            log.WriteLog("ohne/ordner", "Info", "Test", "geht nicht", 1);
            log.WriteLog("W-123", "Info", "Test", "gesammelt", 1);

            string file = Path.Combine(dir, "W-123_Fz_" + DateTime.Now.ToString("yyyy-MM") + ".log");
            for (int i = 0; i < 50 && !File.Exists(file); i++) Thread.Sleep(100);
            Assert.Contains("gesammelt", File.ReadAllText(file));
        }
    }
}
