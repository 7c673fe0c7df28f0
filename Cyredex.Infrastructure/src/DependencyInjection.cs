/*
 * Registers the infrastructure services, choosing by the Desktop:Enabled setting between a desktop
 * setup (SQLite, in-memory Hangfire storage, desktop background search) and a server setup (SQL
 * Server with retries, SQL Server Hangfire storage, Pexels or null background search). Outbound
 * HTTP integrations become typed clients, each with a base address, a timeout and a retry
 * pipeline. When FFmpeg:Path is set, registration also changes FFMpegCore's global options.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.External;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Mushaf;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Infrastructure.Rendering;
using Cyredex.Infrastructure.Services;
using Cyredex.Infrastructure.Transcription;
using Hangfire;
using Hangfire.InMemory;
using Hangfire.SqlServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Polly;

namespace Cyredex.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructureServices(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        bool isDesktop = IsDesktop(configuration);

        // ── Database ──────────────────────────────────────────────────────────
        if (isDesktop)
        {
            // Desktop mode requires Desktop:DatabasePath; a missing value throws during
            // registration, so startup fails before any database use.
            var dbPath = configuration["Desktop:DatabasePath"]
                         ?? throw new InvalidOperationException("Desktop:DatabasePath mungon.");

            // Registers AppDbContext as the service type with SqliteAppDbContext as its
            // implementation, so consumers inject AppDbContext in both modes; the context and its
            // options are both scoped.
            services.AddDbContext<AppDbContext, SqliteAppDbContext>(
                options => options.UseSqlite($"Data Source={dbPath}"),
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);
        }
        else
        {
            // Transient SQL Server errors are retried up to 5 times, with each delay capped at 8
            // seconds.
            services.AddDbContext<AppDbContext>(options =>
                options.UseSqlServer(
                    configuration.GetConnectionString("DefaultConnection"),
                    sql => sql.EnableRetryOnFailure(maxRetryCount: 5, maxRetryDelay: TimeSpan.FromSeconds(8), errorNumbersToAdd: null)),
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);
        }

        // ── HTTP Clients le në runtime ────────────────────────────────────────
        var everyAyahBaseUrl = configuration["ExternalApis:EveryAyah:BaseUrl"];

        // ── Quran Foundation (word-level timing) ──────────────────────────────
        var quranTimingBaseUrl = configuration["ExternalApis:QuranFoundation:BaseUrl"]
                                 ?? "https://api.quran.com/api/v4";

        // The verse client and the timing service share quranTimingBaseUrl, which falls back to a
        // built-in default when ExternalApis:QuranFoundation:BaseUrl is unset.
        services.AddHttpClient<IQuranComVerseClient, QuranComVerseClient>(client =>
        {
            // TrimEnd plus one slash guarantees exactly one trailing slash; without it, a base
            // ending in v4 would lose that segment when a relative request path is resolved
            // against it.
            client.BaseAddress = new Uri(quranTimingBaseUrl.TrimEnd('/') + "/");
            // HttpClient.Timeout wraps the resilience handler, so these 30 seconds bound all
            // attempts together rather than each retry.
            client.Timeout = TimeSpan.FromSeconds(30);
        })
        .AddResilienceHandler("qurancom-verse-retry", builder =>
        {
            // Up to 3 retries of transient failures, waiting roughly 1, 2 and 4 seconds,
            // randomized by jitter.
            builder.AddRetry(new HttpRetryStrategyOptions
            {
                MaxRetryAttempts = 3,
                BackoffType = DelayBackoffType.Exponential,
                Delay = TimeSpan.FromSeconds(1),
                UseJitter = true
            });
        });

        services.AddHttpClient<IEveryAyahClient, EveryAyahClient>(client =>
        {
            // ExternalApis:EveryAyah:BaseUrl has no default; because of the null-forgiving
            // operator, a missing value throws when the client is first created, not at
            // registration.
            client.BaseAddress = new Uri(everyAyahBaseUrl!.TrimEnd('/') + "/");
            client.Timeout = TimeSpan.FromSeconds(60);
        })
        .AddResilienceHandler("everyayah-retry", builder =>
        {
            // Same pattern with a 2-second base delay, so about 2, 4 and 8 seconds between
            // attempts.
            builder.AddRetry(new HttpRetryStrategyOptions
            {
                MaxRetryAttempts = 3,
                BackoffType = DelayBackoffType.Exponential,
                Delay = TimeSpan.FromSeconds(2),
                UseJitter = true
            });
        });

        services.AddHttpClient<IQuranTimingService, QuranFoundationTimingService>(client =>
        {
            client.BaseAddress = new Uri(quranTimingBaseUrl.TrimEnd('/') + "/");
            client.Timeout = TimeSpan.FromSeconds(20);
        })
        .AddResilienceHandler("quran-timing-retry", builder =>
        {
            // Only 2 retries, at about 0.6 and 1.2 seconds, which keeps timing lookups within the
            // 20-second overall timeout.
            builder.AddRetry(new HttpRetryStrategyOptions
            {
                MaxRetryAttempts = 2,
                BackoffType = DelayBackoffType.Exponential,
                Delay = TimeSpan.FromMilliseconds(600),
                UseJitter = true
            });
        });

        // ── Mushaf assets ─────────────────────────────────────────────────────
        services.AddHttpClient<MushafAssetService>(client =>
        {
            client.BaseAddress = new Uri((configuration["Mushaf:BaseUrl"] ?? "https://files.quran.app/hafs/madani/").TrimEnd('/') + "/");
            client.Timeout = TimeSpan.FromSeconds(60);
        })
        .AddResilienceHandler("mushaf-retry", builder =>
        {
            builder.AddRetry(new HttpRetryStrategyOptions
            {
                MaxRetryAttempts = 3,
                BackoffType = DelayBackoffType.Exponential,
                Delay = TimeSpan.FromSeconds(2),
                UseJitter = true
            });
        });

        services.AddSingleton<MushafFrameRenderer>();

        // ── External services ─────────────────────────────────────────────────
        services.AddScoped<IVerseCacheService, VerseCacheService>();
        services.AddScoped<IActivityLogger, ActivityLogger>();
        services.AddScoped<IYouTubeService, YouTubeUploadService>();
        services.AddScoped<IInstagramService, InstagramService>();
        services.AddScoped<ITikTokService, TikTokPublishService>();
        // Singletons live for the whole process and must not depend on scoped services such as
        // AppDbContext; scoped services get one instance per scope.
        services.AddSingleton<ITextRenderService, SkiaTextRenderer>();
        services.AddSingleton<IPostCardRenderer, PostCardRenderer>();
        services.AddSingleton<IQrCardRenderer, QrCardRenderer>();
        services.AddScoped<IVideoComposerService, FFmpegComposer>();
        services.AddSingleton<IWaveformPeaksService, WaveformPeaksService>();
        services.AddSingleton<ITranscriptionService, WhisperTranscriptionService>();
        services.AddSingleton<ISpeechCaptionService, WhisperCaptionService>();

        var pexelsApiKey = configuration["ExternalApis:Pexels:ApiKey"];
        var pexelsBaseUrl = configuration["ExternalApis:Pexels:BaseUrl"] ?? "https://api.pexels.com/v1/";

        if (isDesktop)
        {
            services.AddTransient<PexelsKeyHandler>();
            // In desktop mode PexelsClient gets no Authorization header here; its requests pass
            // through PexelsKeyHandler instead.
            services.AddHttpClient<PexelsClient>(client =>
            {
                client.BaseAddress = new Uri(pexelsBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(15);
            })
            .AddHttpMessageHandler<PexelsKeyHandler>();
            // An unset Desktop:ServerUrl becomes an empty string, so the base address below is
            // skipped and the client can only send absolute URIs.
            var serverUrl = (configuration["Desktop:ServerUrl"] ?? "").Trim().TrimEnd('/');
            services.AddHttpClient<ServerBackgroundSearchClient>(client =>
            {
                if (serverUrl.Length > 0)
                    client.BaseAddress = new Uri(serverUrl + "/api/desktop/backgrounds/");
                client.Timeout = TimeSpan.FromSeconds(20);
            });
            // On desktop, IBackgroundSearchClient resolves to DesktopBackgroundSearchClient; the
            // two typed clients above are registered as concrete types.
            services.AddTransient<IBackgroundSearchClient, DesktopBackgroundSearchClient>();
        }
        else if (!string.IsNullOrWhiteSpace(pexelsApiKey))
        {
            // Shërbim SQL me Pexels API key
            services.AddHttpClient<IBackgroundSearchClient, PexelsClient>(client =>
            {
                client.BaseAddress = new Uri(pexelsBaseUrl);
                // The raw API key is sent as the Authorization header value on every request.
                client.DefaultRequestHeaders.Add("Authorization", pexelsApiKey);
                client.Timeout = TimeSpan.FromSeconds(15);
            });
        }
        else
        {
            // Without a key, background search still resolves, to NullBackgroundSearchClient.
            services.AddScoped<IBackgroundSearchClient, NullBackgroundSearchClient>();
        }

        // ── Hangfire jobs ─────────────────────────────────────────────────────
        services.AddScoped<VideoGenerationJob>();
        services.AddScoped<PostGenerationJob>();
        services.AddScoped<CleanupJob>();
        services.AddScoped<BackgroundOptimizationJob>();
        services.AddScoped<MushafVideoJob>();
        // The trackers are singletons, so any state they hold is shared between job runs and
        // requests.
        services.AddSingleton<DraftPreviewTracker>();
        services.AddSingleton<AutoSyncTracker>();
        services.AddSingleton<VideoProgressTracker>();

        // ── Hangfire (desktop: in-memory, server: SQL Server) ─────────────────
        if (isDesktop)
        {
            // Desktop job storage lives in memory, so queued and scheduled jobs are lost when the
            // process exits; job ids are long values.
            services.AddHangfire(config => config
                .SetDataCompatibilityLevel(CompatibilityLevel.Version_180)
                .UseSimpleAssemblyNameTypeSerializer()
                .UseRecommendedSerializerSettings()
                .UseInMemoryStorage(new InMemoryStorageOptions
                {
                    IdType = InMemoryStorageIdType.Long
                }));
        }
        else
        {
            // Server mode keeps Hangfire storage in the same DefaultConnection database that
            // AppDbContext uses, so jobs persist across restarts.
            var connectionString = configuration.GetConnectionString("DefaultConnection");
            services.AddHangfire(config => config
                .SetDataCompatibilityLevel(CompatibilityLevel.Version_180)
                .UseSimpleAssemblyNameTypeSerializer()
                .UseRecommendedSerializerSettings()
                .UseSqlServerStorage(connectionString, new SqlServerStorageOptions
                {
                    CommandBatchMaxTimeout           = TimeSpan.FromMinutes(5),
                    SlidingInvisibilityTimeout       = TimeSpan.FromMinutes(5),
                    QueuePollInterval                = TimeSpan.Zero,
                    UseRecommendedIsolationLevel     = true,
                    DisableGlobalLocks               = true
                }));
        }

        // ── FFmpeg path konfigurohet runtime ──────────────────────────────────
        var ffmpegPath = configuration["FFmpeg:Path"];
        // FFMpegCore's process-wide options change only when FFmpeg:Path is set; otherwise its own
        // defaults apply.
        if (!string.IsNullOrWhiteSpace(ffmpegPath))
        {
            // FFmpeg:Path names an executable, so its directory becomes the binary folder; e.g.
            // tools/ffmpeg.exe gives tools, and a bare file name gives an empty string.
            var binFolder = Path.GetDirectoryName(ffmpegPath) ?? string.Empty;
            FFMpegCore.GlobalFFOptions.Configure(opts =>
            {
                opts.BinaryFolder = binFolder;
                // If the folder holds ffprobe.exe but no extensionless ffprobe, the file is copied
                // under that second name so both names exist in the folder.
                var ffmpegExe = Path.Combine(binFolder, "ffprobe.exe");
                var ffprobeWin = Path.Combine(binFolder, "ffprobe");
                if (File.Exists(ffmpegExe) && !File.Exists(ffprobeWin))
                    File.Copy(ffmpegExe, ffprobeWin);
            });
        }

        return services;
    }

    /// <summary>
    /// Only Desktop:Enabled equal to true, in any letter case, selects desktop mode; a missing
    /// value or anything else, such as 1 or yes, means server mode.
    /// </summary>
    public static bool IsDesktop(this IConfiguration configuration)
    {
        return string.Equals(configuration["Desktop:Enabled"], "true", StringComparison.OrdinalIgnoreCase);
    }
}
