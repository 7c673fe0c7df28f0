using System.Text.Json.Serialization;

namespace Cyredex.Application.DTOs;

/// <summary>
/// One page of verses from the service; Pagination stays null when the response has no "pagination"
/// object.
/// </summary>
public record QuranComSurahResponse
{
    [JsonPropertyName("verses")]
    public List<QuranComVerseDto> Verses { get; init; } = [];

    [JsonPropertyName("pagination")]
    public QuranComPagination? Pagination { get; init; }
}

public record QuranComVerseDto
{
    /// <summary>
    /// Key in "chapter:verse" form, which AyahNumber parses.
    /// </summary>
    [JsonPropertyName("verse_key")]
    public string VerseKey { get; init; } = string.Empty;

    [JsonPropertyName("text_uthmani")]
    public string TextUthmani { get; init; } = string.Empty;

    [JsonPropertyName("translations")]
    public List<QuranComTranslationDto> Translations { get; init; } = [];

    /// <summary>
    /// Takes the part after the colon as the ayah number: "2:255" gives 255. A key with no colon or
    /// a non-numeric part gives 0, which callers can use to spot a bad key.
    /// </summary>
    public int AyahNumber => int.TryParse(VerseKey.Split(':').ElementAtOrDefault(1), out var n) ? n : 0;
}

/// <summary>
/// ResourceId tells which translation this text came from when a verse carries several.
/// </summary>
public record QuranComTranslationDto
{
    [JsonPropertyName("resource_id")]
    public int ResourceId { get; init; }

    [JsonPropertyName("text")]
    public string Text { get; init; } = string.Empty;
}

public record QuranComPagination
{
    [JsonPropertyName("total_records")]
    public int TotalRecords { get; init; }

    /// <summary>
    /// Callers can keep requesting pages until this count is reached.
    /// </summary>
    [JsonPropertyName("total_pages")]
    public int TotalPages { get; init; }
}

/// <summary>
/// Per-word audio timing relative to the start of an ayah.
/// Times are seconds from 0 (not absolute file offsets).
/// </summary>
public sealed record QuranWordTiming(int WordIndex, double StartSec, double EndSec);

/// <summary>
/// Word-level timings for a single ayah across the recitation.
/// WordIndex is 1-based (as quran.com uses) and matches the "verse_key:N" token order.
/// </summary>
public sealed record QuranAyahTiming(int AyahNumber, IReadOnlyList<QuranWordTiming> Words);
