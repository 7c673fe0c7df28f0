/*
 * Removes completed video requests created more than seven days ago, along with their output files
 * and thumbnails under wwwroot. Files are deleted inside the loop, but all row removals are saved
 * in one SaveChangesAsync at the end.
 */
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.Jobs;

public class CleanupJob
{
    private readonly AppDbContext _dbContext;
    private readonly IHostEnvironment _env;
    private readonly ILogger<CleanupJob> _logger;

    public CleanupJob(AppDbContext dbContext, IHostEnvironment env, ILogger<CleanupJob> logger)
    {
        _dbContext = dbContext;
        _env = env;
        _logger = logger;
    }

    public async Task RunAsync()
    {
        // A Completed request created eight days ago qualifies. One created six days ago, or in
        // any other status, is kept.
        var cutoff = DateTime.UtcNow.AddDays(-7);
        var old = await _dbContext.VideoRequests
            .Where(v => v.CreatedAt < cutoff && v.Status == Domain.Enums.VideoStatus.Completed)
            .ToListAsync();

        if (old.Count == 0)
        {
            _logger.LogInformation("Cleanup: no old videos to delete");
            return;
        }

        var webRoot = _env.ContentRootPath;
        int filesDeleted = 0;

        foreach (var video in old)
        {
            if (!string.IsNullOrEmpty(video.OutputFilePath))
            {
                // "/generated/a.mp4" becomes ContentRootPath/wwwroot/generated/a.mp4. The leading
                // slash is trimmed first so that Path.Combine does not treat the path as rooted.
                var filePath = Path.Combine(webRoot, "wwwroot",
                    video.OutputFilePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    filesDeleted++;
                }

                // Delete thumbnail too
                var thumbPath = Path.Combine(webRoot, "wwwroot", "generated",
                    $"thumb_{video.Id}.jpg");
                // The thumbnail is only checked when OutputFilePath is set, and it is not counted
                // in filesDeleted.
                if (File.Exists(thumbPath))
                    File.Delete(thumbPath);
            }

            // The row is removed whether or not its file existed, so the logged row count is
            // old.Count.
            _dbContext.VideoRequests.Remove(video);
        }

        await _dbContext.SaveChangesAsync();
        _logger.LogInformation(
            "Cleanup: removed {Files} files and {Rows} DB rows (older than 7 days)",
            filesDeleted, old.Count);
    }
}
