/*
 * Runs a Python script as a child process on a loopback port that the OS picks by briefly binding
 * a listener to port 0, and blocks until the script answers HTTP. The script path is resolved from
 * the repository root, found by walking up from the test output folder until Cyredex.sln appears.
 * Dispose kills the process once, however often it is called.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Cyredex.Tests.Web;

/// <summary>stubs/services/server.py on a free loopback port, for as long as the test run lasts.</summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;
    public string BaseUrl { get; }

    public StandInServer()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Cyredex.sln")))
            root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("Cyredex.sln not found above the test folder.");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var start = new ProcessStartInfo("python3", $"stubs/services/server.py --port {port}") { WorkingDirectory = root };
        start.Environment["STUBS_QUIET"] = "1";
        _process = Process.Start(start)!;
        BaseUrl = $"http://127.0.0.1:{port}";
        using var client = new HttpClient();
        // Up to 100 tries with 100 ms sleeps, about ten seconds in all; any HTTP response counts
        // as started, because GetAsync throws only when no connection or response is made, not on
        // an error status.
        for (var i = 0; i < 100; i++)
        {
            try { client.GetAsync(BaseUrl + "/").GetAwaiter().GetResult(); return; }
            catch (HttpRequestException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("The stand-in server did not start.");
    }

    private bool _disposed;

    public void Dispose()
    {
        // The factory disposes its parts more than once.
        if (_disposed) return;
        // Set before Kill so a second call returns early.
        _disposed = true;
        _process.Kill();
        _process.Dispose();
    }
}
