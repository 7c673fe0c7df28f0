/*
 * Follows a finished video shared with collaborators from the Collaborate list, through its
 * translate page, to a new video. The seeded row carries two review chunks. The translate page
 * must show their text with one input per ayah. Posting new text for both ayahs must then redirect
 * to a status page that My Videos links to.
 */
using System.Net;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class CollaboratePagesTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Shared_video_is_listed_translated_and_its_copy_joins_the_organisations_list()
    {
        var client = await desktop.StartedClientAsync();
        var video = new VideoRequest
        {
            SurahNumber = 103, AyahNumber = 1, AyahNumberEnd = 3,
            Status = VideoStatus.Completed, SharedWithCollaborators = true,
            AudioSource = AudioSourceType.UserUpload, UploadedReciterName = "Lexuesi",
            BackgroundAsset = new BackgroundAsset { FileName = "bg.mp4", DisplayName = "Sfond" },
            ReviewChunksJson = JsonSerializer.Serialize(new[]
            {
                new ReviewChunk(1, "وَالْعَصْرِ", "Pasha kohen", 0, 2),
                new ReviewChunk(2, "إِنَّ الْإِنسَانَ لَفِي خُسْرٍ", "Njeriu eshte ne humbje", 2, 3),
            }),
            CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
        };
        using (var scope = desktop.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The video is placed in the first organisation; FirstAsync throws if none exists.
            video.OrganizationId = (await db.Organizations.FirstAsync()).Id;
            db.VideoRequests.Add(video);
            await db.SaveChangesAsync();
        }

        Assert.Contains($"/Collaborate/Translate/{video.Id}", await client.GetStringAsync("/Collaborate"));

        // Razor encodes non-ASCII text by default, so the page is decoded before the Albanian and
        // Arabic text is searched for.
        var page = WebUtility.HtmlDecode(await client.GetStringAsync($"/Collaborate/Translate/{video.Id}"));
        Assert.Contains("Pasha kohen", page);
        Assert.Contains("Njeriu eshte ne humbje", page);
        Assert.Contains("وَالْعَصْرِ", page);
        Assert.Contains("name=\"Ayahs[1].Text\"", page);

        // The token comes from the translate page, and the Ayahs[i] names bind the same list its
        // inputs use.
        var generate = await client.PostAsync($"/Collaborate/Generate/{video.Id}", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            ["Edition"] = "sq.mehdiu",
            ["Ayahs[0].Ayah"] = "1", ["Ayahs[0].Text"] = "Per kohen",
            ["Ayahs[1].Ayah"] = "2", ["Ayahs[1].Text"] = "Njeriu humbet",
        }));
        // Location can be read here only because the client returns the redirect instead of
        // following it.
        var copy = generate.Headers.Location!.OriginalString;
        Assert.StartsWith("/Video/Status/", copy);
        // Searching for the path inside quotes requires it as a whole attribute value, not as the
        // prefix of a longer one.
        Assert.Contains($"\"{copy}\"", await client.GetStringAsync("/Video/MyVideos"));
    }
}
