/*
 * Stops the whole host once a watched parent process exits, checking every two seconds. The
 * process id comes from Desktop:ParentPid. If that value does not parse, the service returns at
 * once and nothing is watched. If no process has that id, the application is stopped immediately.
 */
using System.Diagnostics;

namespace Cyredex.Web.Desktop;

/// <summary>
/// Kur mbyllet dritarja desktop, mbyll edhe aplikacionin (nuk lihen procese pas).
/// </summary>
public sealed class ParentWatchService : BackgroundService
{
    private readonly IConfiguration _config;
    private readonly IHostApplicationLifetime _life;
    private readonly ILogger<ParentWatchService> _log;

    public ParentWatchService(IConfiguration config, IHostApplicationLifetime life, ILogger<ParentWatchService> log)
    {
        _config = config;
        _life = life;
        _log = log;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!int.TryParse(_config["Desktop:ParentPid"], out var pid))
            return;

        Process parent;
        try { parent = Process.GetProcessById(pid); }
        catch (ArgumentException) { _life.StopApplication(); return; }

        while (!stoppingToken.IsCancellationRequested)
        {
            if (parent.HasExited)
            {
                _log.LogInformation("Dritarja desktop u mbyll — po ndalet aplikacioni.");
                _life.StopApplication();
                return;
            }
            // The delay takes the stopping token, so a host shutdown cuts the wait short instead
            // of waiting out the two seconds.
            await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
        }
    }
}
