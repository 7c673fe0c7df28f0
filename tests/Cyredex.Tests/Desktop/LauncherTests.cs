/*
 * Tests the desktop launcher: the single-instance lock, and LocalServer starting the web app from
 * app/ under the test output folder. Each test gets its own temporary data folder through
 * CYREDEX_DATA_DIR, which the constructor sets and Dispose clears and deletes. An earlier test may
 * leave files in app/, so tests that need it delete and recreate it first.
 */
using System.Diagnostics;
using System.Net;
using Cyredex.Desktop;

namespace Cyredex.Tests.Desktop;

/// <summary>
/// The launcher reads its data folder from CYREDEX_DATA_DIR and its web app from app/ beside
/// <see cref="AppContext.BaseDirectory"/> (here the test output folder). The web app in desktop mode
/// reads the same variable, so these tests run alone, after the parallel ones.
/// </summary>
[CollectionDefinition("launcher", DisableParallelization = true)]
public sealed class LauncherCollection;

[Collection("launcher")]
public sealed class LauncherTests : IDisposable
{
    private static readonly string AppDir = Path.Combine(AppContext.BaseDirectory, "app");
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh folder.
    /// </summary>
    private readonly string _dataDir = Directory.CreateTempSubdirectory("cyredex-launcher-").FullName;

    public LauncherTests() => Environment.SetEnvironmentVariable("CYREDEX_DATA_DIR", _dataDir);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("CYREDEX_DATA_DIR", null);
        Directory.Delete(_dataDir, recursive: true);
    }

    [Fact]
    public void Second_instance_is_refused_until_the_first_releases_the_lock()
    {
        // The second lock is taken while the first is still held, so it must report that it is not
        // first.
        using (var first = SingleInstance.Acquire())
        using (var second = SingleInstance.Acquire())
        {
            Assert.True(first.IsFirst);
            Assert.False(second.IsFirst);
        }

        // Both handles are disposed by now, so the lock is free again.
        using var next = SingleInstance.Acquire();
        Assert.True(next.IsFirst);
    }

    [Fact]
    public async Task Start_fails_at_once_when_the_web_app_is_missing()
    {
        // An empty app/ leaves the web app executable absent.
        if (Directory.Exists(AppDir))
            Directory.Delete(AppDir, recursive: true);
        Directory.CreateDirectory(AppDir);
        using var server = new LocalServer();

        var error = await Assert.ThrowsAsync<FileNotFoundException>(() => server.StartAsync(CancellationToken.None));

        Assert.Contains("app/Cyredex.Web", error.Message);
        // A failed start leaves BaseUri unset.
        Assert.Null(server.BaseUri);
    }

    [Fact]
    public async Task Web_app_that_exits_at_start_leaves_its_output_in_the_log_folder_the_error_names()
    {
        if (Directory.Exists(AppDir))
            Directory.Delete(AppDir, recursive: true);
        Directory.CreateDirectory(AppDir);
        var exe = Path.Combine(AppDir, "Cyredex.Web");
        // A shell script named Cyredex.Web that echoes its first argument, writes an error to
        // stderr and exits with code 3.
        File.WriteAllText(exe, "#!/bin/sh\necho \"started $1\"\necho 'Unhandled exception: no database' >&2\nexit 3\n");
        // Without the execute bit the process could not start at all; this API is Unix-only.
        File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            using var server = new LocalServer();

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => server.StartAsync(CancellationToken.None));

            var logDir = Path.Combine(_dataDir, "logs");
            // The message gives the exit code and the logs folder inside the data folder.
            Assert.Contains($"(kodi 3). Shiko regjistrat te: {logDir}", error.Message);
            var log = File.ReadAllText(Assert.Single(Directory.GetFiles(logDir)));
            // The script echoes $1, so this shows the launcher passes --desktop as the first
            // argument.
            Assert.Contains("started --desktop", log);
            Assert.Contains("Unhandled exception: no database", log);
        }
        finally
        {
            Directory.Delete(AppDir, recursive: true);
        }
    }

    /// <summary>Publishes the real web app into app/ (about a minute) and starts it as the launcher does.</summary>
    [Fact]
    public async Task Started_web_app_answers_ping_and_signs_in_with_the_start_uri()
    {
        await PublishWebAppAsync();
        try
        {
            using var server = new LocalServer();
            await server.StartAsync(CancellationToken.None);
            // Redirects are off so the test sees the start response's redirect itself.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

            Assert.Equal("ok", await http.GetStringAsync(new Uri(server.BaseUri!, "desktop/ping")));
            var start = await http.GetAsync(server.StartUri);

            Assert.Equal(HttpStatusCode.Redirect, start.StatusCode);
            Assert.Equal("/Video/MyVideos", start.Headers.Location?.OriginalString);
        }
        finally
        {
            Directory.Delete(AppDir, recursive: true);
        }
    }

    private static async Task PublishWebAppAsync()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder until it reaches the solution root.
        while (!File.Exists(Path.Combine(root.FullName, "Cyredex.sln")))
            root = root.Parent ?? throw new InvalidOperationException("Cyredex.sln not found above " + AppContext.BaseDirectory);
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { "publish", Path.Combine(root.FullName, "Cyredex.Web", "src", "Cyredex.Web", "Cyredex.Web.csproj"),
                     "-c", "Release", "-o", AppDir, "--nologo" })
            info.ArgumentList.Add(arg);

        using var publish = Process.Start(info)!;
        // Both streams are read while the process runs, so a full pipe buffer cannot stall it
        // before WaitForExitAsync returns.
        var output = publish.StandardOutput.ReadToEndAsync();
        var errors = publish.StandardError.ReadToEndAsync();
        await publish.WaitForExitAsync();
        // The publish output is put in the failure message.
        Assert.True(publish.ExitCode == 0, "dotnet publish of Cyredex.Web failed:\n" + await output + await errors);
    }
}
