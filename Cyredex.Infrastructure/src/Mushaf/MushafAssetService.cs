using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PDFtoImage;
using SkiaSharp;

namespace Cyredex.Infrastructure.Mushaf;

/// <summary>
/// Downloads and caches the QUL KFGQPC HAFS V2 assets (page PNGs, ayahinfo
/// glyph database, page fonts) plus per-page layouts built from Quran.com's
/// API. Everything is cached on the server by width/folder.
/// </summary>
public class MushafAssetService
{
    // Concurrent runs must not download/extract the same cache files at once —
    // one finishes and incomplete files break the others.
    private static readonly SemaphoreSlim DownloadLock = new(1, 1);

    private readonly HttpClient _http;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;
    private readonly ILogger<MushafAssetService> _logger;

    private static readonly JsonSerializerOptions CacheJson = new()
    {
        Converters = { new JsonStringEnumConverter() },
    };

    // QUL mushaf dimensions (mobile set): 1260 × 2038, 15 lines per page.
    public const int PageWidth = 1260;
    public const int PageHeight = 2038;
    public const int PageCount = 604;

    private string QuranApi => _configuration["Mushaf:QuranApiUrl"] ?? "https://api.quran.com/api/v4/";
    private string FontCdn => _configuration["Mushaf:FontCdnUrl"] ?? "https://verses.quran.foundation/fonts/quran/hafs/";

    private const string ApiWordFields =
        "words=true&word_fields=code_v2,line_number,v2_page&mushaf=1&per_page=50";

    /// <summary>Cache folder of the per-page layouts built from Quran.com.</summary>
    private const string LayoutCacheFolder = "qcf_layout_v4";

    /// <summary>Byte size of the pinned source PDF.</summary>
    private const long Pdf1441Size = 136_836_987;

    /// <summary>SHA-256 of the pinned source PDF.</summary>
    private const string Pdf1441Sha256 =
        "e84620cde9fac129c225102047d89b3bad3e707c378f091ca1860bb2796a422b";

    /// <summary>Default download location of the source PDF; the Mushaf:Pdf1441Url
    /// setting overrides it.</summary>
    private const string Pdf1441DefaultUrl =
        "https://archive.org/download/Quran1441H/%D9%85%D8%B5%D8%AD%D9%81%20%D8%A7%D9%84%D9%85%D8%AF%D9%8A%D9%86%D8%A9%201441%D9%87%D9%80.pdf";

    /// <summary>Render height of the 1441 page PNG.</summary>
    private const int Image1441Height = 2400;

    /// <summary>Cache folder of the rendered 1441 pages and their analysis.</summary>
    private const string Image1441Folder = "mushaf1441_pages_v2";

    /// <summary>Source PDF cache folder.</summary>
    private const string Pdf1441Folder = "mushaf1441";

    private static readonly SemaphoreSlim Pdf1441Lock = new(1, 1);
    private static readonly HttpClient LongDownload = new() { Timeout = TimeSpan.FromMinutes(45) };
    private static readonly JsonSerializerOptions Page1441Json = new() { WriteIndented = false };

    /// <summary>The default rendering style.</summary>
    public const string TextStyle = "Text";

    public MushafAssetService(HttpClient http, IHostEnvironment env, IConfiguration configuration, ILogger<MushafAssetService> logger)
    {
        _http = http;
        _env = env;
        _configuration = configuration;
        _logger = logger;
    }

    private string CacheRoot =>
        _configuration["Mushaf:CachePath"] is { Length: > 0 } configured
            ? configured
            : Path.Combine(_env.ContentRootPath, "wwwroot", "audio-cache", "_mushaf");

    private string AyahInfoPath => Path.Combine(CacheRoot, $"ayahinfo_{PageWidth}.db");

    // ===== page images and glyph boxes =====

    public async Task<string> GetPageImagePathAsync(int page, CancellationToken ct)
    {
        if (page is < 1 or > PageCount)
        {
            throw new ArgumentOutOfRangeException(nameof(page));
        }

        var dir = Path.Combine(CacheRoot, $"width_{PageWidth}");
        var path = Path.Combine(dir, $"page{page:D3}.png");
        if (File.Exists(path) && new FileInfo(path).Length > 0)
        {
            return path;
        }

        await DownloadLock.WaitAsync(ct);
        try
        {
            if (File.Exists(path) && new FileInfo(path).Length > 0)
            {
                return path;
            }

            Directory.CreateDirectory(dir);
            // Only one download runs at a time process-wide. The second existence check above
            // keeps a waiter from fetching the same file again.
            await DownloadToAsync($"width_{PageWidth}/page{page:D3}.png", path, ct);
            return path;
        }
        finally
        {
            DownloadLock.Release();
        }
    }

