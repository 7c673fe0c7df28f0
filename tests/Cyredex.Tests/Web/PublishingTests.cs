/*
 * Runs both publishing flows end to end against a completed video made with ffmpeg. Each flow
 * connects an account through the app's redirect-based sign-in, with a test HttpClient acting as
 * the browser. It then checks that the token is stored encrypted, publishes the video and verifies
 * the result, and finally disconnects and checks that the credential row is gone.
 * FinishedVideoAsync creates the file and the Completed request. ConsentAsync walks the connect,
 * consent and callback redirects, and FormAsync and Token scrape a fresh anti-forgery token from
 * the video status page before each post.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Desktop;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

/// <summary>A finished video published through the stand-in's Google sign-in and YouTube, and Instagram Login and Graph.</summary>
[Collection("web")]
public class PublishingTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task YouTube_connect_stores_the_protected_refresh_token_and_upload_sends_the_file()
    {
        var client = await desktop.StartedClientAsync();
        var (id, file) = await FinishedVideoAsync("yt");
        // YouTubeController reads the file under the working directory's wwwroot (the launcher starts the app in its folder).
        var copy = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "generated", Path.GetFileName(file));
        // The copy's folder may not exist on a clean working directory; File.Copy overwrites any
        // copy left by an earlier run.
        Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
        File.Copy(file, copy, true);

        // Replacing the callback's code with "forged" makes the code exchange fail, and the test
        // expects the no-refresh-token message; only then does it run the real consent.
        Assert.Contains("Nuk u mor refresh token nga Google", await ConsentAsync(client, $"/YouTube/Connect?returnVideoId={id}", "forged"));
        Assert.Contains("YouTube u lidh me sukses: Cyredex Stand-in", await ConsentAsync(client, $"/YouTube/Connect?returnVideoId={id}"));
        using (var scope = desktop.Services.CreateScope())
        {
            // SingleAsync expects exactly one stored credential after the successful connect.
            var stored = (await scope.ServiceProvider.GetRequiredService<AppDbContext>().YouTubeCredentials.SingleAsync()).EncryptedRefreshToken;
            // The protector purpose must match the one the app protects with, or Unprotect throws
            // instead of returning the token.
            var protector = scope.ServiceProvider.GetRequiredService<IDataProtectionProvider>().CreateProtector("YouTube.RefreshToken.v1");
            // A readable value starting with "1//" proves the stored column holds a protected
            // refresh token rather than the plain value.
            Assert.StartsWith("1//", protector.Unprotect(stored));
        }

        var upload = new HttpRequestMessage(HttpMethod.Post, "/YouTube/Upload") { Content = await FormAsync(client, id) };
        // With this header the upload endpoint is expected to answer with JSON, which is parsed
        // and checked for success and a video id.
        upload.Headers.Add("X-Requested-With", "XMLHttpRequest");
        var answer = JsonDocument.Parse(await (await client.SendAsync(upload)).Content.ReadAsStringAsync()).RootElement;
        // The whole JSON answer is the failure message, so a failed upload shows the server's
        // reason.
        Assert.True(answer.GetProperty("success").GetBoolean(), answer.ToString());
        var videoId = answer.GetProperty("videoId").GetString()!;
        // The uploaded bytes are expected under the temp folder, in a file named after the
        // returned video id.
        var received = Path.Combine(Path.GetTempPath(), "cyredex-stubs", "youtube", videoId + ".mp4");
        // A byte-for-byte comparison proves that the whole file reached the upload endpoint
        // unchanged.
        Assert.Equal(await File.ReadAllBytesAsync(file), await File.ReadAllBytesAsync(received));
        // The page links the video only once its id is stored.
        Assert.Contains($"youtube.com/watch?v={videoId}", await PageAsync(client, $"/Video/Status/{id}"));

        // A disconnect needs a fresh token too, so FormAsync scrapes the status page again.
        await client.PostAsync("/YouTube/Disconnect", await FormAsync(client, id));
        using var check = desktop.Services.CreateScope();
        Assert.False(await check.ServiceProvider.GetRequiredService<AppDbContext>().YouTubeCredentials.AnyAsync());
    }

    [Fact]
    public async Task Instagram_connect_stores_the_protected_long_lived_token_and_the_reel_is_fetched_from_the_app()
    {
        var client = await desktop.StartedClientAsync();
        var (id, file) = await FinishedVideoAsync("ig");

        // As with YouTube, a forged code must produce the failed-exchange message on the landing
        // page.
        Assert.Contains("Instagram: shkëmbimi i kodit dështoi", await ConsentAsync(client, $"/Instagram/Connect?returnVideoId={id}", "forged"));
        // The manual connect form takes a pasted access token; a token the service never issued
        // must be rejected.
        var manual = await client.PostAsync("/Instagram/ConnectManual", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = Token(await client.GetStringAsync($"/Instagram/ConnectManual?returnVideoId={id}")),
            ["accessToken"] = "IGAAnot-issued-by-instagram",
        }));
        // The response body is HTML-decoded because the message contains non-ASCII letters that
        // the page may encode as entities.
        Assert.Contains("Token i pavlefshëm ose i skaduar", WebUtility.HtmlDecode(await manual.Content.ReadAsStringAsync()));

        // The real consent must connect and report the account handle on the landing page.
        Assert.Contains("Instagram u lidh me sukses: @cyredex.standin", await ConsentAsync(client, $"/Instagram/Connect?returnVideoId={id}"));
        using (var scope = desktop.Services.CreateScope())
        {
            var stored = (await scope.ServiceProvider.GetRequiredService<AppDbContext>().InstagramCredentials.SingleAsync()).EncryptedAccessToken;
            // The instance's DecryptAccessToken must turn the stored value back into a token with
            // the "IGAA" prefix.
            Assert.StartsWith("IGAA", scope.ServiceProvider.GetRequiredService<IInstagramService>().DecryptAccessToken(stored));
        }

        // The app names its own address for the video; here a loopback port that passes the request on to the app.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var site = new HttpListener();
        site.Prefixes.Add($"http://127.0.0.1:{port}/");
        site.Start();
        // The background task serves one request on that port by relaying it to the in-memory app,
        // and returns the requested path so the test can check what was fetched.
        var fetched = Task.Run(async () =>
        {
            var context = await site.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(await desktop.CreateClient().GetByteArrayAsync(context.Request.Url!.PathAndQuery));
            context.Response.Close();
            return context.Request.Url.AbsolutePath;
        });
        var post = new HttpRequestMessage(HttpMethod.Post, "/Instagram/Post") { Content = await FormAsync(client, id) };
        // Setting Host to the loopback port makes the app build the video's public address on that
        // port, so the fetch during posting reaches the relay above.
        post.Headers.Host = $"127.0.0.1:{port}";
        // The post's own response is ignored; the outcome is checked through the status page and
        // the relay.
        await client.SendAsync(post);
        // The page shows the reel as posted only once the media id is stored.
        Assert.Contains("U postua si Reel në Instagram.", await PageAsync(client, $"/Video/Status/{id}"));
        // The fetch must have asked for this video's path under /generated; WaitAsync fails the
        // test if no request arrives within 5 seconds.
        Assert.Equal("/generated/" + Path.GetFileName(file), await fetched.WaitAsync(TimeSpan.FromSeconds(5)));

        await client.PostAsync("/Instagram/Disconnect", await FormAsync(client, id));
        using var check = desktop.Services.CreateScope();
        Assert.False(await check.ServiceProvider.GetRequiredService<AppDbContext>().InstagramCredentials.AnyAsync());
    }

    /// <summary>A completed request of the local user, its one-second mp4 under the app's wwwroot/generated.</summary>
    private async Task<(int Id, string File)> FinishedVideoAsync(string name)
    {
        // Creates a one-second 360x640 navy H.264 file and a Completed VideoRequest for it, owned
        // by the local desktop user, and returns the new request id with the file's full path.
        using var scope = desktop.Services.CreateScope();
        var file = Path.Combine(scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>().WebRootPath, "generated", $"video_publish_{name}.mp4");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        // "-y" overwrites a file left by an earlier run with the same name; yuv420p keeps the
        // output in a common playable pixel format.
        using (var ffmpeg = Process.Start("ffmpeg", ["-y", "-v", "error", "-f", "lavfi", "-i", "color=c=navy:s=360x640:d=1:r=25", "-c:v", "libx264", "-pix_fmt", "yuv420p", file]))
            await ffmpeg.WaitForExitAsync();
        var user = await DesktopSetup.LocalUserAsync(scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>());
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // OutputFilePath is the site-relative /generated path; the relay and the copy step above
        // rely on that form.
        var request = new VideoRequest
        {
            UserId = user!.Id, SurahNumber = 112, AyahNumber = 1, Status = VideoStatus.Completed, OutputFilePath = $"/generated/{Path.GetFileName(file)}",
            BackgroundAsset = new BackgroundAsset { FileName = $"bg_publish_{name}.jpg", DisplayName = "Test", IsActive = true },
            CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
        };
        db.VideoRequests.Add(request);
        await db.SaveChangesAsync();
        // The Id is filled in by SaveChangesAsync, so it is read only after the save.
        return (request.Id, file);
    }

    /// <summary>Connect → the stand-in's consent → the app's callback (with another code if given), as a browser follows them; the page it lands on.</summary>
    private static async Task<string> ConsentAsync(HttpClient client, string connect, string? code = null)
    {
        // The second client does not follow redirects, so each hop's Location header can be read
        // and passed on by hand.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // The app's connect action redirects to the provider's consent URL, and the consent
        // response redirects back to the app's callback.
        var consent = await browser.GetAsync((await client.GetAsync(connect)).Headers.Location);
        // Only the path and query are kept, so the callback goes to the app's in-memory client
        // whatever host the consent named.
        var callback = consent.Headers.Location!.PathAndQuery;
        // When a code is given, the regex swaps the query's code value for it, for example
        // "code=abc&state=x" becomes "code=forged&state=x".
        var landed = await client.GetAsync(code is null ? callback : Regex.Replace(callback, "code=[^&]+", "code=" + code));
        // The callback itself redirects; the page at that target is returned HTML-decoded.
        return await PageAsync(client, landed.Headers.Location!.OriginalString);
    }

    /// <summary>
    /// Decoding lets assertions compare against plain text that contains accented letters.
    /// </summary>
    private static async Task<string> PageAsync(HttpClient client, string url) => WebUtility.HtmlDecode(await client.GetStringAsync(url));

    /// <summary>
    /// Takes the last token on the page, in case several forms carry one; the pattern depends on
    /// the name, type, value attribute order.
    /// </summary>
    private static string Token(string page) =>
        Regex.Matches(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Last().Groups[1].Value;

    /// <summary>
    /// Posts to the publishing endpoints need a token from a freshly loaded status page and the
    /// request id as videoRequestId.
    /// </summary>
    private static async Task<FormUrlEncodedContent> FormAsync(HttpClient client, int id) => new(new Dictionary<string, string>
    {
        ["__RequestVerificationToken"] = Token(await client.GetStringAsync($"/Video/Status/{id}")),
        ["videoRequestId"] = id.ToString(),
    });
}
