/*
 * Hosted service that starts the cloud client and the time-calculation worker, logs an alive
 * message every ten minutes until shutdown is requested, then stops the cloud connection and waits
 * for the calculation worker to end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using CYBERO.ComCloud;
using CYBERO.Utils;
using CYBERO.Zeiterfassung.Service;
using Microsoft.EntityFrameworkCore;

using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace VelvoDex
{
    public class Worker : BackgroundService
    {
        private ILogging _logging;
        private ServiceSettings _settings;
        private IZeitCalcService _zeitCalcService;
        private ComCloudClient _comCloudClient;

        public Worker(ILogging logging, ServiceSettings settings, IZeitCalcService zeitCalcService, IServiceScopeFactory scopeFactory)
        {
            _logging = logging;
            _settings = settings;
            _zeitCalcService = zeitCalcService;
            _comCloudClient=new ComCloudClient(_settings, _logging, scopeFactory, _settings);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logging.WriteLog("Info", "Worker.ExecuteAsync", "started", LogLevels.StatusMsg1);

            // Init runs on a thread-pool task that is not awaited, so the worker and loop start
            // without waiting for it.
            _=Task.Run( async () => { _comCloudClient.Init(); } );

            var zeit_worker = _zeitCalcService.StartWorker(stoppingToken);

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    _logging.WriteLog("Info", "Worker.ExecuteAsync", "alive", LogLevels.StatusMsg1);
                    // 10 * 60 * 1000 ms is 600000 ms, ten minutes; cancelling ends the delay with
                    // TaskCanceledException, caught so the loop condition stops the loop.
                    await Task.Delay(10 * 60 * 1000, stoppingToken);
                }
                catch (TaskCanceledException)
                {
                }
            }

            _logging.WriteLog("Info", "Worker.ExecuteAsync", "stopping", LogLevels.StatusMsg1);

            await _comCloudClient.StopConnection();

            // Wait blocks until the calculation worker started above finishes, after the cloud
            // connection has been stopped.
            zeit_worker.Wait();

            _logging.WriteLog("Info", "Worker.ExecuteAsync", "stopped", LogLevels.StatusMsg1);
        }
    }
}
