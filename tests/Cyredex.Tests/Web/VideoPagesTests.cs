/*
 * Drives the desktop host's video pages over HTTP with a started client and checks the results
 * directly in AppDbContext, opening a fresh DI scope for each database read or write. Each form
 * post sends the antiforgery token scraped from a page fetched just before it. AddRequestAsync
 * seeds requests owned by the local desktop user and one of their organisations, so the status and
 * list pages show them. The tests cover creating, showing a queued request, deleting with its
 * file, rejecting an ayah range, and duplicating.
 */
using System.Net;
using System.Text.RegularExpressions;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Desktop;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class VideoPagesTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Quick_generate_form_creates_a_request_that_status_and_index_show()
    {
        var client = await desktop.StartedClientAsync();
        using (var scope = desktop.Services.CreateScope())
        {
            // A fresh data folder has no background files to seed, and a request needs one.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.BackgroundAssets.Add(new BackgroundAsset { FileName = "bg_video_test.jpg", DisplayName = "Test", IsActive = true });
            await db.SaveChangesAsync();
        }

        var page = await client.GetStringAsync("/Video/Create");
        Assert.Contains("name=\"QuickGenerate\"", page);
        var post = await client.PostAsync("/Video/Create", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            ["BackgroundAssetId"] = Regex.Match(page, "name=\"BackgroundAssetId\" value=\"(\\d+)\"").Groups[1].Value,
            ["ContentType"] = "Quran",
            ["AudioSource"] = "EveryAyah",
            ["SurahNumber"] = "93",
            ["AyahNumber"] = "2",
            ["AyahNumberEnd"] = "5",
            ["ReciterId"] = ((int)ReciterId.Husary).ToString(),
            ["AlbanianEdition"] = "sq.mehdiu",
            ["QuickGenerate"] = "true",
        }));
        // A redirect means the request was saved; a rejected form comes back as 200 with the page
        // re-rendered, as the surah-range test shows.
        Assert.Equal(HttpStatusCode.Redirect, post.StatusCode);

        using var check = desktop.Services.CreateScope();
        var request = await check.ServiceProvider.GetRequiredService<AppDbContext>().VideoRequests
            .SingleAsync(v => v.SurahNumber == 93 && v.AyahNumber == 2);
        Assert.Equal((5, ReciterId.Husary, "sq.mehdiu"), (request.AyahNumberEnd, request.ReciterId, request.AlbanianEdition));
        Assert.Equal($"/Video/Status/{request.Id}", post.Headers.Location?.OriginalString);

        // The redirect is followed by hand; the status page shows the surah heading "Surja 93.".
        Assert.Contains("Surja 93.", await client.GetStringAsync(post.Headers.Location));
        Assert.Contains($"/Video/Status/{request.Id}", await client.GetStringAsync("/Video/MyVideos"));
    }

    [Fact]
    public async Task Queued_request_is_shown_waiting_and_polled_not_as_cancelled()
    {
        var client = await desktop.StartedClientAsync();
        var id = await AddRequestAsync(VideoStatus.Queued);

        // Decoded first because Razor's default encoder writes letters such as "ë" as character
        // references.
        var status = WebUtility.HtmlDecode(await client.GetStringAsync($"/Video/Status/{id}"));
        Assert.Contains("Statusi: Në radhë", status);
        // A queued request gets a script that polls the status API for its id.
        Assert.Contains($"fetch('/api/status/{id}')", status);
        Assert.DoesNotContain("Videoja është anuluar.", status);
        // The pattern runs from the row's id link to a "Në radhë" cell without crossing "</tr>",
        // so the status cell must belong to that same row.
        Assert.Matches($"Status/{id}\">{id}</a></td>(?:(?!</tr>)[\\s\\S])*<td>Në radhë</td>", WebUtility.HtmlDecode(await client.GetStringAsync("/Video/MyVideos")));
    }

    [Fact]
    public async Task Delete_removes_the_finished_video_file_with_the_row()
    {
        var client = await desktop.StartedClientAsync();
        var webRoot = desktop.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath;
        // A new GUID in the name keeps repeated runs from meeting an old file.
        var name = $"delete_test_{Guid.NewGuid():N}.mp4";
        Directory.CreateDirectory(Path.Combine(webRoot, "generated"));
        File.WriteAllBytes(Path.Combine(webRoot, "generated", name), [0]);
        var id = await AddRequestAsync(VideoStatus.Completed, $"/generated/{name}");
        // Confirms the file is served before the delete, so the later 404 is caused by the delete.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/generated/{name}")).StatusCode);

        // The page is fetched only for its antiforgery token.
        var page = await client.GetStringAsync($"/Video/Status/{id}");
        var delete = await client.PostAsync($"/Video/Delete/{id}", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
        }));

        Assert.Equal("/Video/MyVideos", delete.Headers.Location?.OriginalString);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/generated/{name}")).StatusCode);
        Assert.False(File.Exists(Path.Combine(webRoot, "generated", name)));
    }

    [Fact]
    public async Task Create_refuses_ayahs_past_the_end_of_the_chosen_surah()
    {
        var client = await desktop.StartedClientAsync();
        var page = await client.GetStringAsync("/Video/Create");
        var post = await client.PostAsync("/Video/Create", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            ["ContentType"] = "Quran",
            ["AudioSource"] = "EveryAyah",
            ["SurahNumber"] = "108",
            ["AyahNumber"] = "2",
            ["AyahNumberEnd"] = "5",
            ["ReciterId"] = ((int)ReciterId.Husary).ToString(),
        }));

        Assert.Equal(HttpStatusCode.OK, post.StatusCode);
        Assert.Contains("Ajeti i fundit nuk mund të jetë më i madh se 3.", WebUtility.HtmlDecode(await post.Content.ReadAsStringAsync()));
        using var scope = desktop.Services.CreateScope();
        // The rejected form must leave no row behind.
        Assert.False(await scope.ServiceProvider.GetRequiredService<AppDbContext>().VideoRequests.AnyAsync(v => v.SurahNumber == 108));
    }

    [Fact]
    public async Task Duplicate_keeps_the_word_highlight_and_output_height()
    {
        var client = await desktop.StartedClientAsync();
        var id = await AddRequestAsync(VideoStatus.Completed);
        using (var scope = desktop.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var request = await db.VideoRequests.SingleAsync(v => v.Id == id);
            (request.WordHighlight, request.HighlightColor, request.OutputHeight) = (true, "#FF0000", 1920);
            await db.SaveChangesAsync();
        }

        var page = await client.GetStringAsync($"/Video/Status/{id}");
        var duplicate = await client.PostAsync($"/Video/Duplicate/{id}", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
        }));

        // The Location header points at the copy's review page, and the new id is read from it.
        var copyId = int.Parse(Regex.Match(duplicate.Headers.Location!.OriginalString, @"/Video/Review/(\d+)").Groups[1].Value);
        using var check = desktop.Services.CreateScope();
        var copy = await check.ServiceProvider.GetRequiredService<AppDbContext>().VideoRequests.SingleAsync(v => v.Id == copyId);
        Assert.Equal((true, "#FF0000", 1920), (copy.WordHighlight, copy.HighlightColor, copy.OutputHeight));
    }

    /// <summary>A request of the local user in their organisation, as a job leaves it.</summary>
    private async Task<int> AddRequestAsync(VideoStatus status, string? outputFilePath = null)
    {
        using var scope = desktop.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // SingleAsync requires exactly one user with the local user name.
        var userId = await db.Users.Where(u => u.UserName == DesktopSetup.LocalUserName).Select(u => u.Id).SingleAsync();
        var request = new VideoRequest
        {
            SurahNumber = 112, AyahNumber = 1, Status = status, OutputFilePath = outputFilePath, UserId = userId,
            OrganizationId = await db.OrganizationMembers.Where(m => m.UserId == userId).Select(m => m.OrganizationId).FirstAsync(),
            BackgroundAsset = new BackgroundAsset { FileName = "bg.mp4", DisplayName = "Sfond" },
            CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
        };
        db.VideoRequests.Add(request);
        await db.SaveChangesAsync();
        // Id holds the database-generated key once SaveChangesAsync has run.
        return request.Id;
    }
}
