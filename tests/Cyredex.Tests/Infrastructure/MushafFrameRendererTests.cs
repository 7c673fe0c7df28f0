/*
 * Checks MushafFrameRenderer's text pagination and PNG frame output, plus the QuranMetadata
 * lookups. The renderer's content root is a new empty temporary directory. The pagination tests
 * check that splitting keeps every word in order, and that each page stays a single page when
 * paginated again. The rendering tests decode the written PNG with SkiaSharp and read its size or
 * individual pixels.
 */
using Cyredex.Infrastructure.Mushaf;
using Microsoft.Extensions.Hosting.Internal;
using SkiaSharp;

namespace Cyredex.Tests.Infrastructure;

/// <summary>
/// Runs without the app's font files, so every face falls back to the default typeface.
/// </summary>
public class MushafFrameRendererTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("mushaf-frame-tests").FullName;
    private readonly MushafFrameRenderer _renderer;

    public MushafFrameRendererTests() => _renderer = new MushafFrameRenderer(new HostingEnvironment { ContentRootPath = _dir });

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Numbered tokens make every word distinct: Words(3, "fjala") gives "fjala1 fjala2 fjala3". A
    /// lost or duplicated word therefore shows up in the joined text.
    /// </summary>
    private static string Words(int count, string word) => string.Join(' ', Enumerable.Range(1, count).Select(i => $"{word}{i}"));

    [Fact]
    public void PaginateTranslation_SplitsLongText_IntoPagesThatEachFitOnePage()
    {
        var text = Words(400, "fjala");

        var pages = _renderer.PaginateTranslation(text, includeAttribution: true);

        Assert.True(pages.Count > 1);
        Assert.Equal(text, string.Join(' ', pages));
        // Paginating any page again must return that page alone, which proves each page fits on
        // one page.
        Assert.All(pages, page => Assert.Equal([page], _renderer.PaginateTranslation(page, includeAttribution: true)));
    }

    [Fact]
    public void PaginateTextScreen_PairsArabicAndTranslation_OnTheSameScreens()
    {
        var arabic = Words(300, "كلمة");
        var translation = Words(20, "fjala");

        var screens = _renderer.PaginateTextScreen(arabic, translation);

        Assert.True(screens.Count > 1);
        Assert.Equal(arabic, string.Join(' ', screens.Select(s => s.Item1)));
        // Some screens carry an empty translation, so empty strings are dropped before joining.
        Assert.Equal(translation, string.Join(' ', screens.Select(s => s.Item2).Where(t => t.Length > 0)));
    }

    [Fact]
    public void PaginateTextScreen_ShortVerse_IsOneScreenWithCleanedTranslation()
    {
        var screens = _renderer.PaginateTextScreen("بِسْمِ ٱللَّهِ", "Me emrin  e <sup foot_note=7>1</sup>Allahut");

        // The double space is collapsed and the footnote tag is removed along with its digit.
        Assert.Equal([("بِسْمِ ٱللَّهِ", "Me emrin e Allahut")], screens);
    }

    [Fact]
    public void RenderToFile_TextMode_WritesA16By9Png()
    {
        var path = Path.Combine(_dir, "frame.png");

        // In text-only mode the Arabic text is drawn instead of a page image, and the frame is
        // 1920×1080.
        _renderer.RenderToFile(new MushafFrameSpec(1, 1, 1, 1, 7, "Në emër të Allahut", "Husary", "Light", "Smerald", true,
            TextOnly: true, ArabicText: "بِسْمِ ٱللَّهِ ٱلرَّحْمَـٰنِ ٱلرَّحِيمِ ١"), path);

        using var bitmap = SKBitmap.Decode(path);
        Assert.Equal((1920, 1080), (bitmap.Width, bitmap.Height));
    }

    [Fact]
    public void RenderToFile_PageImage_MapsWhitePaperToThemeAndHighlightsGlyphBoxes()
    {
        var page = Path.Combine(_dir, "page.png");
        using (var white = new SKBitmap(100, 200))
        {
            white.Erase(SKColors.White);
            using var data = white.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(page, data.ToArray());
        }
        var path = Path.Combine(_dir, "frame.png");

        // The 100×200 page is scaled ×5 into the 618×1000 card at x 60–678, so it spans x 119–619.
        _renderer.RenderToFile(new MushafFrameSpec(3, 2, 6, 1, 1, "Text", "Husary", "Sepia", "Rere", true,
            PageImagePath: page, Highlight: [new GlyphBox(3, 1, 6, 10, 49, 10, 29)]), path);

        using var frame = SKBitmap.Decode(path);
        // x = 369 is the card's horizontal middle (119 + 500 / 2), low enough to sit on plain
        // paper. The theme must turn the page's white into the asserted red and blue ranges.
        var paper = frame.GetPixel(369, 900);
        Assert.InRange(paper.Red, 0xF2, 0xF6);
        Assert.InRange(paper.Blue, 0xCE, 0xD2);
        // A point inside the highlighted glyph area must differ from plain paper.
        Assert.NotEqual(paper, frame.GetPixel(119 + 150, 40 + 100));
    }

    [Fact]
    public void QuranMetadata_Counts6236AyahsAndRejectsNumbersOutside1To114()
    {
        // All 114 surahs sum to 6236 ayahs. Numbers outside 1–114 return 0 instead of throwing.
        Assert.Equal(6236, Enumerable.Range(1, 114).Sum(QuranMetadata.VerseCount));
        Assert.Equal(0, QuranMetadata.VerseCount(0));
        Assert.Equal(0, QuranMetadata.VerseCount(115));
        Assert.Equal("Al-Fatihah", QuranMetadata.LatinName(1));
    }
}