    public async Task<IReadOnlyList<GlyphBox>> GetGlyphsAsync(int surah, int from, int to, CancellationToken ct)
    {
        await EnsureAyahInfoAsync(ct);
        var result = new List<GlyphBox>();
        // The connection is read-only and unpooled, so no pooled handle keeps the database file
        // open after the call.
        await using var conn = new SqliteConnection("Data Source=" + AyahInfoPath + ";Mode=ReadOnly;Pooling=False");
        await conn.OpenAsync(ct);
        await using var cmd = conn.CreateCommand();
        cmd.CommandText =
            "SELECT page_number, line_number, ayah_number, min_x, max_x, min_y, max_y FROM glyphs " +
            "WHERE sura_number = $s AND ayah_number BETWEEN $a AND $b " +
            "ORDER BY page_number, line_number, ayah_number, position";
        cmd.Parameters.AddWithValue("$s", surah);
        cmd.Parameters.AddWithValue("$a", from);
        cmd.Parameters.AddWithValue("$b", to);
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            result.Add(new GlyphBox(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2),
                reader.GetInt32(3), reader.GetInt32(4), reader.GetInt32(5), reader.GetInt32(6)));
        }

        return result;
    }

    private async Task EnsureAyahInfoAsync(CancellationToken ct)
    {
        if (File.Exists(AyahInfoPath) && new FileInfo(AyahInfoPath).Length > 0)
        {
            return;
        }

        await DownloadLock.WaitAsync(ct);
        try
        {
            if (File.Exists(AyahInfoPath) && new FileInfo(AyahInfoPath).Length > 0)
            {
                return;
            }

            Directory.CreateDirectory(CacheRoot);
            var zipPath = Path.Combine(CacheRoot, $"ayahinfo_{PageWidth}.zip");
            await DownloadToAsync($"databases/ayahinfo/ayahinfo_{PageWidth}.zip", zipPath, ct);
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                var entry = zip.Entries.FirstOrDefault(e => e.Name.EndsWith(".db", StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException("Arkivi ayahinfo nuk përmban databazë.");
                var tmp = AyahInfoPath + ".tmp";
                // Extracting to a temporary name and then moving means a crash leaves no partial
                // file at AyahInfoPath, which the fast path would otherwise accept because its
                // length is non-zero.
                entry.ExtractToFile(tmp, overwrite: true);
                File.Move(tmp, AyahInfoPath, overwrite: true);
            }

            // The zip is removed only after a successful extract. If the archive has no .db entry
            // the exception leaves the zip behind, and it is downloaded again and overwritten on
            // the next attempt.
            File.Delete(zipPath);
            _logger.LogInformation("Mushaf: ayahinfo_{Width}.db downloaded to {Path}", PageWidth, AyahInfoPath);
        }
        finally
        {
            DownloadLock.Release();
        }
    }

    private async Task DownloadToAsync(string relativeUrl, string destination, CancellationToken ct)
    {
        using var response = await _http.GetAsync(relativeUrl, HttpCompletionOption.ResponseHeadersRead, ct);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"Shkarkimi i Mushafit dështoi ({(int)response.StatusCode}) për {relativeUrl}.");
        }

        // The file goes under a .part name and is moved only once fully copied, so a cancelled or
        // failed copy never looks like a cached file.
        var tmp = destination + ".part";
        await using (var fs = File.Create(tmp))
        {
            await response.Content.CopyToAsync(fs, ct);
        }

        File.Move(tmp, destination, overwrite: true);
    }

    // ===== font rendering =====

    public static bool IsFontStyle(string style) =>
        string.Equals(style, "Tajweed", StringComparison.OrdinalIgnoreCase)
        || string.Equals(style, "Plain1441", StringComparison.OrdinalIgnoreCase)
        || string.Equals(style, "Plain", StringComparison.OrdinalIgnoreCase);

    /// <summary>One page of the font renderer: Quran.com's line layout over the page's .ttf.
    /// "Plain" uses the 1421 faces, everything else the 1441 faces.</summary>
    public async Task<MushafFontPage> GetFontPageAsync(int page, string style, CancellationToken ct)
    {
        var tajweed = string.Equals(style, "Tajweed", StringComparison.OrdinalIgnoreCase);
        var layout = await GetPageLayoutAsync(page, ct);
        var font = await GetPageFontPathAsync(page, style, ct);

        // The basmala codes come from page 1 (al-Fātiḥa 1:1).
        var layout1 = await GetPageLayoutAsync(1, ct);
        // The basmala is the words of 1:1 without its end marker, taken from page 1's layout and
        // drawn with page 1's font, since the glyph codes are specific to each page font.
        var basmala = layout1.Lines
            .SelectMany(l => l.Words)
            .Where(w => w.Surah == 1 && w.Ayah == 1 && !w.IsEnd)
            .Select(w => w.Code)
            .ToList();
        var basmalaFont = await GetPageFontPathAsync(1, style, ct);

        string? names = null;
        if (layout.Lines.Any(l => l.Kind == MushafLineKind.SurahHeader))
        {
            // A failure of the surah-name font is logged and results in null, and the page still
            // renders.
            try { names = await GetSurahNamesFontPathAsync(ct); }
            catch (Exception ex) { _logger.LogWarning(ex, "Mushaf: surah-name font unavailable, using Amiri"); }
        }

        return new MushafFontPage(layout, font, basmala, basmalaFont, names, tajweed,
            string.Equals(style, "Plain", StringComparison.OrdinalIgnoreCase) ? "1421" : "1441");
    }

    /// <summary>Whether the style renders the 1441 page art.</summary>
    public static bool IsImage1441Style(string style) =>
        string.Equals(style, "Image1441", StringComparison.OrdinalIgnoreCase);

    /// <summary>Cached copy of the source PDF.</summary>
    private string Pdf1441Path =>
        Path.Combine(CacheRoot, Pdf1441Folder, "kfgqpc-hafs-1441.pdf");

    /// <summary>Renders one page of the 1441 PDF and caches the PNG together with its
    /// analysis as a sibling .json.</summary>
    public async Task<Mushaf1441Page> GetImage1441PageAsync(int page, CancellationToken ct)
    {
        if (page is < 1 or > PageCount)
        {
            throw new ArgumentOutOfRangeException(nameof(page));
        }

        var dir = Path.Combine(CacheRoot, Image1441Folder);
        var png = Path.Combine(dir, $"page{page:D3}.png");
        var json = Path.Combine(dir, $"page{page:D3}.json");
        if (File.Exists(png) && File.Exists(json))
        {
            // A null result from a cached file falls through and the page is rendered again.
            var cached = JsonSerializer.Deserialize<Mushaf1441Page>(await File.ReadAllTextAsync(json, ct), Page1441Json);
            if (cached is not null)
            {
                return cached with { ImagePath = png };
            }
        }

        // The PDF check runs under DownloadLock before Pdf1441Lock is taken, so the two locks are
        // never held at the same time in the reverse order.
        await EnsurePdf1441Async(ct);
        await Pdf1441Lock.WaitAsync(ct);
        try
        {
            // Re-check: a parallel request may have rendered it while we waited.
            if (File.Exists(png) && File.Exists(json))
            {
                // The null-forgiving operator assumes a cached json here never deserializes to
                // null. A file containing just "null" would throw on the with expression.
                return JsonSerializer.Deserialize<Mushaf1441Page>(await File.ReadAllTextAsync(json, ct), Page1441Json)!
                    with { ImagePath = png };
            }

            SKBitmap full;
            await using (var pdf = File.OpenRead(Pdf1441Path))
            {
                // The renderer's page index is page + 1, so the PDF is taken to have one extra
                // leading page before Mushaf page 1. Height is fixed at Image1441Height, and the
                // width follows the aspect ratio.
                full = Conversion.ToImage(pdf, page + 1, options: new RenderOptions(
                    Dpi: 300, Width: null, Height: Image1441Height, WithAspectRatio: true));
            }

            using (full)
            {
                var (image, analysis) = Page1441Analysis.Analyse(page, full);
                using (image)
                {
                    Directory.CreateDirectory(dir);
                    using (var canvas = SKImage.FromBitmap(image))
                    using (var data = canvas.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        var tmp = png + ".part";
                        await using (var f = File.Create(tmp))
                        {
                            data.SaveTo(f);
                        }
                        File.Move(tmp, png, overwrite: true);
                    }
                }

                var result = analysis with { ImagePath = png };
                await WriteCacheAsync(json, JsonSerializer.Serialize(result, Page1441Json), ct);
                if (result.Problems.Count > 0)
                {
                    _logger.LogWarning("Mushaf 1441 page {Page}: {Problems}", page, string.Join("; ", result.Problems));
                }

                return result;
            }
        }
        finally
        {
            Pdf1441Lock.Release();
        }
    }

    private async Task EnsurePdf1441Async(CancellationToken ct)
    {
        // The fast path checks only the size, not the hash. It relies on the final path being
        // written only after the hash check below passed.
        if (File.Exists(Pdf1441Path) && new FileInfo(Pdf1441Path).Length == Pdf1441Size)
        {
            return;
        }

        await DownloadLock.WaitAsync(ct);
        try
        {
            if (File.Exists(Pdf1441Path) && new FileInfo(Pdf1441Path).Length == Pdf1441Size)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Pdf1441Path)!);
            var url = _configuration["Mushaf:Pdf1441Url"] is { Length: > 0 } configured
                ? configured
                : Pdf1441DefaultUrl;
            _logger.LogInformation("Mushaf 1441: downloading the official KFGQPC PDF (137 MB) from {Url}", url);
            var tmp = Pdf1441Path + ".part";
            using (var response = await LongDownload.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new InvalidOperationException($"Shkarkimi i Mushafit 1441 dështoi ({(int)response.StatusCode}).");
                }

                // The stream is disposed at the end of the response block, before the file is
                // reopened for hashing.
                await using var fs = File.Create(tmp);
                await response.Content.CopyToAsync(fs, ct);
            }

            // The download must match the pinned size and hash.
            string hash;
            await using (var fs = File.OpenRead(tmp))
            {
                hash = Convert.ToHexStringLower(await System.Security.Cryptography.SHA256.HashDataAsync(fs, ct));
            }

            // Both the size and the SHA-256 must match before the file is moved into place. A
            // mismatching download is deleted, so a later call downloads it again rather than
            // reusing it.
            if (new FileInfo(tmp).Length != Pdf1441Size || hash != Pdf1441Sha256)
            {
                File.Delete(tmp);
                throw new InvalidOperationException("Skedari i Mushafit 1441 nuk është ai zyrtar (kontrolli SHA-256 dështoi) — nuk përdoret.");
            }

            File.Move(tmp, Pdf1441Path, overwrite: true);
        }
        finally
        {
            DownloadLock.Release();
        }
    }

    /// <summary>
    /// Highlight rectangles for an ayah on the 1441 page art. Empty when the page analysis
    /// has problems, its marker count differs from the layout, or the ayah is not on the page.
    /// </summary>
    public static IReadOnlyList<SKRect> Ayah1441Highlight(
        Mushaf1441Page img, MushafPageLayout layout, int surah, int ayah)
    {
        // Refuse anything not fully solved — an empty result simply draws no highlight.
        var sequence = layout.Lines.SelectMany(l => l.Words).Where(w => w.IsEnd).Select(w => (w.Surah, w.Ayah)).ToList();
        // Markers map one-to-one onto the layout's end words by position. If the counts differ,
        // every marker index would point to the wrong ayah, so no highlight is given.
        if (img.Problems.Count > 0 || img.Markers.Count != sequence.Count)
        {
            return [];
        }

        // The highlight runs from the marker of the previous ayah in the page's
        // own word order to the marker of this ayah.
        var flow = layout.Lines.SelectMany(l => l.Words)
            .Select(w => (w.Surah, w.Ayah))
            .Distinct()
            .ToList();
        var ayahIndex = flow.IndexOf((surah, ayah));
        if (ayahIndex < 0)
        {
            return [];
        }

        // prevIndex is the marker of the ayah just before this one in the page's flow, or -1 when
        // this ayah is the first on the page, so its highlight starts at the top of the page art.
        // If the previous ayah has no marker on this page, IndexOf also gives -1.
        var prevIndex = ayahIndex == 0 ? -1 : sequence.IndexOf(flow[ayahIndex - 1]);
        var markerIndex = sequence.IndexOf((surah, ayah));
        return Page1441Analysis.Segments(img, prevIndex, markerIndex, startsSurah: ayah == 1, surah);
    }

    /// <summary>
    /// Ayah texts (text_qpc_hafs) of a whole surah keyed by ayah number, cached per surah.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, string>> GetQpcHafsTextAsync(int surah, CancellationToken ct)
    {
        var dir = Path.Combine(CacheRoot, "qpc_hafs_text");
        var cacheFile = Path.Combine(dir, $"surah{surah:D3}.json");
        if (File.Exists(cacheFile))
        {
            var cached = JsonSerializer.Deserialize<Dictionary<int, string>>(await File.ReadAllTextAsync(cacheFile, ct));
            // An empty cached dictionary is treated as a miss and fetched again.
            if (cached is { Count: > 0 })
            {
                return cached;
            }
        }

        var byVerse = new Dictionary<int, string>();
        for (var p = 1; ; p++)
        {
            using var doc = await GetJsonAsync($"verses/by_chapter/{surah}?fields=text_qpc_hafs&per_page=50&page={p}", ct);
            foreach (var v in doc.RootElement.GetProperty("verses").EnumerateArray())
            {
                var key = v.GetProperty("verse_key").GetString() ?? "";
                // The ayah number is the part of the verse key after the colon. A repeated key
                // overwrites the earlier text rather than adding a second entry.
                byVerse[int.Parse(key[(key.IndexOf(':') + 1)..])] = v.GetProperty("text_qpc_hafs").GetString() ?? "";
            }
            if (!HasNextPage(doc))
            {
                break;
            }
        }

        // Any gap or pagination slip must not be cached.
        if (byVerse.Count != QuranMetadata.VerseCount(surah) || byVerse.Values.Any(string.IsNullOrWhiteSpace))
        {
            throw new InvalidOperationException($"Quran.com: teksti arab i sures {surah} erdhi i paplotë ({byVerse.Count} ajete).");
        }

        Directory.CreateDirectory(dir);
        await File.WriteAllTextAsync(cacheFile, JsonSerializer.Serialize(byVerse), ct);
        return byVerse;
    }

    /// <summary>
    /// For each ayah of the surah in <paramref name="from"/>..<paramref name="to"/>: every page
    /// it spans and its word count on that page, in ayah then page order. The per-surah
    /// shares are cached as JSON.
    /// </summary>
    public async Task<IReadOnlyList<(int Ayah, int Page, int Glyphs)>> GetFontAyahPagesAsync(
        int surah, int from, int to, CancellationToken ct)
    {
        var cacheFile = Path.Combine(CacheRoot, LayoutCacheFolder, $"surah{surah:D3}.json");
        List<AyahPageShare>? shares = null;
        if (File.Exists(cacheFile))
        {
            try
            {
                shares = JsonSerializer.Deserialize<List<AyahPageShare>>(await File.ReadAllTextAsync(cacheFile, ct));
            }
            catch (JsonException)
            {
                // A corrupt cache file is rebuilt below.
                shares = null;
            }
        }

        if (shares is null)
        {
            shares = [];
            // The shares are built from the unfiltered word list, so words without code_v2 count
            // here too. These counts can therefore differ from the words in the page layouts.
            for (var p = 1; p < 100; p++)
            {
                using var doc = await GetJsonAsync($"verses/by_chapter/{surah}?{ApiWordFields}&page={p}", ct);
                foreach (var verse in doc.RootElement.GetProperty("verses").EnumerateArray())
                {
                    var n = verse.GetProperty("verse_number").GetInt32();
                    foreach (var group in verse.GetProperty("words").EnumerateArray()
                                 .GroupBy(w => w.GetProperty("v2_page").GetInt32()))
                    {
                        shares.Add(new AyahPageShare(n, group.Key, group.Count()));
                    }
                }

                if (!HasNextPage(doc))
                {
                    break;
                }
            }

            // The cache holds every ayah of the surah, and from/to are applied only on return, so
            // one file serves every range.
            await WriteCacheAsync(cacheFile, JsonSerializer.Serialize(shares, CacheJson), ct);
        }

        return shares
            .Where(s => s.Ayah >= from && s.Ayah <= to)
            .OrderBy(s => s.Ayah)
            .ThenBy(s => s.Page)
            .Select(s => (s.Ayah, s.Page, s.Glyphs))
            .ToList();
    }

    /// <summary>
    /// Layout for one page, built for all 604 pages on first use from Quran.com's
    /// words and ayah-end markers, validated as a whole and cached as JSON.
    /// </summary>
    public async Task<MushafPageLayout> GetPageLayoutAsync(int page, CancellationToken ct)
    {
        if (page is < 1 or > PageCount)
        {
            throw new ArgumentOutOfRangeException(nameof(page));
        }

        var file = Path.Combine(CacheRoot, LayoutCacheFolder, $"page{page:D3}.json");
        // Any missing page file triggers a rebuild of all 604 pages, because a layout is only ever
        // cached after the whole Mushaf passes validation.
        if (!File.Exists(file))
        {
            await BuildAllPageLayoutsAsync(ct);
        }

        var layout = JsonSerializer.Deserialize<MushafPageLayout>(await File.ReadAllTextAsync(file, ct), CacheJson);
        return layout is { Lines.Count: > 0 }
            ? layout
            : throw new InvalidOperationException($"Faqja {page} e Mushafit nuk u gjet te Quran.com.");
    }

    private async Task BuildAllPageLayoutsAsync(CancellationToken ct)
    {
        await LayoutBuildLock.WaitAsync(ct);
        try
        {
            var layoutDir = Path.Combine(CacheRoot, LayoutCacheFolder);
            // Another request may have built the layouts while we waited.
            if (File.Exists(Path.Combine(layoutDir, $"page{PageCount:D3}.json")))
            {
                return;
            }

            var byPage = new Dictionary<int, List<(int Line, MushafWord Word)>>();
            for (var c = 1; c <= 114; c++)
            {
                // The API returns at most 50 verses per request, so up to 99 requests per surah
                // are read. Pagination stops at the first response without a numeric next_page.
                for (var p = 1; p < 100; p++)
                {
                    using var doc = await GetJsonAsync($"verses/by_chapter/{c}?{ApiWordFields}&page={p}", ct);
                    foreach (var verse in doc.RootElement.GetProperty("verses").EnumerateArray())
                    {
                        var n = verse.GetProperty("verse_number").GetInt32();
                        // The previous word's page and line. They are reset for each verse, so a
                        // clamp never carries over from one verse to the next.
                        var primaryPage = 0;
                        var primaryLine = 0;
                        foreach (var w in verse.GetProperty("words").EnumerateArray())
                        {
                            // Words without code_v2 are skipped.
                            var code = w.GetProperty("code_v2").GetString();
                            if (string.IsNullOrEmpty(code))
                            {
                                continue;
                            }

                            var pageNo = w.GetProperty("v2_page").GetInt32();
                            var line = w.GetProperty("line_number").GetInt32();
                            var isEnd = w.GetProperty("char_type_name").GetString() == "end";
                            // The ayah-end marker never sits before the verse's previous word.
                            if (isEnd && (pageNo, line).CompareTo((primaryPage, primaryLine)) < 0)
                            {
                                (pageNo, line) = (primaryPage, primaryLine);
                            }
                            (primaryPage, primaryLine) = (pageNo, line);
                            if (!byPage.TryGetValue(pageNo, out var list))
                            {
                                byPage[pageNo] = list = [];
                            }

                            list.Add((line, new MushafWord(c, n, code, isEnd)));
                        }
                    }

                    if (!HasNextPage(doc))
                    {
                        break;
                    }
                }
            }

            // Every one of the 604 page numbers must have received at least one word. Otherwise
            // BuildLayout would lack pages or get an empty word list.
            if (byPage.Count != PageCount)
            {
                throw new InvalidOperationException($"Mushafi nga Quran.com erdhi i paplotë ({byPage.Count}/{PageCount} faqe).");
            }

            var layouts = byPage.Keys.Order().Select(p => BuildLayout(p, byPage[p])).ToList();

            // The finished layout is validated as a whole BEFORE anything is
            // cached — a drifted layout must never reach the video.
            var problems = ValidateMushaf(layouts);
            if (problems.Count > 0)
            {
                _logger.LogError("Mushaf layout validation failed: {Problems}", string.Join(" | ", problems.Take(20)));
                throw new InvalidOperationException(
                    "Faqet e Mushafit nuk kaluan kontrollin e saktësisë — videoja nuk krijohet. " + string.Join("; ", problems.Take(3)));
            }

            foreach (var layout in layouts)
            {
                await WriteCacheAsync(Path.Combine(layoutDir, $"page{layout.Page:D3}.json"),
                    JsonSerializer.Serialize(layout, CacheJson), ct);
            }
        }
        finally
        {
            LayoutBuildLock.Release();
        }
    }

    private static readonly SemaphoreSlim LayoutBuildLock = new(1, 1);

    /// <summary>
    /// Mushaf data correctness gate: every page has the official number of lines;
    /// every ayah-ending sign exists exactly once per verse and is its last word;
    /// all verses are present in Quranic order; 114 surah headings; 112 basmalas;
    /// every heading is followed by its basmala (except al-Fātiḥa and al-Tawbah)
    /// and the surah's first ayah.
    /// </summary>
    internal static List<string> ValidateMushaf(IReadOnlyList<MushafPageLayout> pages)
    {
        var problems = new List<string>();
        var lines = pages.OrderBy(p => p.Page)
            .SelectMany(p => p.Lines.Select(l => (Page: p.Page, Line: l)))
            .ToList();

        // Pages 1–2 have 8 lines, all others 15.
        foreach (var p in pages)
        {
            // Example: 604 pages give 2 × 8 + 602 × 15 = 9046 lines expected in total.
            var lineCount = p.Page <= 2 ? 8 : 15;
            if (p.Lines.Count != lineCount)
            {
                problems.Add($"faqja {p.Page}: {p.Lines.Count} rreshta");
            }

            foreach (var empty in p.Lines.Where(l => l.Kind == MushafLineKind.Ayah && l.Words.Count == 0))
            {
                problems.Add($"faqja {p.Page}: rreshti {empty.Number} bosh");
            }
        }

        // Ayat: all verses present in Quranic order.
        var words = lines.Where(x => x.Line.Kind == MushafLineKind.Ayah).SelectMany(x => x.Line.Words).ToList();
        var verseOrder = new List<(int Surah, int Ayah)>();
        foreach (var w in words)
        {
            // Consecutive words with the same (surah, ayah) fold into one entry. An ayah that
            // reappears after a different one is listed twice, which breaks the comparison below.
            if (verseOrder.Count == 0 || verseOrder[^1] != (w.Surah, w.Ayah))
            {
                verseOrder.Add((w.Surah, w.Ayah));
            }
        }

        var expected = Enumerable.Range(1, 114).SelectMany(s => Enumerable.Range(1, QuranMetadata.VerseCount(s)).Select(a => (Surah: s, Ayah: a))).ToList();
        if (!verseOrder.SequenceEqual(expected))
        {
            // Report the first divergence.
            var i = 0;
            // i stops at the first mismatch or at the shorter length. Either side past its end is
            // reported as "fundi".
            while (i < Math.Min(verseOrder.Count, expected.Count) && verseOrder[i] == expected[i])
            {
                i++;
            }

            problems.Add($"ajetet: pritej {(i < expected.Count ? $"{expected[i].Surah}:{expected[i].Ayah}" : "fundi")}, u gjet {(i < verseOrder.Count ? $"{verseOrder[i].Surah}:{verseOrder[i].Ayah}" : "fundi")}");
        }

        // Ayah-ending sign: exactly one per verse, the last word of the verse.
        foreach (var group in words.GroupBy(w => (w.Surah, w.Ayah)))
        {
            // group.Last() is the last word in reading order, because GroupBy keeps the source
            // order within each group.
            if (group.Count(w => w.IsEnd) != 1 || !group.Last().IsEnd)
            {
                problems.Add($"{group.Key.Surah}:{group.Key.Ayah}: shenja e ajetit nuk është në fund");
            }
        }

        // 114 surah headings, one per surah, and 112 basmalas as their own layout lines.
        var headers = lines.Where(x => x.Line.Kind == MushafLineKind.SurahHeader).ToList();
        if (headers.Count != 114 || headers.Select(h => h.Line.Surah).Distinct().Count() != 114)
        {
            problems.Add($"{headers.Count} tituj suresh (duhen 114, një për sure)");
        }

        var basmalas = lines.Count(x => x.Line.Kind == MushafLineKind.Basmala);
        if (basmalas != 112)
        {
            problems.Add($"{basmalas} besmele (duhen 112)");
        }

        // A missing basmala or a heading not followed by the surah's first ayah
        // must not validate as a complete Mushaf.
        for (var i = 0; i < lines.Count; i++)
        {
            var (page, line) = lines[i];
            if (line.Kind != MushafLineKind.SurahHeader)
            {
                continue;
            }

            var next = i + 1;
            // For surahs with a basmala the first ayah must come two lines after the heading,
            // otherwise one line after; lines run across page boundaries.
            if (line.Surah is not (1 or 9)) // al-Fātiḥa and al-Tawbah have no besmele
            {
                if (next >= lines.Count || lines[next].Line.Kind != MushafLineKind.Basmala || lines[next].Line.Surah != line.Surah)
                {
                    problems.Add($"faqja {page}: titulli i sures {line.Surah} pa besmelen pas tij");
                }

                next++;
            }

            if (next >= lines.Count || lines[next].Line.Kind != MushafLineKind.Ayah
                || lines[next].Line.Words.Count == 0 || lines[next].Line.Words[0].Surah != line.Surah || lines[next].Line.Words[0].Ayah != 1)
            {
                problems.Add($"faqja {page}: titulli i sures {line.Surah} nuk pasohet nga ajeti {line.Surah}:1");
            }
        }

        return problems;
    }

    /// <summary>Assembles one page from its words in position order: the ayah
    /// lines where words exist, and each run of empty lines filled with a surah
    /// header, a basmala (except for al-Fātiḥa and al-Tawbah) and empty ayah lines.</summary>
    internal static MushafPageLayout BuildLayout(int page, List<(int Line, MushafWord Word)> words)
    {
        // Pages 1–2 have 8 lines, all others 15.
        var count = page <= 2 ? 8 : 15;
        var byLine = words.GroupBy(w => w.Line).ToDictionary(g => g.Key, g => g.Select(x => x.Word).ToList());
        // Takes the larger of the official line count and the highest line number the words use,
        // so a stray word on a line past the official count still gets a slot in the grid; the
        // page validation then reports the wrong line count.
        var count2 = Math.Max(count, byLine.Keys.Max());
        // words must not be empty: words[^1] throws on an empty list. The caller only builds pages
        // that received at least one word, and that word list is in API order, so the last entry
        // holds the page's last surah.
        var lastSurah = words[^1].Word.Surah;

        var grid = new MushafLine[count2];
        foreach (var (number, chapterWords) in byLine)
        {
            grid[number - 1] = new MushafLine(number, MushafLineKind.Ayah, chapterWords[0].Surah, chapterWords);
        }

        for (var i = 1; i <= count2;)
        {
            if (grid[i - 1] is not null)
            {
                i++;
                continue;
            }

            var run = i;
            while (i <= count2 && grid[i - 1] is null)
            {
                i++;
            }

            var end = i - 1;
            // A run is at the bottom only if it reaches the last grid line; every other run has an
            // ayah line after it, so grid[end] (the line right after the run, in zero-based
            // indexing) is never null.
            var ends = end == count2;

            // A run at the bottom of the page belongs to the next surah; any other
            // run belongs to the surah of the line after it.
            var startSurah = ends ? Math.Min(114, lastSurah + 1) : grid[end].Surah;
            var needsBesmele = startSurah is not (1 or 9);

            if (ends)
            {
                // Incoming surah: title first, basmala where a line is left for it.
                grid[run - 1] = new MushafLine(run, MushafLineKind.SurahHeader, startSurah, []);
                var next = run + 1;
                // On a bottom run the title always takes the first empty line; the basmala is
                // placed only if a second line is left, and any lines after that become empty ayah
                // lines of the incoming surah.
                if (needsBesmele && next <= end)
                {
                    grid[next - 1] = new MushafLine(next++, MushafLineKind.Basmala, startSurah, []);
                }

                for (; next <= end; next++)
                {
                    grid[next - 1] = new MushafLine(next, MushafLineKind.Ayah, startSurah, []);
                }
            }
            else
            {
                // The surah starts below the run: basmala at the bottom of the run
                // (a single-line run keeps it only on line 1), title above it.
                var prev = end;
                var titleAfter = run == end;
                // A single-line run in the middle of a page has room only for the title, so the
                // basmala is dropped there; on line 1 the lone line becomes the basmala instead,
                // and the title is taken to sit on the previous page.
                if (needsBesmele && (!titleAfter || run == 1))
                {
                    grid[prev - 1] = new MushafLine(prev--, MushafLineKind.Basmala, startSurah, []);
                }

                // prev has already moved up one line if a basmala was placed, so the title goes
                // directly above it, or on the run's last line when there is no basmala.
                if (prev >= run)
                {
                    grid[prev - 1] = new MushafLine(prev--, MushafLineKind.SurahHeader, startSurah, []);
                }

                for (; prev >= run; prev--)
                {
                    grid[prev - 1] = new MushafLine(prev, MushafLineKind.Ayah, startSurah, []);
                }
            }
        }

        return new MushafPageLayout(page, grid);
    }

    // ===== assets =====

    /// <summary>Local path of the page font for the style, downloaded on first use.</summary>
    private async Task<string> GetPageFontPathAsync(int page, string style, CancellationToken ct)
    {
        // Tajweed and Plain1441 share the same files and folder. Every other style, including an
        // unknown one, falls back to the V2 faces.
        var (folder, url) = style.ToLowerInvariant() switch
        {
            "tajweed" => ("qcf_v4", $"{FontCdn}v4/colrv1/ttf/p{page}.ttf"),
            "plain1441" => ("qcf_v4", $"{FontCdn}v4/colrv1/ttf/p{page}.ttf"),
            _ => ("qcf_v2", $"{FontCdn}v2/ttf/p{page}.ttf"),                // plain V2
        };

        var dir = Path.Combine(CacheRoot, folder);
        var path = Path.Combine(dir, $"p{page}.ttf");
        if (File.Exists(path) && new FileInfo(path).Length > 0)
        {
            return path;
        }

        await DownloadLock.WaitAsync(ct);
        try
        {
            if (File.Exists(path) && new FileInfo(path).Length > 0)
            {
                return path;
            }

            Directory.CreateDirectory(dir);
            await DownloadToAsync(url, path, ct);
            return path;
        }
        finally
        {
            DownloadLock.Release();
        }
    }

    private async Task<string> GetSurahNamesFontPathAsync(CancellationToken ct)
    {
        var path = Path.Combine(CacheRoot, "qcf_v2", "sura_names.ttf");
        if (File.Exists(path) && new FileInfo(path).Length > 0)
        {
            return path;
        }

        await DownloadLock.WaitAsync(ct);
        try
        {
            if (File.Exists(path) && new FileInfo(path).Length > 0)
            {
                return path;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Removing "hafs/" from the font CDN base gives the shared fonts folder that holds the
            // surah-names font.
            await DownloadToAsync(FontCdn.Replace("hafs/", "") + "surah-names/v1/sura_names.ttf", path, ct);
            return path;
        }
        finally
        {
            DownloadLock.Release();
        }
    }

    // ===== helpers =====

    private async Task<JsonDocument> GetJsonAsync(string relative, CancellationToken ct)
    {
        using var response = await _http.GetAsync(QuranApi + relative, ct);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"Quran.com nuk u përgjigj ({(int)response.StatusCode}) për {relative}.");
        }

        await using var stream = await response.Content.ReadAsStreamAsync(ct);
        return await JsonDocument.ParseAsync(stream, cancellationToken: ct);
    }

    private static bool HasNextPage(JsonDocument doc)
    {
        return doc.RootElement.TryGetProperty("pagination", out var pagination)
               && pagination.TryGetProperty("next_page", out var next)
               && next.ValueKind == JsonValueKind.Number;
    }

    private async Task WriteCacheAsync(string path, string json, CancellationToken ct)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // A unique temporary name per write lets concurrent writers of the same path avoid
        // clobbering each other's temporary file; the last move wins.
        var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await File.WriteAllTextAsync(tmp, json, ct);
        File.Move(tmp, path, overwrite: true);
        _logger.LogDebug("Mushaf cache written: {Path}", path);
    }

    /// <summary>Word count of one ayah on one page.</summary>
    private sealed record AyahPageShare(int Ayah, int Page, int Glyphs);
}
