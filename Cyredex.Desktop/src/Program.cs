using Avalonia;
using Avalonia.Logging;
using Velopack;

namespace Cyredex.Desktop;

/// <summary>
/// Hyrja e aplikacionit desktop. Aplikacioni kryesor (Cyredex.Web) niset në heshtje në
/// një portë të lirë në <c>127.0.0.1</c>, me një token; kur përgjigjet <c>/desktop/ping</c>,
/// hapet <c>/desktop/start?token=…</c>.
/// </summary>
internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack's startup hooks run only on Windows and must run before Avalonia starts.
        if (OperatingSystem.IsWindows())
        {
            VelopackApp.Build().Run();
        }
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace(LogEventLevel.Warning);
}
