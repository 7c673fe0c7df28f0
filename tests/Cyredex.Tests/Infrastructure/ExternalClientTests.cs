/*
 * Exercises the Pexels, Quran.com and EveryAyah HTTP clients by building each on an HttpClient
 * whose handler is StubHandler. StubHandler records every outgoing request and answers with
 * whatever the test's delegate returns. Each test checks two things: the exact URL the client
 * built, and how the client mapped the canned JSON or bytes into its result. The EveryAyah tests
 * also pass a per-instance temporary directory as the content root, so downloaded audio lands on
 * disk and can be read back. Dispose deletes that directory after each test, because xUnit creates
 * a new class instance for every test.
 */
using System.Net;
using System.Text;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.External;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;

namespace Cyredex.Tests.Infrastructure;

/// <summary>
/// The outside-service clients against a local handler that records requests and answers with
/// canned upstream payloads.
/// </summary>
public class ExternalClientTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a new temporary directory. It is used as EveryAyahClient's content
    /// root, so the audio cache is written below it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("external-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public async Task Pexels_SearchVideos_CallsVideosEndpoint_AndMapsSnakeCase()
    {
        // The delegate ignores the request and always returns this snake_case JSON. The file's
        // null width and height check nullable mapping. The user id 9000000001 is above
        // int.MaxValue (2147483647), which checks that the id is held as a long.
        var handler = new StubHandler(_ => Json("""
            {"page":2,"per_page":15,"total_results":42,"next_page":"https://api.pexels.com/videos/search?page=3",
             "videos":[{"id":7,"width":1920,"height":1080,"duration":12,"image":"https://img/7.jpg",
               "user":{"id":9000000001,"name":"Ana"},
               "video_files":[{"id":70,"quality":"hd","file_type":"video/mp4","width":null,"height":null,"link":"https://v/70.mp4"}]}]}
            """));
        // The base address ends in v1/, yet the expected URL is /videos/search, so video search is
        // addressed outside the v1 path.
        var client = new PexelsClient(new HttpClient(handler) { BaseAddress = new Uri("https://api.pexels.com/v1/") },
            NullLogger<PexelsClient>.Instance);

        // The positional arguments become page=2, per_page=15, min_duration=5 and max_duration=20
        // in the expected query. The space in "sea waves" is encoded as %20.
        var result = await client.SearchVideosAsync("sea waves", 2, 15, 5, 20, CancellationToken.None);

        Assert.Equal("https://api.pexels.com/videos/search?query=sea%20waves&page=2&per_page=15&min_duration=5&max_duration=20",
            handler.Requests.Single().RequestUri!.AbsoluteUri);
        Assert.NotNull(result);
        // Tuple equality compares the three paging fields in one assertion.
        Assert.Equal((42, 2, 15), (result.TotalResults, result.Page, result.PerPage));
        Assert.NotNull(result.NextPage);
        var video = Assert.Single(result.Videos);
        Assert.Equal((7, 12, "https://img/7.jpg", 9000000001L, "Ana"), (video.Id, video.Duration, video.Image, video.User.Id, video.User.Name));
        var file = Assert.Single(video.VideoFiles);
        // The JSON null width must come through as a null int?, not as 0.
        Assert.Equal(("hd", "video/mp4", (int?)null, "https://v/70.mp4"), (file.Quality, file.FileType, file.Width, file.Link));
    }

    [Fact]
    public async Task Pexels_GetPhotoById_ReturnsNullOnNotFound()
    {
        // Every request is answered with 404 and an empty body.
        var handler = new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.NotFound));
        var client = new PexelsClient(new HttpClient(handler) { BaseAddress = new Uri("https://api.pexels.com/v1/") },
            NullLogger<PexelsClient>.Instance);

        // A 404 yields null rather than an exception, and the photo URL is resolved under the v1/
        // base.
        Assert.Null(await client.GetPhotoByIdAsync(5, CancellationToken.None));
        Assert.Equal("https://api.pexels.com/v1/photos/5", handler.Requests.Single().RequestUri!.AbsoluteUri);
    }

    [Fact]
    public async Task PexelsKeyHandler_SendsTheKeyCurrentlyInConfiguration()
    {
        // The in-memory configuration is writable, so the test can change the key between
        // requests.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ExternalApis:Pexels:ApiKey"] = "old-key" })
            .Build();
        var stub = new StubHandler(_ => Json("{}"));
        // PexelsKeyHandler wraps StubHandler as its inner handler, so the requests StubHandler
        // records carry whatever headers the key handler added.
        var http = new HttpClient(new PexelsKeyHandler(configuration) { InnerHandler = stub });

        await http.GetAsync("https://api.pexels.com/v1/photos/1");
        // The second request carries the new value only if the handler reads configuration on each
        // send rather than once at construction.
        configuration["ExternalApis:Pexels:ApiKey"] = "new-key";
        await http.GetAsync("https://api.pexels.com/v1/photos/1");

        // The Authorization header holds the bare key, with no scheme in front of it.
        Assert.Equal(["old-key", "new-key"], stub.Requests.Select(r => r.Headers.GetValues("Authorization").Single()));
    }

    [Fact]
    public async Task QuranCom_GetSurah_ReadsEveryPage_AndDropsFootnoteMarkers()
    {
        // Page 1 is recognised by "page=1&" in the query; the trailing & keeps page=10 and similar
        // from matching. Both pages report total_pages 2, so the client should stop after the
        // second request.
        var handler = new StubHandler(req => req.RequestUri!.Query.Contains("page=1&")
            ? Json("""{"verses":[{"verse_key":"2:1","text_uthmani":"الٓمٓ","translations":[{"resource_id":88,"text":"Elif Lam Mim<sup foot_note=1>1</sup>"}]}],"pagination":{"total_pages":2,"total_records":2}}""")
            : Json("""{"verses":[{"verse_key":"2:2","text_uthmani":"ذَٰلِكَ","translations":[{"resource_id":88,"text":"Ky libër"}]}],"pagination":{"total_pages":2,"total_records":2}}"""));
        var client = new QuranComVerseClient(new HttpClient(handler) { BaseAddress = new Uri("https://api.quran.com/api/v4/") },
            NullLogger<QuranComVerseClient>.Instance);

        // EditionToId turns the edition code into the numeric resource id that appears as
        // translations=88 in the URL.
        var verses = await client.GetSurahAsync(2, QuranComVerseClient.EditionToId["sq.nahi"], CancellationToken.None);

        // The first request asks for Uthmani text, 50 verses per page, page 1, and the chosen
        // translation.
        Assert.Equal("https://api.quran.com/api/v4/verses/by_chapter/2?fields=text_uthmani&per_page=50&page=1&translations=88",
            handler.Requests[0].RequestUri!.AbsoluteUri);
        // Exactly two requests show the client follows pagination to total_pages and no further.
        Assert.Equal(2, handler.Requests.Count);
        // Verse keys 2:1 and 2:2 give ayah numbers 1 and 2, with verses kept in page order across
        // both requests.
        Assert.Equal([1, 2], verses.Select(v => v.AyahNumber));
        Assert.Equal("الٓمٓ", verses[0].TextUthmani);
        // The <sup foot_note=…>…</sup> marker and its digit are removed entirely, leaving "Elif
        // Lam Mim" with no trailing text.
        Assert.Equal(["Elif Lam Mim", "Ky libër"], verses.Select(v => v.Translations.Single().Text));
    }

    [Fact]
    public async Task EveryAyah_DownloadsFromReciterFolder_ThenServesTheCachedFile()
    {
        // The bytes only need to come back unchanged from the cached file, so their content does
        // not matter.
        var mp3 = new byte[] { 0x49, 0x44, 0x33, 1, 2, 3 };
        var handler = new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(mp3) });
        var client = EveryAyah(handler);

        var first = await client.GetAudioPathAsync(ReciterId.Alafasy, 2, 5);
        // The second identical call must be answered from disk.
        var second = await client.GetAudioPathAsync(ReciterId.Alafasy, 2, 5);

        // There is a single request, and the file name is the surah and ayah each zero-padded to
        // three digits: 2 and 5 give 002005.
        Assert.Equal("https://everyayah.test/data/Alafasy_128kbps/002005.mp3", handler.Requests.Single().RequestUri!.AbsoluteUri);
        Assert.Equal(Path.Combine(_dir, "wwwroot", "audio-cache", "Alafasy_128kbps", "002005.mp3"), first);
        Assert.Equal(first, second);
        Assert.Equal(mp3, await File.ReadAllBytesAsync(first!));
    }

    [Fact]
    public async Task EveryAyah_ReciterWithoutFolder_ReturnsNullWithoutRequest()
    {
        // If the handler is ever reached, the test fails.
        var handler = new StubHandler(_ => throw new InvalidOperationException("no request expected"));

        // ReciterId.None has no folder, so the client returns null before building any request.
        Assert.Null(await EveryAyah(handler).GetAudioPathAsync(ReciterId.None, 1, 1));
        Assert.Empty(handler.Requests);
    }

    /// <summary>
    /// Points the client at a test base address and uses this instance's temporary directory as the
    /// content root.
    /// </summary>
    private EveryAyahClient EveryAyah(StubHandler handler) =>
        new(new HttpClient(handler) { BaseAddress = new Uri("https://everyayah.test/data/") },
            new HostingEnvironment { ContentRootPath = _dir },
            NullLogger<EveryAyahClient>.Instance);

    /// <summary>
    /// Returns a 200 response with a UTF-8 JSON body.
    /// </summary>
    private static HttpResponseMessage Json(string body) =>
        new(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    /// <summary>
    /// This is the terminal handler in every client here. Nothing goes over the network; each
    /// response comes from the delegate, synchronously.
    /// </summary>
    private sealed class StubHandler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
    {
        /// <summary>
        /// Requests are kept in send order, so tests can index the first request or count them all.
        /// </summary>
        public List<HttpRequestMessage> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests.Add(request);
            return Task.FromResult(respond(request));
        }
    }
}
