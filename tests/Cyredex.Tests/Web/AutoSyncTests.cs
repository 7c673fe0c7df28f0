/*
 * Runs the review page's two timing jobs against a 4 s tone on the desktop host. A Quran request
 * for 112:1-2 is saved for the local user, and ffmpeg writes the tone where the preview audio
 * lives. The antiforgery token is scraped from My Videos. The local RunAsync posts the same audio
 * URL and chunk JSON to a job action, then polls AutoSyncStatus until the job reports Ready or
 * Failed. AutoSync must fail with the prefix asserted below, and RetimeAudio must then succeed
 * with the chunks spread inside the tone.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Cyredex.Application.DTOs;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Desktop;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

/// <summary>
/// The "web" collection runs this class one at a time with the other classes in it, which share the
/// app's database and wwwroot.
/// </summary>
[Collection("web")]
public class AutoSyncTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Auto_sync_ends_in_the_jobs_own_verdict_and_retiming_spreads_the_chunks_over_the_heard_audio()
    {
        var client = await desktop.StartedClientAsync();
        var request = new VideoRequest
        {
            ContentType = ContentType.Quran, SurahNumber = 112, AyahNumber = 1, AyahNumberEnd = 2, AlbanianEdition = "sq.mehdiu",
            AudioSource = AudioSourceType.UserUpload, BackgroundAsset = new BackgroundAsset { FileName = "bg_autosync_test.jpg" },
        };
        using (var scope = desktop.Services.CreateScope())
        {
            request.UserId = (await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().FindByNameAsync(DesktopSetup.LocalUserName))!.Id;
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.VideoRequests.Add(request);
            // Saving assigns request.Id, which names the audio file and every route below.
            await db.SaveChangesAsync();
        }
        // The review page's preview audio, where it leaves it in wwwroot/temp: 4 s of tone.
        var audio = Path.Combine(desktop.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "temp", $"review_{request.Id}.m4a");
        Directory.CreateDirectory(Path.GetDirectoryName(audio)!);
        // The lavfi sine source makes a 440 Hz tone lasting 4 s, and -y overwrites a file left by
        // an earlier run. Waiting for exit makes sure the file is complete before a job reads it.
        using (var ffmpeg = Process.Start("ffmpeg", ["-y", "-v", "error", "-f", "lavfi", "-i", "sine=frequency=440:duration=4", audio]))
            await ffmpeg.WaitForExitAsync();
        var token = Regex.Match(await client.GetStringAsync("/Video/MyVideos"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // The last two numbers are start and duration in seconds. Chunk 1 has four Arabic words
        // and chunk 2 has two, the ratio checked at the end.
        ReviewChunk[] chunks = [new(1, "قُلْ هُوَ ٱللَّهُ أَحَدٌ", "Thuaj: Ai është Allahu, Një.", 0, 2), new(2, "ٱللَّهُ ٱلصَّمَدُ", "Allahu, i Vetmi.", 2, 1)];
        async Task<JsonElement> RunAsync(string action)
        {
            var queued = await client.PostAsync($"/Video/{action}/{request.Id}", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["audioUrl"] = $"/temp/review_{request.Id}.m4a", ["reviewChunksJson"] = JsonSerializer.Serialize(chunks),
            }));
            Assert.Contains("\"ok\":true", await queued.Content.ReadAsStringAsync());
            // Checks every 200 ms for up to two minutes; any status other than Ready or Failed
            // keeps the loop waiting.
            for (var wait = Stopwatch.StartNew(); wait.Elapsed < TimeSpan.FromMinutes(2); await Task.Delay(200))
            {
                var state = JsonDocument.Parse(await client.GetStringAsync($"/Video/AutoSyncStatus/{request.Id}")).RootElement;
                if (state.GetProperty("status").GetString() is "Ready" or "Failed") return state;
            }
            throw new TimeoutException($"{action} did not finish.");
        }

        // The stand-in model hears noise, which matches nothing of 112:1-2, so the job itself refuses
        // the alignment (without a model it would fail with "Whisper nuk është i disponueshëm").
        var synced = await RunAsync("AutoSync");
        Assert.Equal(("Failed", true), (synced.GetProperty("status").GetString(), synced.GetProperty("error").GetString()!.StartsWith("Alignment i pasigurt")));

        // Re-timing falls back to spreading the chunks by word count over what Whisper heard.
        var retimed = await RunAsync("RetimeAudio");
        Assert.Equal("Ready", retimed.GetProperty("status").GetString());
        // chunksJson is a JSON string inside the status object, so it is parsed a second time.
        var result = JsonSerializer.Deserialize<List<ReviewChunk>>(retimed.GetProperty("chunksJson").GetString()!)!;
        Assert.Equal(chunks.Select(c => c.ArabicText), result.Select(c => c.ArabicText));
        Assert.True(0 <= result[0].StartSec && result[0].StartSec < result[1].StartSec && result[1].StartSec < 4, JsonSerializer.Serialize(result));
        // 4 words against 2: the first chunk gets two thirds of the heard span (the last one also a 0.45 s tail).
        Assert.Equal(2.0, result[0].DurationSec / (result[1].DurationSec - 0.45), 1);
        File.Delete(audio);
    }
}
