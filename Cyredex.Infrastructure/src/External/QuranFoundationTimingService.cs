/*
 * Fetches one chapter's recitation timings for a supported reciter and turns them into per-ayah
 * word timings keyed by ayah number. GetWordTimingsAsync maps the reciter to a numeric recitation
 * id and requests the chapter with segments. It deserializes the response into the nested private
 * DTOs, then keeps only verses of the requested surah and ayah range. ToAyahTiming parses each
 * verse key and re-bases its word segments onto that verse's start. Unsupported reciters and
 * non-success responses also end in an empty dictionary rather than an error.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Word-level Quran timing from quran.com's public content API
/// (https://api.quran.com/api/v4). No authentication: the public v4 API serves
/// chapter recitation timings for the recitations quran.com hosts.
/// Fail-soft: on any error an empty map is returned.
/// </summary>
public sealed class QuranFoundationTimingService : IQuranTimingService
{
    /// <summary>
    /// Web defaults make property-name matching case-insensitive, while the DTOs still pin their
    /// snake_case names with JsonPropertyName.
    /// </summary>
    static readonly System.Text.Json.JsonSerializerOptions JsonOptions =
        new(System.Text.Json.JsonSerializerDefaults.Web);

    HttpClient _httpClient;
    ILogger<QuranFoundationTimingService> _logger;

    /// <summary>
    /// Reciters absent from this map get no timings at all; each value is the id placed in the
    /// request path.
    /// </summary>
    static readonly IReadOnlyDictionary<ReciterId, int> QuranComReciters =
        new Dictionary<ReciterId, int>
        {
            [ReciterId.AbdulSamad] = 1,
            [ReciterId.AbdulBasit] = 3,
            [ReciterId.Husary] = 4,
            [ReciterId.Sudais] = 7,
            [ReciterId.Minshawi] = 9,
            [ReciterId.Shuraym] = 10,
            [ReciterId.Hudhaify] = 6,
        };

    public QuranFoundationTimingService(HttpClient httpClient, ILogger<QuranFoundationTimingService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<IReadOnlyDictionary<int, QuranAyahTiming>> GetWordTimingsAsync(
        QuranTimingRequest request,
        CancellationToken ct)
    {
        // Checked before the try, so an unsupported reciter returns at once without a request or a
        // log entry.
        if (!QuranComReciters.TryGetValue(request.ReciterId, out var comId))
        {
            return new Dictionary<int, QuranAyahTiming>();
        }

        try
        {
            // The path is relative, so it resolves against the HttpClient's BaseAddress; without
            // one, GetAsync throws and the catch below returns an empty map. segments=true asks
            // for the per-word data that ToAyahTiming reads.
            var path =
                $"chapter_recitations/{comId}/{request.SurahNumber}?segments=true";
            using var response = await _httpClient.GetAsync(path, ct);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogInformation(
                    "Quran timing lookup returned HTTP {Status} for reciter {Reciter}, surah {Surah}",
                    (int)response.StatusCode,
                    request.ReciterId,
                    request.SurahNumber);
                return new Dictionary<int, QuranAyahTiming>();
            }

            await using var stream = await response.Content.ReadAsStreamAsync(ct);
            var payload = await System.Text.Json.JsonSerializer.DeserializeAsync<ChapterRecitationResponse>(
                stream,
                JsonOptions,
                ct);

            // The null-conditional chain treats a null body, a missing audio_file or a missing
            // verse_timings the same as an empty list.
            var timings = payload?.AudioFile?.VerseTimings;
            if (timings is null || timings.Count == 0)
            {
                return new Dictionary<int, QuranAyahTiming>();
            }

            // Example: for surah 2 and ayahs 5 to 7, a key like "2:5" passes the prefix test and
            // "20:5" fails because of the colon. Verses that ToAyahTiming rejects as null are
            // dropped, then only ayahs 5 through 7 remain. ToDictionary throws on a duplicate ayah
            // number, and the catch turns that into an empty map.
            return timings
                .Where(v => v.VerseKey.StartsWith($"{request.SurahNumber}:", StringComparison.Ordinal))
                .Select(v => ToAyahTiming(v, request.SurahNumber))
                .Where(v => v is not null)
                .Select(v => v!)
                .Where(v => v.AyahNumber >= request.AyahStart && v.AyahNumber <= request.AyahEnd)
                .ToDictionary(v => v.AyahNumber);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(
                ex,
                "Quran timing lookup failed for reciter {Reciter}, surah {Surah}",
                request.ReciterId,
                request.SurahNumber);
            return new Dictionary<int, QuranAyahTiming>();
        }
    }

    static QuranAyahTiming? ToAyahTiming(VerseTimingDto timing, int surahNumber)
    {
        // A key must be exactly "surah:ayah", with both parts integers and the surah matching;
        // anything else drops that verse.
        var parts = timing.VerseKey.Split(':');
        if (parts.Length != 2
            || !int.TryParse(parts[0], out var keySurah)
            || keySurah != surahNumber
            || !int.TryParse(parts[1], out var ayah))
        {
            return null;
        }

        var words = new List<QuranWordTiming>();
        // A verse with no segments still yields an entry, just with an empty word list.
        if (timing.Segments is null)
        {
            return new QuranAyahTiming(ayah, words);
        }

        // Segments are [position, startMs, endMs] on the chapter clock;
        // subtracting the verse start re-bases them onto the ayah's own audio.
        var cutSec = timing.TimestampFrom / 1000.0;

        foreach (var segment in timing.Segments)
        {
            // Entries with fewer than three values lack an end time and are skipped; values beyond
            // the third are ignored.
            if (segment.Count < 3)
            {
                continue;
            }

            // Example: for a verse starting at 12000 ms, segment [3, 12500, 13100] gives a start
            // of 0.5 s and an end of 1.1 s. A segment that begins before the verse start clamps to
            // 0.
            var startSec = Math.Max(0, segment[1] / 1000.0 - cutSec);
            // The end is forced to at least 50 ms after the start, so zero-length or reversed
            // segments still get a positive duration.
            var endSec = Math.Max(startSec + 0.05, segment[2] / 1000.0 - cutSec);
            words.Add(new QuranWordTiming(segment[0], startSec, endSec));
        }

        // Words are ordered by start time, whatever order the segments arrived in.
        return new QuranAyahTiming(ayah, words.OrderBy(w => w.StartSec).ToList());
    }

    sealed class ChapterRecitationResponse
    {
        [JsonPropertyName("audio_file")] public AudioFileDto? AudioFile { get; set; }
    }

    sealed class AudioFileDto
    {
        [JsonPropertyName("verse_timings")] public List<VerseTimingDto>? VerseTimings { get; set; }
    }

    sealed class VerseTimingDto
    {
        [JsonPropertyName("verse_key")] public string VerseKey { get; set; } = string.Empty;
        [JsonPropertyName("timestamp_from")] public int TimestampFrom { get; set; }
        [JsonPropertyName("segments")] public List<List<int>>? Segments { get; set; }
    }
}
