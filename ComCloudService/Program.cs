/*
 * Builds a generic host that runs Worker as its hosted service and blocks until the host stops; it
 * can run as a Windows service or as a systemd unit.
 */
using ComCloudService;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

public class Program
{
    public static void Main(string[] args)
    {
        // Main stays synchronous and waits on MainAsync until the host has shut down.
        MainAsync(args).GetAwaiter().GetResult();
    }

    static async Task MainAsync(string[] args)
    {
        IHost host = Host.CreateDefaultBuilder(args)
                         .UseWindowsService(options =>
                         {
                             options.ServiceName = "ComCloudService";
                         })
                         .UseSystemd()
                         .ConfigureServices(services =>
                         {
                             services.AddHostedService<Worker>();
                         })
                         .Build();

        await host.RunAsync();
    }
}
