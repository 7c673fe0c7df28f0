/*
 * Re-encodes large MP4 backgrounds in wwwroot/backgrounds one at a time through the video composer
 * service, replacing each original with the encoded output. Files are handled largest first. A
 * failure on one file is logged and counted, and the loop moves on to the next file.
 */
using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.Jobs;

public class BackgroundOptimizationJob
{
    private readonly IVideoComposerService _videoComposer;
    private readonly IHostEnvironment _env;
    private readonly ILogger<BackgroundOptimizationJob> _logger;
    /// <summary>
    /// 20 * 1024 * 1024 = 20,971,520 bytes. Files at or above this size are compressed, and smaller
    /// ones are left untouched.
    /// </summary>
    private const long SkipBelowBytes = 20 * 1024 * 1024; // skip already-optimized files

    public BackgroundOptimizationJob(
        IVideoComposerService videoComposer,
        IHostEnvironment env,
        ILogger<BackgroundOptimizationJob> logger)
    {
        _videoComposer = videoComposer;
        _env = env;
        _logger = logger;
    }

    public async Task ExecuteAsync()
    {
        var backgroundsDir = Path.Combine(_env.ContentRootPath, "wwwroot", "backgrounds");
        if (!Directory.Exists(backgroundsDir))
        {
            _logger.LogWarning("Backgrounds directory not found: {Dir}", backgroundsDir);
            return;
        }

        // The result is materialised into a list so its Count can be used for the total and the
        // progress logging.
        var files = Directory.GetFiles(backgroundsDir, "*.mp4")
            .Select(f => new FileInfo(f))
            .Where(f => f.Length >= SkipBelowBytes)
            .OrderByDescending(f => f.Length)
            .ToList();

        _logger.LogInformation("BackgroundOptimizationJob: {Total} files to compress (skipping those < 20MB)", files.Count);

        int done = 0, failed = 0;

        foreach (var file in files)
        {
            // Output goes to a sibling path with ".new" appended, so the original stays intact
            // until encoding finishes.
            var tempPath = file.FullName + ".new";
            try
            {
                // Integer division truncates, so a 25.9 MB file is logged as 25MB.
                var sizeMb = file.Length / 1024 / 1024;
                _logger.LogInformation("Compressing {File} ({Size}MB) [{Done}/{Total}]",
                    file.Name, sizeMb, done + 1, files.Count);

                // Passing CancellationToken.None means this job cannot cancel an encode once it
                // has started.
                await _videoComposer.OptimizeBackgroundAsync(file.FullName, tempPath, CancellationToken.None);

                var newSize = new FileInfo(tempPath).Length / 1024;
                // Delete then Move is not atomic. A failure between the two leaves only the ".new"
                // file, and the catch below keeps it.
                File.Delete(file.FullName);
                File.Move(tempPath, file.FullName);

                _logger.LogInformation("Done: {File} {OldMB}MB → {NewKB}KB", file.Name, sizeMb, newSize);
                done++;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to compress {File}", file.Name);
                // A failure before File.Delete leaves both files, so the partial ".new" output is
                // discarded and the original is kept.
                if (File.Exists(tempPath) && File.Exists(file.FullName)) File.Delete(tempPath);
                failed++;
            }
        }

        _logger.LogInformation("BackgroundOptimizationJob finished: {Done} compressed, {Failed} failed", done, failed);
    }
}
