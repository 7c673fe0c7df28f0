/*
 * Checks the review and studio views of a hadith request built from two saved chunks and an
 * uploaded five-second tone. The chunk data must be embedded in both views and the generate form
 * must be wired up. The JSON endpoints the page script calls must answer under the property names
 * the script reads. The page's trim function is also run in Node against stubbed globals to show
 * that a second trim is counted from the original audio. AddRequestAsync creates each request
 * directly in the database for the local desktop user.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Cyredex.Application.DTOs;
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
public class ReviewPagesTests(DesktopAppFactory desktop)
{
    /// <summary>
    /// Two chunks for one source, the first at 0 s lasting 2.5 s and the second starting at 2.5 s
    /// lasting 2 s, so together they cover 4.5 s of the 5 s tone.
    /// </summary>
    private static readonly ReviewChunk[] Chunks =
        [new(1, "إنما الأعمال بالنيات", "Veprat sipas qellimeve", 0, 2.5), new(1, "وإنما لكل امرئ ما نوى", "Secilit ajo qe synoi", 2.5, 2)];

    /// <summary>A hadith request with uploaded audio and saved chunks, owned by the desktop user.</summary>
    private async Task<int> AddRequestAsync()
    {
        // A unique file name under the app's data folder keeps runs from sharing audio; ffmpeg
        // writes a 5-second sine tone.
        var audio = Path.Combine(desktop.DataDir, $"review_test_{Guid.NewGuid():N}.mp3");
        using (var ffmpeg = Process.Start("ffmpeg", ["-y", "-v", "error", "-f", "lavfi", "-i", "sine=duration=5", audio]))
            await ffmpeg.WaitForExitAsync();
        using var scope = desktop.Services.CreateScope();
        // The chunks are stored serialized in ReviewChunksJson, which is what both views are
        // expected to embed.
        var request = new VideoRequest
        {
            ContentType = ContentType.Hadith, SurahNumber = 1, AyahNumber = 1, AudioSource = AudioSourceType.UserUpload,
            UploadedAudioPath = audio, UploadedReciterName = "Dijetari", ReviewChunksJson = JsonSerializer.Serialize(Chunks),
            BackgroundAsset = new BackgroundAsset { FileName = "bg_review_test.jpg", DisplayName = "Sfond", IsActive = true },
            UserId = (await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().FindByNameAsync(DesktopSetup.LocalUserName))!.Id,
        };
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.VideoRequests.Add(request);
        await db.SaveChangesAsync();
        return request.Id;
    }

    [Fact]
    public async Task Review_and_studio_render_the_saved_chunks_inside_the_generate_form()
    {
        var client = await desktop.StartedClientAsync();
        var id = await AddRequestAsync();

        foreach (var view in new[] { "Review", "Studio" })
        {
            var page = await client.GetStringAsync($"/Video/{view}/{id}");
            // The lazy match takes the JSON text between the reviewData tag and its closing script
            // tag.
            var data = JsonDocument.Parse(Regex.Match(page, "id=\"reviewData\">(.*?)</script>").Groups[1].Value).RootElement;
            // The embedded chunks must keep their order and their Albanian text, read back under
            // the camelCase key albanianText.
            Assert.Equal(Chunks.Select(c => c.AlbanianText), data.GetProperty("chunks").EnumerateArray().Select(c => c.GetProperty("albanianText").GetString()));
            // The second chunk's start of 2.5 s must survive serialization as startSec.
            Assert.Equal(2.5, data.GetProperty("chunks")[1].GetProperty("startSec").GetDouble());
            // Both views must post the review form to ConfirmGenerate.
            Assert.Matches("<form method=\"post\" id=\"reviewForm\"[^>]* action=\"/Video/ConfirmGenerate\">", page);
            foreach (var element in new[] { "ReviewChunksJson", "chunkList", "confirmGenerateBtn", "lpPhone", "waveform", "chunkCardTemplate" })
                Assert.Contains($"id=\"{element}\"", page);
            // The page script is part of both views.
            Assert.Contains("function renderCards()", page);
        }

        // Review links to Studio and Studio links back, and Studio renders without the main menu.
        Assert.Contains($"href=\"/Video/Studio/{id}\"", await client.GetStringAsync($"/Video/Review/{id}"));
        var studio = await client.GetStringAsync($"/Video/Studio/{id}");
        Assert.Contains($"href=\"/Video/Review/{id}\"", studio);
        Assert.DoesNotContain("id=\"mainMenu\"", studio);
    }

    [Fact]
    public async Task The_actions_the_page_drives_answer_under_the_names_its_script_reads()
    {
        var client = await desktop.StartedClientAsync();
        var id = await AddRequestAsync();
        var page = await client.GetStringAsync($"/Video/Review/{id}");
        var token = DesktopAppFactory.FormToken(page);
        // The token goes both into the default X-CSRF-TOKEN header for the JSON posts and into the
        // form fields below.
        client.DefaultRequestHeaders.Add("X-CSRF-TOKEN", token);
        // Only the first chunk is posted, so the stored data below can show which posted set was
        // kept.
        var form = new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = token, ["RequestId"] = id.ToString(), ["BackgroundAssetId"] = "0",
            ["ReviewChunksJson"] = JsonSerializer.Serialize(Chunks.Take(1)), ["ReciterName"] = "Dijetari",
        };
        // Every JSON call must answer 200 before its body is parsed.
        async Task<JsonElement> JsonOf(Task<HttpResponseMessage> call)
        {
            var response = await call;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }
        // Each name is one the script reads off the answer.
        void Reads(JsonElement answer, params string[] names)
        {
            foreach (var name in names)
            {
                Assert.True(answer.TryGetProperty(name, out _), $"no '{name}' in {answer}");
                Assert.Contains("." + name, page);
            }
        }

        // The draft replaces the two stored chunks with one and sets another reciter name.
        var saved = await client.PostAsync($"/Video/SaveDraft/{id}", new StringContent(
            JsonSerializer.Serialize(new { chunksJson = JsonSerializer.Serialize(Chunks.Take(1)), reciterName = "Tjetri" }), Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        using (var scope = desktop.Services.CreateScope())
        {
            var stored = await scope.ServiceProvider.GetRequiredService<AppDbContext>().VideoRequests.AsNoTracking().SingleAsync(v => v.Id == id);
            // The stored row must now hold the new reciter name and exactly one chunk.
            Assert.Equal(("Tjetri", 1), (stored.UploadedReciterName, JsonSerializer.Deserialize<List<ReviewChunk>>(stored.ReviewChunksJson!)!.Count));
        }

        Reads(await JsonOf(client.GetAsync($"/Video/AutoSyncStatus/{id}")), "status", "chunksJson", "error");
        Reads(await JsonOf(client.GetAsync($"/Video/DraftStatus/{id}")), "status", "url", "error");

        var preset = await JsonOf(client.PostAsync("/StylePresets/Save", new StringContent(
            JsonSerializer.Serialize(new { name = "Imi", font = "Lora", ar = "#FFFFFF", al = "#C8C4BB", bd = "Glass", rs = "Pill" }), Encoding.UTF8, "application/json")));
        Reads(preset, "success", "id");
        // Picks the listed preset whose id matches the one just saved, and checks that it keeps
        // the short property names the page reads.
        var listed = (await JsonOf(client.GetAsync("/StylePresets/List"))).EnumerateArray().Single(p => p.GetProperty("id").GetInt32() == preset.GetProperty("id").GetInt32());
        Reads(listed, "name", "font", "ar", "al", "bd", "rs");

        // The template form copies the shared fields and adds a name that is unique per request
        // id.
        var template = await JsonOf(client.PostAsync("/Templates/SaveFromReview", new FormUrlEncodedContent(
            new Dictionary<string, string>(form) { ["templateName"] = $"Kit {id}" })));
        Reads(template, "success", "templateId", "name");

        // From here every request carries this header; ConfirmGenerate is then expected to answer
        // 200 with JSON.
        client.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
        var generate = await JsonOf(client.PostAsync("/Video/ConfirmGenerate", new FormUrlEncodedContent(form)));
        Reads(generate, "success", "requestId");
        // Generating reuses the existing request, so the returned id must be the one under review.
        Assert.Equal(id, generate.GetProperty("requestId").GetInt32());
        using var check = desktop.Services.CreateScope();
        var queued = await check.ServiceProvider.GetRequiredService<AppDbContext>().VideoRequests.AsNoTracking().SingleAsync(v => v.Id == id);
        // The stored chunks must be the single posted chunk, identified by its Albanian text.
        Assert.Contains("Veprat sipas qellimeve", queued.ReviewChunksJson);
        Reads(await JsonOf(client.GetAsync($"/api/status/{id}")), "status", "videoFilePath", "percent");
    }

    [Fact]
    public async Task A_second_trim_is_counted_from_the_original_audio()
    {
        var client = await desktop.StartedClientAsync();
        var page = await client.GetStringAsync($"/Video/Review/{await AddRequestAsync()}");
        // Cuts applyTrim out of the page, from its header to the first closing brace indented four
        // spaces; a change in that indentation breaks the extraction.
        var applyTrim = Regex.Match(page, @"function applyTrim\(\) \{.*?\n    \}\n", RegexOptions.Singleline).Value;
        // The page after a first cut of 1 s and 0.5 s off the 5 s track and a move of the second chunk:
        // the user keeps 1 s to 3 s of the 3.5 s left.
        var script = """
            var minDuration = 0.2, hasSelection = true, trimApplied = true, totalDuration = 3.5, trimStart = 1, trimEnd = 0.5, sent;
            var originalChunks = [{ start: 0, duration: 2.5 }, { start: 2.5, duration: 2 }], chunks = [{ start: 0, duration: 1.5 }, { start: 1.6, duration: 1.9 }];
            var trimStartHidden = { value: '1.000' }, trimEndHidden = { value: '0.500' }, trimResetBtn = { style: {} }, trimApplyBtn = {}, trimStatus = { style: {} };
            var activeTrimStart, activeTrimEnd;
            function snapshotChunks() { return chunks.slice(); } function clearUndoHistory() {} function renderCards() {} function getCsrfToken() { return ''; }
            function fetch(url, init) { sent = JSON.parse(init.body); return new Promise(function() {}); }
            """ + applyTrim + """
            applyTrim();
            console.log(JSON.stringify({ sent: sent, kept: chunks.map(function(c) { return [c.start, c.duration]; }), saved: [trimStartHidden.value, trimEndHidden.value] }));
            """;
        // Node reads the script from standard input, and its console output is read back as the
        // result.
        using var node = Process.Start(new ProcessStartInfo("node") { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        await node.StandardInput.WriteAsync(script);
        node.StandardInput.Close();

        // Traced: the new cut adds 1 s to the first 1 s and 3.5 − 3 = 0.5 s to the first 0.5 s, so
        // it sends start 2 and end 1. Chunks shift back 1 s: [0,1.5] becomes [0,0.5], and
        // [1.6,1.9], which ends at 3.5, is clipped at 3 to [0.6,1.4].
        Assert.Equal("""{"sent":{"start":2,"end":1},"kept":[[0,0.5],[0.6,1.4]],"saved":["2.000","1.000"]}""", (await node.StandardOutput.ReadToEndAsync()).Trim());
    }
}
