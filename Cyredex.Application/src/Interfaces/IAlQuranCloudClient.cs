/*
 * Contract for fetching one verse's text by surah, ayah and edition; the result may be null.
 */
namespace Cyredex.Application.Interfaces;

public interface IAlQuranCloudClient
{
    Task<string?> GetVerseTextAsync(int surah, int ayah, string edition, CancellationToken ct);
}
