/*
 * Runs a background loop that repeatedly recalculates time data for a set of drivers. StartWorker
 * stores the cancellation token and starts WorkerTask on the thread pool. Each pass opens a fresh
 * DI scope, loads the drivers from ZeitDbContext and hands each one to a single shared
 * ZeitDbManager. Errors are logged, and the loop waits CheckDelay seconds before the next pass
 * until the token is cancelled.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using CYBERO.Utils;
using CYBERO.Zeiterfassung.Service.Data;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service
{
    public class ZeitCalcService : IZeitCalcService
    {
        ILogging _logging;
        /// <summary>
        /// Set by StartWorker; the loop condition and the delay both read it, so it must be
        /// assigned before WorkerTask runs.
        /// </summary>
        CancellationToken _cancelationToken;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly IZeitCalcServiceSettings _settings;
        DateTime _lastCalculations=DateTime.MinValue;

        public ZeitCalcService(IZeitCalcServiceSettings settings, ILogging logging, IServiceScopeFactory scopeFactory) 
        {
            _settings = settings;
            _logging = logging;
            _scopeFactory = scopeFactory;
        }

        public Task StartWorker(CancellationToken token)
        {
            _cancelationToken = token; 
            return  Task.Run(async () => { return WorkerTask(); });
        }

        private async Task WorkerTask()
        {
            // One calculator instance is reused across all passes and drivers.
            ZeitDbManager calculator = new ZeitDbManager(_logging);
            while (_cancelationToken.IsCancellationRequested==false)
            {
                try
                {
                    _logging.WriteLog("Debug", "ZeitCalcService.WorkerTask", $"Chech for neccessary calculations", LogLevels.DebugInfo1);

                    DateTime start = DateTime.Now;                   

                    // A new scope per pass gives each cycle its own DbContext instead of one
                    // long-lived context.
                    using (var scope = _scopeFactory.CreateScope())
                    {
                        var context = scope.ServiceProvider.GetRequiredService<ZeitDbContext>();
                        // Only drivers with Betrieb == -1 and a positive Id are loaded, untracked,
                        // so the list itself adds nothing to the change tracker.
                        var drivers = await context.Fahrer.AsNoTracking().Where(e => e.Betrieb == -1).Where(e => e.Id > 0)
                                                .ToListAsync(default);

                        foreach (var item in drivers)
                        {
                            // A per-driver try lets the remaining drivers still be calculated when
                            // one throws.
                            try
                            {
                                await calculator.CalculateDriver(context, item);
                                // Clearing after each driver keeps entities tracked for one driver
                                // from carrying over into the next.
                                context.ChangeTracker.Clear();
                            }
                            catch (Exception ex) 
                            {
                                _logging.WriteLog("Error", "ZeitCalcService.WorkerTask", $"{ex.Message}{System.Environment.NewLine}{ex.StackTrace}", LogLevels.ERROR);
                            }
                        }
                    }

                    _logging.WriteLog("Performacne", "ZeitCalcService.WorkerTask", $"Calculation duration: {DateTime.Now-start}", LogLevels.Performance);
                }
                catch(Exception ex)
                {
                    _logging.WriteLog("Error", "ZeitCalcService.WorkerTask", $"{ex.Message}{System.Environment.NewLine}{ex.StackTrace}", LogLevels.ERROR);
                }                        
                // CheckDelay is in seconds, e.g. 60 gives 60000 ms; a cancelled token ends the
                // wait by throwing outside the try.
                await Task.Delay(_settings.CheckDelay * 1000, _cancelationToken);   // auch nach einem Fehler warten
            }
        }
    }
}
