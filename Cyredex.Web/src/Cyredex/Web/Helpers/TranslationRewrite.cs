using System.Text.Json;
using Cyredex.Application.DTOs;

namespace Cyredex.Web.Helpers;

/// <summary>
/// Reads and rewrites the review chunks of a video when its translation is edited, so a
/// translated copy keeps the source's phrase timings and only swaps the translation texts.
/// </summary>
public static class TranslationRewrite
{
    private const string PhraseSeparator = "\n<<<CYREDEX_PHRASE>>>\n";

    private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Chunks in stored order, title chunks included, so index N here is chunk N for
    /// <see cref="RebuildChunksByIndex"/>. Null, blank or malformed JSON gives an empty list.
    /// </summary>
    public static List<ReviewChunk> ParseChunks(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new List<ReviewChunk>();

        List<ReviewChunk?>? items;
        try
        {
            items = JsonSerializer.Deserialize<List<ReviewChunk?>>(json, ReadOptions);
        }
        catch (JsonException)
        {
            return new List<ReviewChunk>();
        }

        // Missing text properties bind as null; they are read as empty so callers can use them as
        // plain strings.
        return (items ?? new List<ReviewChunk?>())
            .OfType<ReviewChunk>()
            .Select(c => c with
            {
                ArabicText = c.ArabicText ?? string.Empty,
                AlbanianText = c.AlbanianText ?? string.Empty,
            })
            .ToList();
    }

    /// <summary>
    /// Editor text for a stored translation: phrase separators become spaces and the ends are
    /// trimmed, as the renderer reads it.
    /// </summary>
    public static string CleanText(string text)
        => text.Replace(PhraseSeparator, " ", StringComparison.Ordinal).Trim();

    /// <summary>
    /// Gives chunk N the text at position N, keeping every timing, and serializes the chunks as the
    /// rest of the code stores them. A blank or missing text keeps the chunk's own text. Returns
    /// null when the source has no chunks.
    /// </summary>
    public static string? RebuildChunksByIndex(string? json, List<string> texts)
    {
        var chunks = ParseChunks(json);
        if (chunks.Count == 0)
            return null;

        for (var i = 0; i < chunks.Count && i < texts.Count; i++)
        {
            if (!string.IsNullOrWhiteSpace(texts[i]))
                chunks[i] = chunks[i] with { AlbanianText = texts[i].Trim() };
        }

        return JsonSerializer.Serialize(chunks);
    }
}
