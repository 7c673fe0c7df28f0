/*
 * Caches the text of one ayah in one edition, identified by surah and ayah numbers, with the time
 * it was cached.
 */
namespace Cyredex.Domain.Entities;

public class Verse
{
    public int Id { get; set; }
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    public string Edition { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public DateTime CachedAt { get; set; }
}
