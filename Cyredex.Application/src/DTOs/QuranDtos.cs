namespace Cyredex.Application.DTOs;

/// <summary>
/// From api.alquran.cloud/v1/ayah/{n}/quran-uthmani — we only read the ayah body.
/// </summary>
public record AlQuranCloudResponse
{
    /// <summary>
    /// Kept alongside Status so callers can check the reply before trusting Data.
    /// </summary>
    public int Code { get; init; }
    public string Status { get; init; } = string.Empty;
    /// <summary>
    /// Null when the reply carries no ayah, so readers must check before using Text.
    /// </summary>
    public AlQuranAyahDto? Data { get; init; }
}

public record AlQuranAyahDto
{
    /// <summary>
    /// Number counts across the whole Quran; NumberInSurah restarts at 1 in each surah.
    /// </summary>
    public int Number { get; init; }                    // global ayah number (1..6236)
    public string Text { get; init; } = string.Empty;   // Arabic with tashwid
    public int NumberInSurah { get; init; }
}

/// <summary>
/// A banner entry: one ayah's Arabic paired with its Albanian translation.
/// </summary>
public record AyahPair(string Arabic, string Albanian, int AyahNumber);
