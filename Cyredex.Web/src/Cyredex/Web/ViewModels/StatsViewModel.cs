/*
 * Aggregates dashboard figures: total, completed and today's videos, the user total, top surah and
 * reciter lists, and daily counts, each list as small records.
 */
using System.Collections.Generic;

namespace Cyredex.Web.ViewModels;

public class StatsViewModel
{
    public int TotalVideos { get; set; }
    public int CompletedVideos { get; set; }
    public List<SurahStatItem> TopSurahs { get; set; } = new();
    public List<ReciterStatItem> TopReciters { get; set; } = new();
    public int TotalUsers { get; set; }
    public int VideosToday { get; set; }
    public List<DailyStatItem> DailyStats { get; set; } = new();
}

public record SurahStatItem(int SurahNumber, int Count);
public record ReciterStatItem(string Name, int Count);
/// <summary>
/// Date is stored as a string, so its format is set wherever the stats are built.
/// </summary>
public record DailyStatItem(string Date, int Count);
