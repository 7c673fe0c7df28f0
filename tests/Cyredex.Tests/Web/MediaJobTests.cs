/*
 * Drives the media jobs over HTTP on two hosts: the desktop host, whose client acts as the
 * organisation's owner, and the server host with a creator account. Tests post forms carrying the
 * token that Token scrapes and read the new row's id from the redirect with IdFrom. WaitAsync then
 * reloads the row until its job leaves Pending, Queued and Processing. Rendered files are found
 * under wwwroot through WebPath: FFProbe checks the video's size and duration, and SkiaSharp
 * checks image bounds. Other tests cover validation messages, per-user limits and the Pexels
 * download checks.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Cyredex.Application.DTOs;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Desktop;
using FFMpegCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace Cyredex.Tests.Web;

/// <summary>The media jobs run through the app against the stand-in services, then the rules they rest on.</summary>
[Collection("web")]
public class MediaJobTests(DesktopAppFactory desktop, ServerAppFactory server)
{
    [Fact]
    public async Task Quick_generate_renders_an_mp4_as_long_as_the_stand_in_recitation()
    {
        var client = await desktop.StartedClientAsync();
        var (page, backgroundId) = await CreatePageAsync(client);
        // Quick generation is on, so the post redirects straight to a status URL whose last
        // segment is the new id.
        var id = IdFrom(await client.PostAsync("/Video/Create", QuickForm(page, backgroundId, 112, 1, 4)));
        // The stand-in recites each word as 0.6 s of tone and pause, and adds 0.3 s to each ayah.
        var verses = await Task.WhenAll(Enumerable.Range(1, 4).Select(a => client.GetFromJsonAsync<JsonElement>($"/api/verses/112/{a}")));
        // Each ayah counts words × 0.6 + 0.3 seconds, so an ayah of 4 words gives 2.7 s. The sum
        // over the four ayahs is compared with the mp4's length to within 0.3 s.
        var expected = verses.Sum(v => v.GetProperty("arabic").GetString()!.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length * 0.6 + 0.3);
        var request = await WaitAsync(db => db.VideoRequests.SingleAsync(v => v.Id == id), v => v.Status);
        // Pairing Completed with a null ErrorMessage rules out a job that finished but recorded an
        // error.
        Assert.Equal((VideoStatus.Completed, null), (request.Status, request.ErrorMessage));
        var info = await FFProbe.AnalyseAsync(WebPath(request.OutputFilePath!));
        // The video frame must be 720 wide and 1280 high, a portrait frame.
        Assert.Equal((720, 1280), (info.PrimaryVideoStream!.Width, info.PrimaryVideoStream.Height));
        Assert.Equal(expected, info.Duration.TotalSeconds, 0.3);
    }

    [Fact]
    public async Task Text_card_post_is_rendered_to_an_image_of_its_aspect()
    {
        var client = await desktop.StartedClientAsync();
        // The Create page is fetched only for its token. The Square1x1 aspect must give a
        // 1080×1080 image.
        var id = IdFrom(await client.PostAsync("/Post/Create", Form(await client.GetStringAsync("/Post/Create"),
            ("Kind", "TextCard"), ("BodyText", "Durimi është dritë."), ("Aspect", "Square1x1"), ("OutputKind", "Photo"))));
        var saved = await WaitAsync(db => db.TextPosts.SingleAsync(p => p.Id == id), p => p.Status);
        Assert.Equal(VideoStatus.Completed, saved.Status);
        // DecodeBounds reads only the image header, so the size is checked without decoding the
        // pixels.
        Assert.Equal(new SKSizeI(1080, 1080), SKBitmap.DecodeBounds(WebPath(saved.OutputFilePath!)).Size);
    }

    [Fact]
    public async Task Pexels_search_lists_the_stand_in_catalogue_and_a_download_joins_the_library()
    {
        var client = await desktop.StartedClientAsync();
        Assert.Contains("\"author\":\"Stand-in Sea\"", await client.GetStringAsync("/Backgrounds/SearchApi?query=sea&type=videos"));
        var photo = (await client.GetFromJsonAsync<JsonElement>("/Backgrounds/SearchApi?query=mountain&type=photos"))
            .GetProperty("items").EnumerateArray().Single();
        var photoId = photo.GetProperty("id").GetInt32();
        // This is the file the download must write, named after the photo id. It is deleted first
        // so a file left by another run cannot pass the checks below.
        var file = WebPath($"backgrounds/bg_pexels_photo_{photoId}.jpg");
        File.Delete(file);
        try
        {
            var download = await client.PostAsync("/Backgrounds/DownloadPhoto", Form(await client.GetStringAsync("/Backgrounds/Browse"),
                ("photoId", photoId.ToString()), ("photoUrl", photo.GetProperty("url").GetString()!),
                ("authorName", photo.GetProperty("author").GetString()!), ("query", "mountain")));
            Assert.Equal(HttpStatusCode.OK, download.StatusCode);
            using var scope = desktop.Services.CreateScope();
            // An active row tied to an organisation is what places the photo in that
            // organisation's library.
            Assert.True(await scope.ServiceProvider.GetRequiredService<AppDbContext>().BackgroundAssets
                .AnyAsync(b => b.FileName == Path.GetFileName(file) && b.IsActive && b.OrganizationId != null));
            Assert.Equal(new SKSizeI(1080, 1920), SKBitmap.DecodeBounds(file).Size);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task Mobile_pexels_downloads_fetch_the_id_from_pexels_and_never_the_posted_url()
    {
        await server.EnsureCreatorAsync();
        var client = server.CreateClient();
        var login = await client.PostAsJsonAsync("/api/auth/login", new { email = ServerAppFactory.Email, password = ServerAppFactory.Password });
        // The access token from the login reply becomes the bearer header for both mobile posts
        // below.
        client.DefaultRequestHeaders.Authorization = new("Bearer", (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString());
        // The server has no Pexels key, so Pexels knows no id; the posted link is another item's.
        var url = desktop.StandIns.BaseUrl + "/pexels/media/video/1.mp4";

        var video = await client.PostAsJsonAsync("/api/mobile/catalog/pexels/download", new { videoId = 424242, videoUrl = url, authorName = "A", query = "sea" });
        var photo = await client.PostAsJsonAsync("/api/mobile/catalog/pexels/download-photo", new { photoId = 424242, photoUrl = url, authorName = "A", query = "sea" });

        // Compared as one tuple, so a failure shows both codes. Each post must be refused with 400
        // and must not fall back to the posted URL.
        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.BadRequest), (video.StatusCode, photo.StatusCode));
    }

    [Fact]
    public async Task Overlay_preview_returns_a_frame_sized_png_and_refuses_blank_arabic()
    {
        var client = await desktop.StartedClientAsync();
        var body = new
        {
            arabicText = "مَلِكِ ٱلنَّاسِ", albanianText = "Sunduesi i njerëzve,", ayahNumber = 2, surahNumber = 114, fontFamily = "Poppins",
            arabicFontFamily = "UthmanicHafs", arabicTextSizePreset = "Large", albanianTextSizePreset = "Medium", videoStylePreset = "EmeraldGold",
            arabicFontColor = "#FFD700", fontColor = "#FFFFFF", textBackdrop = "Dark", referenceStyle = "Gold", textPositionY = 0.5f,
        };
        var png = await client.PostAsJsonAsync("/api/preview/overlay", body);
        Assert.Equal("image/png", png.Content.Headers.ContentType?.MediaType);
        Assert.Equal(new SKSizeI(1080, 1920), SKBitmap.DecodeBounds(await png.Content.ReadAsByteArrayAsync()).Size);
        // with copies the anonymous body and changes only arabicText, so a whitespace-only Arabic
        // text is the single difference behind the 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/preview/overlay", body with { arabicText = " " })).StatusCode);
    }

    // Only the organisation's owner (an org super admin) and the Admin role skip the per-user limits.
    [Fact]
    public async Task Owner_generates_past_three_open_reviews_while_a_creator_is_refused()
    {
        // Marks the start so the finally block can delete every server request made since,
        // whichever posts were saved.
        var started = DateTime.UtcNow;
        var owner = await desktop.StartedClientAsync();
        var (page, backgroundId) = await CreatePageAsync(owner);
        // Three posts without quick generation leave three videos open for review, the count at
        // which the creator below is refused.
        for (var i = 0; i < 3; i++)
            await owner.PostAsync("/Video/Create", QuickForm(page, backgroundId, 112, 1, 2, quick: false));
        Assert.StartsWith("/Video/Status/", (await owner.PostAsync("/Video/Create", QuickForm(page, backgroundId, 112, 1, 1))).Headers.Location?.OriginalString);

        var creator = await server.SignedInClientAsync();
        (page, backgroundId) = await CreatePageAsync(creator, onServer: true);
        try
        {
            for (var i = 0; i < 3; i++)
                await creator.PostAsync("/Video/Create", QuickForm(page, backgroundId, 112, 1, 2, quick: false));
            var refused = await creator.PostAsync("/Video/Create", QuickForm(page, backgroundId, 112, 1, 1));
            // The refusal redirects to My Videos instead of a status page, and its message shows
            // on the page it redirects to.
            Assert.Equal("/Video/MyVideos", refused.Headers.Location?.OriginalString);
            Assert.Contains("Ke 3 video aktive në radhë.", WebUtility.HtmlDecode(await creator.GetStringAsync("/Video/MyVideos")));
        }
        finally
        {
            using var scope = server.Services.CreateScope();
            // ExecuteDeleteAsync deletes in one SQL statement without loading the rows.
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().VideoRequests.Where(v => v.CreatedAt >= started).ExecuteDeleteAsync();
        }
    }

    [Fact]
    public async Task Creator_is_refused_at_the_hourly_limit()
    {
        var client = await server.SignedInClientAsync();
        var (page, backgroundId) = await CreatePageAsync(client, onServer: true);
        using var scope = server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // SingleAsync fails unless exactly one user has the creator's email.
        var userId = await db.Users.Where(u => u.Email == ServerAppFactory.Email).Select(u => u.Id).SingleAsync();
        // Ten completed requests created now fill the hourly window, so the post below would be
        // the eleventh.
        var seeded = Enumerable.Range(0, 10).Select(_ => new VideoRequest
        {
            SurahNumber = 112, AyahNumber = 1, BackgroundAssetId = backgroundId, UserId = userId, Status = VideoStatus.Completed,
            CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
        }).ToList();
        db.VideoRequests.AddRange(seeded);
        await db.SaveChangesAsync();
        try
        {
            var post = await client.PostAsync("/Video/Create", QuickForm(page, backgroundId, 112, 1, 4));
            Assert.Equal("/Video/MyVideos", post.Headers.Location?.OriginalString);
            Assert.Contains("Ke arritur limitin prej 10 video/orë.", WebUtility.HtmlDecode(await client.GetStringAsync("/Video/MyVideos")));
        }
        finally
        {
            // The same context still tracks the seeded rows, so RemoveRange deletes them by key.
            db.VideoRequests.RemoveRange(seeded);
            await db.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Each case breaks one rule. Surah 115 is past 114, the end ayah 2 comes before the start ayah
    /// 3, and ayahs 1 to 21 are 21, one more than the 20 allowed.
    /// </summary>
    [Theory]
    [InlineData(115, 1, null, "Numri i sures duhet të jetë mes 1 dhe 114.")]
    [InlineData(112, 3, 2, "Ajeti i fundit nuk mund të jetë më i vogël se ajeti i parë.")]
    [InlineData(2, 1, 21, "Maksimumi i lejuar është 20 ajete në një video.")]
    public async Task Create_shows_the_form_again_for_a_range_outside_the_rules(int surah, int from, int? to, string message)
    {
        var client = await desktop.StartedClientAsync();
        var (page, backgroundId) = await CreatePageAsync(client);
        var post = await client.PostAsync("/Video/Create", QuickForm(page, backgroundId, surah, from, to));
        // A 200 carrying the message means the form was shown again instead of redirecting.
        Assert.Equal(HttpStatusCode.OK, post.StatusCode);
        Assert.Contains(message, WebUtility.HtmlDecode(await post.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task Review_chunks_are_saved_normalised_and_their_render_clears_only_its_own_temp_files()
    {
        var client = await desktop.StartedClientAsync();
        var (page, backgroundId) = await CreatePageAsync(client);
        var id = IdFrom(await client.PostAsync("/Video/Create", QuickForm(page, backgroundId, 112, 1, 2, quick: false)));
        // The chunks are out of order, padded with spaces, have a negative start, an over-precise
        // start and a very short duration, and include a blank chunk. The expected list below has
        // them sorted by ayah and trimmed, with -0.4 clamped to 0, 2.71234 rounded to 2.712, 0.05
        // raised to 0.2 and the blank chunk dropped.
        ReviewChunk[] chunks = [new(2, " ٱللَّهُ ٱلصَّمَدُ ", "Allahu", 2.71234, 0.05), new(1, "قُلْ هُوَ", "Thuaj", -0.4, 2.5), new(1, " ", "", 1, 1)];
        // SaveDraft receives JSON, so the token travels as the X-CSRF-TOKEN header, which stays
        // set on the client for the rest of the test.
        client.DefaultRequestHeaders.Add("X-CSRF-TOKEN", Token(page));
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"/Video/SaveDraft/{id}", new { chunksJson = JsonSerializer.Serialize(chunks) })).StatusCode);

        // Another request's overlay for ayah {id} carries "_{id}_" in its name too.
        var (own, other) = (WebPath($"temp/overlay_{id}_1_phrase1.png"), WebPath($"temp/overlay_{id + 1000}_{id}_phrase1.png"));
        Directory.CreateDirectory(Path.GetDirectoryName(own)!);
        foreach (var file in new[] { own, other }) File.WriteAllBytes(file, []);
        // ReEnqueue renders the saved draft; its form needs only the token.
        await client.PostAsync($"/Video/ReEnqueue/{id}", Form(page));
        var request = await WaitAsync(db => db.VideoRequests.SingleAsync(v => v.Id == id), v => v.Status);
        Assert.Equal(new List<ReviewChunk> { new(1, "قُلْ هُوَ", "Thuaj", 0, 2.5), new(2, "ٱللَّهُ ٱلصَّمَدُ", "Allahu", 2.712, 0.2) },
            JsonSerializer.Deserialize<List<ReviewChunk>>(request.ReviewChunksJson!));
        Assert.Equal((VideoStatus.Completed, null), (request.Status, request.ErrorMessage));
        // The file may be removed after the status turns Completed, so the check waits up to 20 ×
        // 100 ms for it to go.
        for (var i = 0; File.Exists(own) && i < 20; i++) await Task.Delay(100);
        Assert.Equal((false, true), (File.Exists(own), File.Exists(other)));
        File.Delete(other);
    }

    /// <summary>
    /// Takes the last match ([^1]), since a page may hold more than one form with a token field.
    /// </summary>
    private static string Token(string page) =>
        Regex.Matches(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"")[^1].Groups[1].Value;

    /// <summary>
    /// The id is the last path segment of the redirect, so /Video/Status/42 gives 42. A missing
    /// Location throws.
    /// </summary>
    private static int IdFrom(HttpResponseMessage post) => int.Parse(post.Headers.Location!.OriginalString.Split('/')[^1]);

    /// <summary>
    /// The token is appended last. A field already named __RequestVerificationToken would make
    /// ToDictionary throw on the duplicate key.
    /// </summary>
    private static FormUrlEncodedContent Form(string page, params (string, string)[] fields) =>
        new(fields.Append(("__RequestVerificationToken", Token(page))).ToDictionary(f => f.Item1, f => f.Item2));

    /// <summary>
    /// Sends the EveryAyah audio source with the Husary reciter and the sq.mehdiu edition. A null
    /// end ayah is sent as an empty field.
    /// </summary>
    private static FormUrlEncodedContent QuickForm(string page, int backgroundId, int surah, int from, int? to, bool quick = true) => Form(page,
        ("BackgroundAssetId", backgroundId.ToString()), ("ContentType", "Quran"), ("AudioSource", "EveryAyah"), ("SurahNumber", surah.ToString()),
        ("AyahNumber", from.ToString()), ("AyahNumberEnd", to?.ToString() ?? ""), ("ReciterId", ((int)ReciterId.Husary).ToString()),
        ("AlbanianEdition", "sq.mehdiu"), ("QuickGenerate", quick.ToString()));

    /// <summary>
    /// TrimStart matters here. Path.Combine drops the web root when the second part is rooted, so
    /// /generated/x.mp4 would otherwise point at the file system root.
    /// </summary>
    private string WebPath(string path) => Path.Combine(desktop.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, path.TrimStart('/'));

    /// <summary>
    /// The Create page, which seeds the built-in backgrounds, and one of them (the organisation's own
    /// on the desktop, a shared one on the server).
    /// </summary>
    private async Task<(string Page, int BackgroundId)> CreatePageAsync(HttpClient client, bool onServer = false)
    {
        var page = await client.GetStringAsync("/Video/Create");
        using var scope = onServer ? server.Services.CreateScope() : desktop.Services.CreateScope();
        // On the desktop only a row tied to an organisation qualifies; on the server any row with
        // that file name does.
        return (page, (await scope.ServiceProvider.GetRequiredService<AppDbContext>().BackgroundAssets
            .FirstAsync(b => b.FileName == "bg_night_blue.mp4" && (onServer || b.OrganizationId != null))).Id);
    }

    /// <summary>Reloads the row until its job has left the waiting states, for up to two minutes.</summary>
    private async Task<T> WaitAsync<T>(Func<AppDbContext, Task<T>> load, Func<T, VideoStatus> status)
    {
        // A 500 ms wait between reloads and a stop at i == 240 give the two-minute bound. A row
        // still waiting is returned anyway, and the caller's status assertion then fails.
        for (var i = 0; ; i++, await Task.Delay(500))
        {
            // A new scope on each pass gives a fresh context, so the status is reread from the
            // database.
            using var scope = desktop.Services.CreateScope();
            var item = await load(scope.ServiceProvider.GetRequiredService<AppDbContext>());
            if (status(item) is not (VideoStatus.Pending or VideoStatus.Queued or VideoStatus.Processing) || i == 240) return item;
        }
    }
}
