/*
 * Checks that BaseSettings reads the upper-case key names from appsettings.json and lets
 * appsettings.local.json override them. It also checks that string values become numbers, that
 * LogSize gets a value not set in either file, that the log directory is created and that the
 * password stays out of ToString.
 */
using CYBERO.Utils;

namespace CYBERO.Tests;

public class SettingsTests
{
    [Fact]
    public void BaseSettings_ReadsTheAppsettingsFiles_WithTheOldKeyNames_LaterFilesWin()
    {
        string dir = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string logs = Path.Combine(dir, "logs");
        File.WriteAllText(Path.Combine(dir, "appsettings.json"), "{ \"CNSTR\": \"Database=alt\", \"CnType\": \"3\", \"LOG_PATH\": \"" + logs + "\", " +
                                                                 "\"LOGLEVEL\": \"7\", \"PROXY_ADR\": \"proxy\", \"PROXY_PORT\": \"8080\", \"SmtpPort\": \"587\" }");
        File.WriteAllText(Path.Combine(dir, "appsettings.local.json"), "{ \"LOGLEVEL\": \"9\" }");

        var settings = new BaseSettings();
        settings.CreateConfigurationBuilder(dir);
        settings.LoadAppConfig();

        // LOGLEVEL is 7 in the first file and 9 in the local one; the later file wins, giving 9.
        Assert.Equal(("Database=alt", 3, logs, 9), (settings.CnStr, settings.CnType, settings.LogPath, settings.LogLevel));
        Assert.Equal(("proxy", 8080, 587, 1024), (settings.ProxyHost, settings.ProxyPort, settings.SmtpPort, settings.LogSize));
        Assert.True(Directory.Exists(logs));

        settings.CnStr = "Server=localhost;Database=zeit.fdb;User=CYBERO;Password=geheim";
        // The password value must not appear in ToString, while the database name still does.
        Assert.DoesNotContain("geheim", settings.ToString());
        Assert.Contains("zeit.fdb", settings.ToString());
    }
}
