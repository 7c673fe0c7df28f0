using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Cyredex.Desktop;

/// <summary>
/// Nis pjesën kryesore të aplikacionit (Cyredex.Web.exe ... --desktop)
/// në një portë të lirë në <c>127.0.0.1</c> me një token autorizimi, dhe pret
/// derisa <c>/desktop/ping</c> të përgjigjet.
/// </summary>
public sealed class LocalServer : IDisposable
{
    /// <summary>Token i rastësishëm; i jepet procesit të nisur dhe kalon me <c>/desktop/start?token=</c>.</summary>
    public string Token { get; } = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    /// <summary>
    /// Null until StartAsync picks a port, so StartUri must not be read before startup succeeds.
    /// </summary>
    public Uri? BaseUri { get; private set; }

    public Uri StartUri => new(BaseUri, "desktop/start?token=" + Token);

    private Process? _process;
    private TextWriter? _log;

    public static string DataDir
    {
        get
        {
            // An explicit override wins and is made absolute, so a relative value does not depend
            // on the working directory.
            var overridden = Environment.GetEnvironmentVariable("CYREDEX_DATA_DIR");
            if (!string.IsNullOrWhiteSpace(overridden))
            {
                return Path.GetFullPath(overridden);
            }
            var root = OperatingSystem.IsMacOS()
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support")
                : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(root, "Cyredex");
        }
    }

    public static string LogDir => Path.Combine(DataDir, "logs");

    public async Task StartAsync(CancellationToken ct)
    {
        // The server is expected in an "app" folder beside the launcher; a missing binary fails
        // before any port is taken.
        var appDir = Path.Combine(AppContext.BaseDirectory, "app");
        var exe = Path.Combine(appDir, OperatingSystem.IsWindows() ? "Cyredex.Web.exe" : "Cyredex.Web");
        if (!File.Exists(exe))
        {
            throw new FileNotFoundException("Pjesa kryesore e aplikacionit mungon (app/Cyredex.Web). Instaloje përsëri.", exe);
        }

        var port = FreePort();
        BaseUri = new Uri($"http://127.0.0.1:{port}/");

        var info = new ProcessStartInfo(exe)
        {
            WorkingDirectory = appDir,
            UseShellExecute = false,
            CreateNoWindow = true,
            // The web app logs to its standard output, which a launcher started from an icon has
            // nowhere to show, so both streams go to a file in LogDir.
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add("--desktop");
        info.ArgumentList.Add("--urls");
        info.ArgumentList.Add(BaseUri.ToString().TrimEnd('/'));
        info.Environment["CYREDEX_DESKTOP_TOKEN"] = Token;
        // Passes the launcher's process id and data folder to the server so both use the same
        // location.
        info.Environment["CYREDEX_PARENT_PID"] = Environment.ProcessId.ToString();
        info.Environment["CYREDEX_DATA_DIR"] = DataDir;

        Directory.CreateDirectory(LogDir);
        _log = TextWriter.Synchronized(new StreamWriter(Path.Combine(LogDir, "cyredex-web.log"), append: true) { AutoFlush = true });
        _process = Process.Start(info) ?? throw new InvalidOperationException("Aplikacioni nuk u nis.");
        _process.OutputDataReceived += WriteLog;
        _process.ErrorDataReceived += WriteLog;
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
        // Overall budget of 90 seconds; each ping may take up to 3 seconds, then waits 400 ms
        // before the next try.
        var deadline = DateTime.UtcNow.AddSeconds(90);
        while (DateTime.UtcNow < deadline)
        {
            ct.ThrowIfCancellationRequested();
            // Checked first so a crashed server fails fast with its exit code instead of waiting
            // out the deadline.
            if (_process.HasExited)
            {
                // Waits until the redirected output has been read to its end, so the log holds
                // the web app's last lines.
                _process.WaitForExit();
                throw new InvalidOperationException($"Aplikacioni u ndal gjatë nisjes (kodi {_process.ExitCode}). Shiko regjistrat te: {LogDir}");
            }
            try
            {
                var ping = await http.GetAsync(new Uri(BaseUri, "desktop/ping"), ct);
                if (ping.IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException) when (!ct.IsCancellationRequested)
            {
            }
            await Task.Delay(400, ct);
        }

        throw new TimeoutException("Aplikacioni nuk u përgjigj. Shiko regjistrat te: " + LogDir);
    }

    private void WriteLog(object sender, DataReceivedEventArgs e)
    {
        // Lines that arrive after Dispose closed the log are dropped.
        if (e.Data is null) return;
        try { _log?.WriteLine(e.Data); } catch (ObjectDisposedException) { }
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port; it is released before the server binds, so
    /// another process could take it in between.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        try
        {
            // Kills the whole tree so child processes of the server do not outlive the launcher;
            // errors here are ignored so Dispose never throws.
            if (_process is { HasExited: false })
            {
                _process.Kill(entireProcessTree: true);
                _process.WaitForExit(5000);
            }
        }
        catch
        {
        }
        _process?.Dispose();
        _log?.Dispose();
    }
}
