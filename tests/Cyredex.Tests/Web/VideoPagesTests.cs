using System.Net;
using System.Text.RegularExpressions;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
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
        Assert.Equal(HttpStatusCode.Redirect, post.StatusCode);

        using var check = desktop.Services.CreateScope();
        var request = await check.ServiceProvider.GetRequiredService<AppDbContext>().VideoRequests
            .SingleAsync(v => v.SurahNumber == 93 && v.AyahNumber == 2);
        Assert.Equal((5, ReciterId.Husary, "sq.mehdiu"), (request.AyahNumberEnd, request.ReciterId, request.AlbanianEdition));
        Assert.Equal($"/Video/Status/{request.Id}", post.Headers.Location?.OriginalString);

        Assert.Contains("Surja 93.", await client.GetStringAsync(post.Headers.Location));
        Assert.Contains($"/Video/Status/{request.Id}", await client.GetStringAsync("/Video/MyVideos"));
    }
}
