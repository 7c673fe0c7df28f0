using System.Text.RegularExpressions;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Whole-surah verse text from quran.com's public content API (https://api.quran.com/api/v4):
/// GET verses/by_chapter/{surah}?fields=text_uthmani[&amp;translations={id}]&amp;per_page=50&amp;page={p}.
/// Pages are requested until the reported page count is reached. HTTP errors throw.
/// </summary>
public sealed class QuranComVerseClient : IQuranComVerseClient
{
    static readonly System.Text.Json.JsonSerializerOptions JsonOptions =
        new(System.Text.Json.JsonSerializerDefaults.Web);

    /// <summary>The API's largest page size.</summary>
    const int PerPage = 50;

    /// <summary>Footnote markers some translations carry, e.g. &lt;sup foot_note=77>1&lt;/sup>.</summary>
    static readonly Regex FootNote = new("<sup[^>]*>.*?</sup>", RegexOptions.Compiled);

    /// <summary>
    /// Maps the edition keys stored on requests to quran.com translation resource ids. An edition
    /// missing here gets no translation text (VerseCacheService returns an empty verse).
    /// </summary>
    public static readonly IReadOnlyDictionary<string, int> EditionToId =
        new Dictionary<string, int>
        {
            ["sq.nahi"] = 88,   // Hasan Efendi Nahi
            ["sq.ahmeti"] = 89, // Sherif Ahmeti
            ["sq.mehdiu"] = 47, // Feti Mehdiu
        };

    HttpClient _httpClient;
    ILogger<QuranComVerseClient> _logger;

    public QuranComVerseClient(HttpClient httpClient, ILogger<QuranComVerseClient> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<IReadOnlyList<QuranComVerseDto>> GetSurahAsync(
        int surah, int? translationId, CancellationToken ct)
    {
        var verses = new List<QuranComVerseDto>();
        var totalPages = 1;
        for (var page = 1; page <= totalPages; page++)
        {
            var path = $"verses/by_chapter/{surah}?fields=text_uthmani&per_page={PerPage}&page={page}"
                + (translationId is { } id ? $"&translations={id}" : "");
            using var response = await _httpClient.GetAsync(path, ct);
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException(
                    $"Quran.com returned HTTP {(int)response.StatusCode} for surah {surah}, page {page}.");
            }

            await using var stream = await response.Content.ReadAsStreamAsync(ct);
            var payload = await System.Text.Json.JsonSerializer.DeserializeAsync<QuranComSurahResponse>(
                stream,
                JsonOptions,
                ct);

            // A payload without pagination is taken as the only page.
            verses.AddRange(payload?.Verses ?? []);
            totalPages = payload?.Pagination?.TotalPages ?? 0;
        }

        _logger.LogInformation("Quran.com: {Count} verses for surah {Surah} (translation {Translation})",
            verses.Count, surah, translationId);

        return verses
            .Select(v => v with
            {
                Translations = v.Translations
                    .Select(t => t with { Text = FootNote.Replace(t.Text, string.Empty) })
                    .ToList()
            })
            .ToList();
    }
}
