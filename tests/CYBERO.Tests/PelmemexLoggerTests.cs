/*
 * Checks the logger provider and the Logging class it wraps. An entry must land in
 * global_<name>_<date>.log with its category, and a write must delete a file created ten days
 * earlier while keeping a new one.
 */
using CYBERO.Utils;
using Microsoft.Extensions.Logging;

namespace CYBERO.Tests;

public class PelmemexLoggerTests
{
    [Fact]
    public void LoggerProvider_WritesIntoTheLogFile_WithTheCategory()
    {
        string dir = Directory.CreateTempSubdirectory("cybero-log-").FullName;
        var provider = new PelmemexLoggerProvider(new Logging(dir, 10, "Host"));

        provider.CreateLogger("Worker").LogInformation("gestartet {Port}", 7030);

        // The file name uses today's local date.
        string text = File.ReadAllText(Path.Combine(dir, "global_Host_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
        Assert.Contains(" (2): ", text);
        Assert.Contains("(Worker) gestartet 7030", text);
    }

    [Fact]
    public void OldLogFiles_AreDeletedWhenWriting()
    {
        string dir = Directory.CreateTempSubdirectory("cybero-log-").FullName;
        string old = Path.Combine(dir, "global_Alt_2020-01-01.log");
        File.WriteAllText(old, "alt");
        // Only the old file's creation time is moved back; the other file keeps the current time.
        File.SetCreationTime(old, DateTime.Now.AddDays(-10));
        string young = Path.Combine(dir, "global_Alt_gestern.log");
        File.WriteAllText(young, "jung");

        new Logging(dir, 10, "Alt", true, 12, 5).WriteLog("neu", 1);

        // Deletion is polled up to 50 times at 100 ms, five seconds in all.
        for (int i = 0; i < 50 && File.Exists(old); i++) Thread.Sleep(100);
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(young));
    }
}
