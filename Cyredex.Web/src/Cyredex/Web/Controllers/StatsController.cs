/*
 * Gathers site-wide video and user counts, top surahs and reciters among completed videos, and
 * completed videos per day, then passes them to the stats view. The database is queried in turn on
 * one context, and the per-day results are padded in memory to a fixed 30-day series.
 */
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

public class StatsController : Controller
{
    private readonly AppDbContext _dbContext;

    public StatsController(AppDbContext dbContext) => _dbContext = dbContext;

    [HttpGet("/stats")]
    public async Task<IActionResult> Index(CancellationToken ct)
    {
        // Midnight UTC of the current day, so today's count covers only the current UTC calendar
        // day.
        var today = DateTime.UtcNow.Date;
        // Keeps the current time of day, so rows from the morning of the 30th day back may be
        // fetched; the fixed 30-day window below drops them.
        var thirtyDaysAgo = DateTime.UtcNow.AddDays(-30);

        var totalVideos = await _dbContext.VideoRequests.CountAsync(ct);
        var completedVideos = await _dbContext.VideoRequests.CountAsync(v => v.Status == Domain.Enums.VideoStatus.Completed, ct);
        var totalUsers = await _dbContext.Users.CountAsync(ct);
        // Counts requests of every status, not just completed ones.
        var videosToday = await _dbContext.VideoRequests.CountAsync(v => v.CreatedAt >= today, ct);

        var topSurahsRaw = await _dbContext.VideoRequests
            .Where(v => v.Status == Domain.Enums.VideoStatus.Completed)
            .GroupBy(v => v.SurahNumber)
            .Select(g => new { Surah = g.Key, Count = g.Count() })
            .OrderByDescending(x => x.Count)
            .Take(10)
            .ToListAsync(ct);

        // Only EveryAyah-sourced videos are ranked, so reciters used with other audio sources
        // never appear here.
        var topRecitersRaw = await _dbContext.VideoRequests
            .Where(v => v.Status == Domain.Enums.VideoStatus.Completed && v.AudioSource == Domain.Enums.AudioSourceType.EveryAyah)
            .GroupBy(v => v.ReciterId)
            .Select(g => new { Code = g.Key, Count = g.Count() })
            .OrderByDescending(x => x.Count)
            .Take(8)
            .ToListAsync(ct);

        // Each reciter Code must be unique, or building the dictionary throws.
        var reciterNames = await _dbContext.Reciters.AsNoTracking()
            .ToDictionaryAsync(r => r.Code, r => r.DisplayName, ct);

        var dailyRaw = await _dbContext.VideoRequests
            .Where(v => v.Status == Domain.Enums.VideoStatus.Completed && v.CreatedAt >= thirtyDaysAgo)
            .GroupBy(v => v.CreatedAt.Date)
            .Select(g => new { Date = g.Key, Count = g.Count() })
            .OrderBy(x => x.Date)
            .ToListAsync(ct);

        var dailyMap = dailyRaw.ToDictionary(x => x.Date, x => x.Count);
        // Index 0 is 29 days ago and index 29 is today; days with no completed videos get 0 rather
        // than being skipped.
        var dailyStats = Enumerable.Range(0, 30)
            .Select(i => DateTime.UtcNow.AddDays(-29 + i).Date)
            .Select(d => new DailyStatItem(
                d.ToString("dd/MM"),
                dailyMap.GetValueOrDefault(d, 0)))
            .ToList();

        return View(new StatsViewModel
        {
            TotalVideos = totalVideos,
            CompletedVideos = completedVideos,
            TotalUsers = totalUsers,
            VideosToday = videosToday,
            TopSurahs = topSurahsRaw.Select(x => new SurahStatItem(x.Surah, x.Count)).ToList(),
            TopReciters = topRecitersRaw.Select(x => new ReciterStatItem(
                reciterNames.GetValueOrDefault(x.Code, x.Code.ToString()), x.Count)).ToList(),
            DailyStats = dailyStats
        });
    }
}
