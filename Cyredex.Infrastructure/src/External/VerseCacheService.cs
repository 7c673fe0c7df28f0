using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Verse cache service backed by Quran.com API.
/// Cache miss → fetch entire surah → store both Arabic + translation → return requested verse.
/// Subsequent requests for same surah are instant (already in DB).
/// </summary>
public class VerseCacheService : IVerseCacheService
{
    private readonly AppDbContext _dbContext;
    private readonly IQuranComVerseClient _quranComClient;
    private readonly ILogger<VerseCacheService> _logger;

    private const string ArabicEdition = "ar.uthmani";

    public VerseCacheService(
        AppDbContext dbContext,
        IQuranComVerseClient quranComClient,
        ILogger<VerseCacheService> logger)
    {
        _dbContext = dbContext;
        _quranComClient = quranComClient;
        _logger = logger;
    }

    public async Task<Verse?> GetVerseAsync(int surah, int ayah, string edition, CancellationToken ct)
    {
        // 1. Check cache
        var cached = await _dbContext.Verses
            .AsNoTracking()
            .FirstOrDefaultAsync(v => v.SurahNumber == surah && v.AyahNumber == ayah && v.Edition == edition);

        if (cached is not null)
        {
            _logger.LogInformation("Verse cache hit: {Surah}:{Ayah} [{Edition}]", surah, ayah, edition);
            return cached;
        }

        _logger.LogInformation("Verse cache miss: {Surah}:{Ayah} [{Edition}] — fetching whole surah from Quran.com", surah, ayah, edition);

        // 2. Determine translation ID to fetch
        int? translationId = edition == ArabicEdition
            ? null
            : (QuranComVerseClient.EditionToId.TryGetValue(edition, out var id) ? id : (int?)null);

        // An edition that is neither Arabic nor mapped to a Quran.com translation id yields an
        // empty-text verse without any HTTP call or database write.
        if (edition != ArabicEdition && translationId is null)
        {
            _logger.LogWarning("Edition '{Edition}' nuk ka mapping në Quran.com — tekst bosh", edition);
            return new Verse
            {
                SurahNumber = surah,
                AyahNumber = ayah,
                Edition = edition,
                Text = string.Empty
            };
        }

        // 3. Fetch the whole surah (Arabic always, translation if needed) — 1 HTTP call each
        var apiVerses = await _quranComClient.GetSurahAsync(surah, translationId, ct);

        // 4. Batch-check which ayahs already exist in DB (avoid N+1)
        var existingArabic = await _dbContext.Verses
            .AsNoTracking()
            .Where(v => v.SurahNumber == surah && v.Edition == ArabicEdition)
            .Select(v => v.AyahNumber)
            .ToHashSetAsync();

        // For the Arabic edition the same set is reused, so the translation branch below never
        // runs and only Arabic rows are inserted.
        var existingTranslation = edition == ArabicEdition
            ? existingArabic
            : await _dbContext.Verses
                .AsNoTracking()
                .Where(v => v.SurahNumber == surah && v.Edition == edition)
                .Select(v => v.AyahNumber)
                .ToHashSetAsync();

        // 5. Bulk-insert only new verses (no SaveChanges per verse)
        var now = DateTime.UtcNow;
        var toInsert = new List<Verse>();

        foreach (var v in apiVerses)
        {
            // Arabic rows with empty text are skipped so a blank is never cached for the Arabic
            // edition.
            if (!existingArabic.Contains(v.AyahNumber) && !string.IsNullOrEmpty(v.TextUthmani))
            {
                toInsert.Add(new Verse
                {
                    SurahNumber = surah,
                    AyahNumber = v.AyahNumber,
                    Edition = ArabicEdition,
                    Text = v.TextUthmani,
                    CachedAt = now,
                });
            }

            // Translation rows are stored even when the API returned no translation, so an empty
            // text can be cached and later served as a hit.
            if (edition != ArabicEdition && !existingTranslation.Contains(v.AyahNumber))
            {
                // Only the first translation is used because the client is asked for a single
                // translation id.
                var translationText = v.Translations.Count > 0 ? v.Translations[0].Text : string.Empty;
                toInsert.Add(new Verse
                {
                    SurahNumber = surah,
                    AyahNumber = v.AyahNumber,
                    Edition = edition,
                    Text = translationText,
                    CachedAt = now,
                });
            }
        }

        if (toInsert.Count > 0)
        {
            _dbContext.Verses.AddRange(toInsert);
            try
            {
                // One SaveChanges for the whole surah: either every new row lands or none, so a
                // duplicate on one ayah discards the whole batch.
                await _dbContext.SaveChangesAsync();
                _logger.LogInformation("Verse cache: ruajti {N} ajete për suren {Surah} [{Edition}]",
                    toInsert.Count, surah, edition);
            }
            catch (DbUpdateException ex) when (IsDuplicateKeyException(ex))
            {
                // Race condition: jobs paralele vetëm njëra e ruan — skip-oj pa e hedhur exception.
                toInsert.ForEach(v => _dbContext.Entry(v).State = EntityState.Detached);
                // Detaching drops the failed Added entities; without it a later SaveChanges on
                // this scoped context would retry them. The caller's own tracked rows stay.
                _logger.LogDebug("Verse cache: race condition on surah {Surah} [{Edition}] — already inserted by concurrent job", surah, edition);
            }
        }

        // 6. Return the requested ayah
        var requestedArabic = apiVerses.FirstOrDefault(v => v.AyahNumber == ayah);
        // The returned verse comes from the API response, not the database, so it is correct even
        // when the insert lost a race.
        if (requestedArabic is null)
            return new Verse { SurahNumber = surah, AyahNumber = ayah, Edition = edition, Text = string.Empty };

        var text = edition == ArabicEdition
            ? requestedArabic.TextUthmani
            : (requestedArabic.Translations.Count > 0 ? requestedArabic.Translations[0].Text : string.Empty);

        // CachedAt is left unset here, unlike the stored rows.
        return new Verse
        {
            SurahNumber = surah,
            AyahNumber = ayah,
            Edition = edition,
            Text = text,
        };
    }

    /// <summary>Detekton nëse ndonjë DbUpdateException është për unique-constraint violation nga SQL Server.</summary>
    private static bool IsDuplicateKeyException(DbUpdateException ex)
    {
        // Matching is text-based on the inner provider message; any other DbUpdateException
        // propagates to the caller.
        var msg = ex.InnerException?.Message ?? ex.Message;
        return msg.Contains("duplicate", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("IX_Verses", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("unique", StringComparison.OrdinalIgnoreCase);
    }
}
