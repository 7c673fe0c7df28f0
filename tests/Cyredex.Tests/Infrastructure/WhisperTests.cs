/*
 * Tests the Whisper transcription service end to end with a small generated model. Separately, it
 * tests how QuranWordAligner matches plain transcript words to Uthmani ayah text.
 * StandInWhisperModel runs a Python script once per process to build the model and deletes the
 * model's directory at process exit. Every test that reads Directory therefore shares one copy,
 * including the web app fixture.
 */
using System.Diagnostics;
using Cyredex.Application.DTOs;
using Cyredex.Infrastructure.Transcription;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using static Cyredex.Infrastructure.Transcription.QuranWordAligner;

namespace Cyredex.Tests.Infrastructure;

/// <summary>The stand-in Whisper model (stubs/whisper/make_tiny_model.py), written once per test run.</summary>
public static class StandInWhisperModel
{
    /// <summary>
    /// Lazy's default thread-safe mode runs the factory only once, even when tests running in
    /// parallel read Directory together.
    /// </summary>
    private static readonly Lazy<string> _directory = new(() =>
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Cyredex.sln"))) root = Path.GetDirectoryName(root)!;
        var dir = System.IO.Directory.CreateTempSubdirectory("cyredex-whisper-").FullName;
        using var script = Process.Start(new ProcessStartInfo("python3") { ArgumentList = { "stubs/whisper/make_tiny_model.py", dir }, WorkingDirectory = root })!;
        script.WaitForExit();
        // A script failure fails whichever test first needs the model.
        Assert.Equal(0, script.ExitCode);
        // The directory outlives the individual tests, so it is removed only when the process
        // exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => System.IO.Directory.Delete(dir, recursive: true);
        return dir;
    });

    public static string Directory => _directory.Value;
}

public class WhisperTests
{
    [Fact]
    public async Task Transcribing_a_tone_with_the_stand_in_model_gives_words_timed_within_the_audio()
    {
        // A unique name lets parallel runs avoid clashing in the shared temp folder.
        var wav = Path.Combine(Path.GetTempPath(), $"whisper-tone-{Guid.NewGuid():N}.wav");
        using (var ffmpeg = Process.Start("ffmpeg", ["-v", "error", "-f", "lavfi", "-i", "sine=frequency=440:duration=3", wav]))
            await ffmpeg.WaitForExitAsync();
        // Only the model directory is configured. It is a rooted path, so the content root does
        // not change it.
        var settings = new ConfigurationBuilder().AddInMemoryCollection([new("Whisper:ModelDirectory", StandInWhisperModel.Directory)]).Build();
        await using var whisper = new WhisperTranscriptionService(
            settings, new HostingEnvironment { ContentRootPath = Path.GetTempPath() }, NullLogger<WhisperTranscriptionService>.Instance);
        // EnsureReadyAsync loads the model and must finish before IsAvailable and transcription
        // are used.
        await whisper.EnsureReadyAsync();
        Assert.True(whisper.IsAvailable);
        var words = await whisper.TranscribeWordsAsync(wav, CancellationToken.None);

        // The model is untrained, so the words are noise; each still starts within the audio.
        Assert.NotEmpty(words);
        // Each word must have 0 ≤ start ≤ end and start ≤ 3 s, the tone's length.
        Assert.All(words, w => Assert.True(0 <= w.StartSec && w.StartSec <= w.EndSec && w.StartSec <= 3.0, $"{w.StartSec}-{w.EndSec}"));
        File.Delete(wav);
    }

    [Fact]
    public void Aligner_matches_plain_words_to_uthmani_ayahs_and_keeps_a_missed_word_in_its_chunk()
    {
        // 112:1-2 as Quran.com writes them; the transcript is plain text and misses "هو".
        var result = Align(
            Words(("قل", 0.0, 0.4), ("الله", 0.9, 1.3), ("أحد", 1.4, 1.9), ("الله", 2.5, 2.9), ("الصمد", 3.0, 3.6)),
            [new(1, "قُلْ هُوَ ٱللَّهُ أَحَدٌ".Split(' ')), new(2, "ٱللَّهُ ٱلصَّمَدُ".Split(' '))]);

        // The transcript matches 5 of the 6 Uthmani words: four in ayah 1 and two in ayah 2.
        Assert.Equal(5 / 6.0, result.Coverage, 3);
        // Each chunk runs from its first matched word to its last, and ayah 1 still shows its full
        // text with the unmatched word.
        Assert.Equal(new[] { (1, "قُلْ هُوَ ٱللَّهُ أَحَدٌ", 0.0, 1.9), (2, "ٱللَّهُ ٱلصَّمَدُ", 2.5, 3.6) },
            result.Chunks.Select(c => (c.AyahNumber, c.ArabicText, c.StartSec, c.EndSec)));
    }

    [Fact]
    public void Aligner_shows_a_repeated_phrase_once_in_the_merged_chunk()
    {
        // The reciter goes back over "ٱللَّهُ أَحَدٌ"; the repeat is merged into the ayah's chunk.
        var result = Align(
            Words(("قل", 0.0, 0.4), ("هو", 0.5, 0.8), ("الله", 0.9, 1.3), ("أحد", 1.4, 1.9), ("الله", 2.0, 2.3), ("أحد", 2.4, 2.9)),
            [new(1, "قُلْ هُوَ ٱللَّهُ أَحَدٌ".Split(' '))]);

        var chunk = Assert.Single(result.Chunks);
        // The chunk ends at 2.9 s, the end of the repeat, yet its text lists each word once.
        Assert.Equal(("قُلْ هُوَ ٱللَّهُ أَحَدٌ", 0.0, 2.9), (chunk.ArabicText, chunk.StartSec, chunk.EndSec));
    }

    private static List<TranscribedWord> Words(params (string Text, double Start, double End)[] words)
        => words.Select(w => new TranscribedWord(w.Start, w.End, w.Text)).ToList();
}
