/*
 * Covers the Mushaf video form on the desktop host. PostCreateAsync fetches the Create page for
 * its last antiforgery token and posts a fixed 112:1-4 text-style order, with fields overridden by
 * name per test. The first test polls the progress endpoint until the job finishes, then fetches
 * the mp4 and srt linked from the status page. The other tests check two refusals. A VideoCreator
 * with a Processing request is refused while an OrgAdmin is not. An end ayah past the surah shows
 * the form again and saves no row.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Desktop;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class MushafJobTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task A_text_style_video_to_the_end_of_the_surah_completes_with_its_mp4_and_srt()
    {
        var client = await desktop.StartedClientAsync();

        // An empty AyahEnd leaves the end open; the status page later reports ayahs 1–4.
        var post = await PostCreateAsync(client, ("AyahEnd", ""));
        Assert.Equal(HttpStatusCode.Redirect, post.StatusCode);
        var status = post.Headers.Location!.OriginalString;
        // The progress URL is the status URL with Status replaced. Numeric statuses above
        // Processing count as finished, and the loop fails after two minutes.
        for (var wait = Stopwatch.StartNew(); ; await Task.Delay(200))
        {
            var progress = JsonDocument.Parse(await client.GetStringAsync(status.Replace("Status", "Progress"))).RootElement;
            if (progress.GetProperty("status").GetInt32() > (int)VideoStatus.Processing)
            {
                Assert.Equal((int)VideoStatus.Completed, progress.GetProperty("status").GetInt32());
                break;
            }
            Assert.True(wait.Elapsed < TimeSpan.FromMinutes(2), "The Mushaf video did not finish.");
        }

        var page = await client.GetStringAsync(status);
        Assert.Contains("ajetet 1–4", page);
        // The mp4 and srt paths are scraped from the status page's src and href attributes under
        // /generated/.
        var mp4 = await client.GetAsync(Regex.Match(page, "src=\"(/generated/[^\"]+\\.mp4)\"").Groups[1].Value);
        Assert.Equal("video/mp4", mp4.Content.Headers.ContentType?.MediaType);
        Assert.True((await mp4.Content.ReadAsByteArrayAsync()).Length > 0);
        var srt = await client.GetStringAsync(Regex.Match(page, "href=\"(/generated/[^\"]+\\.srt)\"").Groups[1].Value);
        // The Bismillah's cue comes first, without an ayah number, then one cue an ayah.
        var cues = srt.Split("\n\n", StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split('\n')[2]).ToList();
        // The pattern matches only a leading one-digit (n) prefix, so the Bismillah cue yields an
        // empty string.
        Assert.Equal(["", "(1) ", "(2) ", "(3) ", "(4) "], cues.Select(c => Regex.Match(c, @"^\(\d\) ").Value));
    }

    [Fact]
    public async Task A_member_with_a_video_in_progress_cannot_order_another_but_an_admin_can()
    {
        var client = await desktop.StartedClientAsync();
        using var scope = desktop.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var user = await DesktopSetup.LocalUserAsync(scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>());
        // SingleAsync throws unless the local user has exactly one membership.
        var member = await db.OrganizationMembers.SingleAsync(m => m.UserId == user!.Id);
        // The running request is for surah 113, so rows for 112 starting at ayah 2 can only come
        // from the posts below.
        var running = new MushafVideoRequest
        {
            SurahNumber = 113, AyahStart = 1, AyahEnd = 5, MushafStyle = "Text", PanelStyle = "Rere", Status = VideoStatus.Processing,
            UserId = user!.Id, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
        };
        db.MushafVideoRequests.Add(running);
        // Demoted for the refusal; the same tracked member is promoted back before the second
        // post.
        member.Role = OrgRole.VideoCreator;
        await db.SaveChangesAsync();
        try
        {
            var refused = await PostCreateAsync(client, ("AyahStart", "2"), ("AyahEnd", "2"));
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            Assert.Contains("Ke tashmë një video YouTube në punim", WebUtility.HtmlDecode(await refused.Content.ReadAsStringAsync()));
            // No row for 112 starting at ayah 2 shows that the refused post saved nothing.
            Assert.False(await db.MushafVideoRequests.AnyAsync(m => m.SurahNumber == 112 && m.AyahStart == 2));

            member.Role = OrgRole.OrgAdmin;
            await db.SaveChangesAsync();
            Assert.Equal(HttpStatusCode.Redirect, (await PostCreateAsync(client, ("AyahStart", "2"), ("AyahEnd", "2"))).StatusCode);
        }
        finally
        {
            // Restores the shared desktop data: the member becomes an OrgAdmin again and the
            // seeded request leaves Processing.
            member.Role = OrgRole.OrgAdmin;
            running.Status = VideoStatus.Failed;
            await db.SaveChangesAsync();
        }
    }

    [Fact]
    public async Task A_range_past_the_surahs_last_ayah_is_refused()
    {
        var client = await desktop.StartedClientAsync();

        var response = await PostCreateAsync(client, ("AyahStart", "3"), ("AyahEnd", "5"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Surah 112 has four ayahs, so with AyahStart 3 the message names 3–4 as the allowed end,
        // and 5 is refused.
        Assert.Contains("Ajeti i fundit duhet të jetë 3–4.", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
        using var scope = desktop.Services.CreateScope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<AppDbContext>().MushafVideoRequests.AnyAsync(m => m.AyahEnd == 5 && m.SurahNumber == 112));
    }

    /// <summary>The Create form as a user fills it: 112:1-4 in the text style, with the changes given.</summary>
    private static async Task<HttpResponseMessage> PostCreateAsync(HttpClient client, params (string Name, string Value)[] changes)
    {
        var page = await client.GetStringAsync("/Mushaf/Create");
        var fields = new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = Regex.Matches(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"")[^1].Groups[1].Value,
            ["SurahNumber"] = "112", ["AyahStart"] = "1", ["AyahEnd"] = "4", ["ReciterId"] = ((int)ReciterId.Husary).ToString(),
            ["AlbanianEdition"] = "sq.nahi", ["Theme"] = "Light", ["MushafStyle"] = "Text", ["PanelStyle"] = "Rere",
            ["HighlightAyah"] = "true", ["IncludeBismillah"] = "true",
        };
        // Each change replaces a default field by name or adds a new one. Because the page is
        // fetched on every call, each post carries a fresh token.
        foreach (var (name, value) in changes) fields[name] = value;
        return await client.PostAsync("/Mushaf/Create", new FormUrlEncodedContent(fields));
    }
}
