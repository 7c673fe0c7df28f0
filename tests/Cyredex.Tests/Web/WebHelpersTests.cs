/*
 * Unit tests for the static web helpers: stepping to the next ayah range, rewriting translation
 * chunks stored as JSON, cleaning phrase separators, slugifying Albanian titles, and checking
 * edition names.
 */
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Web.Helpers;

namespace Cyredex.Tests.Web;

public class WebHelpersTests
{
    /// <summary>
    /// NextRange keeps the range's length: 10–14 is five ayahs, giving 15–19; 280–284 is clipped to
    /// 285–286, since surah 2 ends at 286; 285–286 is two ayahs, so surah 3 starts at 1–2.
    /// </summary>
    [Theory]
    [InlineData(2, 10, 14, 2, 15, 19)]   // continues in the same surah
    [InlineData(2, 280, 284, 2, 285, 286)] // clipped at the surah's last ayah
    [InlineData(2, 285, 286, 3, 1, 2)]   // surah finished: next surah, same length
    [InlineData(1, 7, null, 2, 1, null)] // single ayah stays single
    public void NextRange_FollowsTheGivenRange(int surah, int start, int? end, int nextSurah, int nextStart, int? nextEnd)
    {
        var next = QuranSurahs.NextRange(surah, start, end);

        Assert.NotNull(next);
        Assert.Equal((nextSurah, nextStart, nextEnd), next.Value);
    }

    [Fact]
    public void NextRange_AfterLastAyahOfQuran_IsNull()
    {
        // Surah 114 ends at ayah 6, so no range follows 114:4–6.
        Assert.Null(QuranSurahs.NextRange(114, 4, 6));
    }

    [Fact]
    public void RebuildChunksByIndex_ReplacesTextsAndKeepsTimings()
    {
        var json = JsonSerializer.Serialize(new List<ReviewChunk>
        {
            new(1, "عربي", "e vjetër\n<<<CYREDEX_PHRASE>>>\ne dyta", 0.5, 2.25),
            new(2, "ثاني", "mbetet", 2.75, 1.5),
        });

        // " e re " is trimmed and replaces the first text; the empty string leaves the second text
        // as it was; numbers and timings stay unchanged.
        var rebuilt = TranslationRewrite.RebuildChunksByIndex(json, new List<string> { " e re ", "" });
        var chunks = TranslationRewrite.ParseChunks(rebuilt);

        Assert.Equal(2, chunks.Count);
        Assert.Equal(new ReviewChunk(1, "عربي", "e re", 0.5, 2.25), chunks[0]);
        Assert.Equal(new ReviewChunk(2, "ثاني", "mbetet", 2.75, 1.5), chunks[1]);
    }

    [Fact]
    public void CleanText_TurnsPhraseSeparatorsIntoSpaces()
    {
        Assert.Equal("e vjetër e dyta", TranslationRewrite.CleanText(" e vjetër\n<<<CYREDEX_PHRASE>>>\ne dyta "));
    }

    [Fact]
    public void ParseChunks_BadJson_IsEmpty()
    {
        // Truncated JSON gives an empty list rather than an exception.
        Assert.Empty(TranslationRewrite.ParseChunks("[{\"AyahNumber\":"));
    }

    [Fact]
    public void Slugify_FoldsAlbanianLetters()
    {
        // "Ç" and "ë" fold to "c" and "e", punctuation and the dash are dropped, and the words are
        // joined in lowercase by single hyphens.
        Assert.Equal("cfare-eshte-namazi-nje-udhezues", SiteContent.Slugify("Çfarë është Namazi? — Një udhëzues"));
    }

    [Fact]
    public void QuranEditions_IsValid_AcceptsOnlyKnownEditions()
    {
        Assert.True(QuranEditions.IsValid("sq.ahmeti"));
        Assert.False(QuranEditions.IsValid("en.sahih"));
        Assert.False(QuranEditions.IsValid(null));
    }
}
