/*
 * Builds and runs a generic host for the Worker background service, usable as a Windows service or
 * under systemd. Settings are loaded once and shared as a single instance. A cached-mode logger
 * writes a startup banner and is then registered. Two EF contexts are bound to one connection, and
 * every registration is made before Build.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using CYBERO.Utils;
using CYBERO.Zeiterfassung.Service;
using CYBERO.Zeiterfassung.Service.Data;

namespace VelvoDex;

internal class Program
{
    static void Main(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);

        ServiceSettings settings = new ServiceSettings();
        settings.LoadAppConfig();                // Settings aus der appsettings.json laden
        // Set after LoadAppConfig, so this value replaces any GUID read from the config file.
        settings.GUID = "ZeitService";           // Programm GUID nachladen bzw. Vorgeben

        // Settings und CalcSettings als Singleton registrieren
        builder.Services.AddSingleton(settings);
        // One instance serves both types, so changes made through either one are seen by all
        // consumers.
        builder.Services.AddSingleton<IZeitCalcServiceSettings>(settings);

        // Register the service with the Windows Service Control Manager
        builder.Services.AddSystemd();
        // Each of these takes effect only when the matching service manager starts the process;
        // otherwise the host runs as a console app.
        builder.Services.AddWindowsService(options =>
        {
            options.ServiceName = "ValraZo-ZeitService";
        });

        // =================== LOGGING ===================
        var logging = new Logging(settings.LogPath, settings.LogLevel, "ZeitService", true, settings.LogSize, true, 5);
        logging.AktivateCachedMode();                                                                // versendet aus Performancegründen das LogFile in einem bestimmten Intervall
        //==============================================
        logging.WriteLog("================================================================================", LogLevels.SystemMsg);
        logging.WriteLog("Start service", LogLevels.SystemMsg);
        logging.WriteLog(settings.ToString(), LogLevels.SystemMsg);
        logging.WriteLog("================================================================================", LogLevels.SystemMsg);
        builder.Services.AddSingleton<ILogging>(logging);

        // Firebird EF Database Connection
        builder.Services.AddDbContext<ZeitDbContext>(options =>
        {
            // Any CnType other than Firebird falls back to SQLite and passes CnStr unprepared.
            if (settings.CnType == (int)DbTypes.FIREBIRD)
            {
                options.UseFirebird(DbUtils.PrepareConnectionString(settings.CnStr));
            }
            else
            {
                options.UseSqlite(settings.CnStr);
            }
        }, ServiceLifetime.Scoped);

        // Uses the same provider choice as above, so both contexts open the same database.
        builder.Services.AddDbContext<CYBERO.ComCloud.EF.Data.BaseComCloudDbContext>(options =>
        {
            if (settings.CnType == (int)DbTypes.FIREBIRD)
            {
                options.UseFirebird(DbUtils.PrepareConnectionString(settings.CnStr));
            }
            else
            {
                options.UseSqlite(settings.CnStr);
            }
        }, ServiceLifetime.Scoped);

        // Dependency Injection Servcies
        builder.Services.AddSingleton<IZeitCalcService, ZeitCalcService>() ;

        // Register custom service
        builder.Services.AddHostedService<Worker>();

        var app = builder.Build();
        // Blocks until the host is stopped.
        app.Run();
    }
}
