/*
 * Turns one stored video request into an MP4 with a thumbnail, an SRT subtitle file and a
 * description text. ExecuteAsync loads the request and gathers page geometry per ayah. It fetches
 * each ayah's audio and decodes it with ffmpeg to raw PCM, then joins the PCM into one WAV whose
 * byte lengths give each item's duration. Those durations drive a list of ScreenState screens,
 * which are rendered to PNG frames in parallel, scheduled in an ffconcat list and encoded with the
 * WAV. ReportAsync saves progress through the one shared DbContext under a semaphore because
 * parallel workers call it, and every work file lives in a per-request temp directory removed in
 * the finally block.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Mushaf;
using Cyredex.Infrastructure.Persistence;
using FFMpegCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace Cyredex.Infrastructure.Jobs;

public partial class MushafVideoJob
{
    /// <summary>
    /// Shared by the main flow and by parallel progress callbacks, so every save goes through
    /// ReportAsync's lock.
    /// </summary>
    private readonly AppDbContext _db;
    private readonly IVerseCacheService _verseCache;
    private readonly IEveryAyahClient _everyAyah;
    private readonly MushafAssetService _mushafAssets;
    private readonly MushafFrameRenderer _frameRenderer;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;
    private readonly ILogger<MushafVideoJob> _logger;

    public MushafVideoJob(
        AppDbContext dbContext,
        IVerseCacheService verseCacheService,
        IEveryAyahClient everyAyahClient,
        MushafAssetService mushafAssets,
        MushafFrameRenderer frameRenderer,
        IHostEnvironment env,
        IConfiguration configuration,
        ILogger<MushafVideoJob> logger)
    {
        _db = dbContext;
        _verseCache = verseCacheService;
        _everyAyah = everyAyahClient;
        _mushafAssets = mushafAssets;
        _frameRenderer = frameRenderer;
        _env = env;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Encoder thread budget, read from Mushaf:EncoderThreads (1–16, default 2).
    /// </summary>
    private int EncoderThreads =>
        Math.Clamp(int.TryParse(_configuration["Mushaf:EncoderThreads"], out var t) ? t : 2, 1, 16);

    /// <summary>
    /// With 2 bytes per mono sample, one second of PCM is 96000 bytes; the duration math, the WAV
    /// header and the AAC encoder all use this rate.
    /// </summary>
    private const int SampleRate = 48000;
    private const int BytesPerSample = 2;
    /// <summary>
    /// Used both as the output frame rate and for the keyframe interval, where -g 250 gives one
    /// keyframe every 10 seconds.
    /// </summary>
    private const int Fps = 25;

    /// <summary>
    /// ffconcat entries longer than ~2 s are sliced into repeated frame
    /// entries, so the encoder decodes a still image roughly once a second
    /// instead of producing long runs of identical frames.
    /// </summary>
    private const double MaxPieceSec = 2.0;

    public async Task ExecuteAsync(int requestId)
    {
        // No token is ever cancelled here, so cancellation is observed only through the request's
        // Status: once at load and once after frame rendering.
        var ct = CancellationToken.None;
        var request = await _db.MushafVideoRequests.FirstOrDefaultAsync(r => r.Id == requestId, ct);
        // A missing request, or one already cancelled, ends the job before any directory is
        // created or any status is written.
        if (request == null || request.Status == VideoStatus.Cancelled)
            return;

        // The directory name depends only on the request id, so two runs of the same id would use
        // the same folder.
        var workDir = Path.Combine(_env.ContentRootPath, "wwwroot", "temp", $"mushaf_{requestId}");
        var outDir = Path.Combine(_env.ContentRootPath, "wwwroot", "generated");
        // This try/finally is the job's only temporary-file teardown.
        try
        {
            Directory.CreateDirectory(workDir);
            Directory.CreateDirectory(outDir);

            await ReportAsync(request, 2, "Duke filluar…", VideoStatus.Processing);

            // Reciters are matched by comparing integer values; when none matches, the raw
            // ReciterId text stands in as the display name.
            var reciter = await _db.Reciters.AsNoTracking().FirstOrDefaultAsync(r => (int)r.Code == (int)request.ReciterId, ct);
            var reciterName = reciter?.DisplayName ?? request.ReciterId.ToString();

            var surah = request.SurahNumber;
            var firstAyah = request.AyahStart;
            var lastAyah = request.AyahEnd;
            // The range is inclusive, e.g. ayahs 5 to 7 give 3; this count becomes AyahTotal on
            // every frame.
            var ayahCount = lastAyah - firstAyah + 1;

            await ReportAsync(request, 4, "Duke përgatitur faqet e Mushafit…");

            // ---------- 1. Glyph geometry (for highlight + audio mapping) ----------
            var fontMode = MushafAssetService.IsFontStyle(request.MushafStyle);
            var imageMode = MushafAssetService.IsImage1441Style(request.MushafStyle);
            var textMode = request.MushafStyle == "Text";
            var ayahGeom = new Dictionary<int, List<(int Page, int Weight, IReadOnlyList<GlyphBox> Boxes)>>();

            if (fontMode || imageMode || textMode)
            {
                // Page entries come from the font layout tables; they carry
                // a weight but no glyph boxes.
                foreach (var (ayah, page, weight) in
                    await _mushafAssets.GetFontAyahPagesAsync(surah, firstAyah, lastAyah, ct))
                {
                    // An ayah can span pages, so each ayah maps to a list with one entry per page
                    // it appears on.
                    if (!ayahGeom.TryGetValue(ayah, out var pageLines))
                        ayahGeom[ayah] = pageLines = new List<(int, int, IReadOnlyList<GlyphBox>)>();
                    pageLines.Add((page, weight, Array.Empty<GlyphBox>()));
                }
            }
            else
            {
                // Glyph mode: per ayah, pages are sorted ascending and the weight is the glyph
                // count on that page, e.g. 30 glyphs on page 5 and 10 on page 6 give that ayah's
                // audio a 75%/25% split.
                var glyphs = await _mushafAssets.GetGlyphsAsync(surah, firstAyah, lastAyah, ct);
                foreach (var ayahGroup in glyphs.GroupBy(g => g.Ayah))
                {
                    ayahGeom[ayahGroup.Key] = ayahGroup
                        .GroupBy(g => g.Page)
                        .OrderBy(g => g.Key)
                        .Select(g => (g.Key, g.Count(), (IReadOnlyList<GlyphBox>)g.ToList()))
                        .ToList();
                }
            }

            var audioItems = new List<(int Surah, int Ayah)>();
            // The opening formula is prepended as audio item (1,1) only when the range starts at
            // ayah 1 of a surah other than 1 and 9; this shifts every later audio index by one.
            bool bismillahInAudio = request.IncludeBismillah && firstAyah == 1 && surah != 1 && surah != 9;
            if (bismillahInAudio) audioItems.Add((1, 1));
            for (int a = firstAyah; a <= lastAyah; a++) audioItems.Add((surah, a));

            var mp3Paths = new string[audioItems.Count];
            for (int i = 0; i < audioItems.Count; i++)
            {
                mp3Paths[i] = await _everyAyah.GetAudioPathAsync(request.ReciterId, audioItems[i].Surah, audioItems[i].Ayah, ct);
                // Downloads run one after another; progress moves from 5 to 18 and is written
                // every tenth item and at the last, e.g. item 10 of 20 reports 5 + 6 = 11.
                if ((i + 1) % 10 == 0 || i + 1 == audioItems.Count)
                {
                    await ReportAsync(request,
                        5 + (int)((double)(i + 1) / audioItems.Count * 13),
                        $"Audio: ajeti {i + 1} nga {audioItems.Count}…");
                }
            }

            // ---------- 2. Decode each ayah's MP3 to 48 kHz mono PCM in parallel ----------
            var pcmPaths = new string[audioItems.Count];
            // Counted with Interlocked because two workers finish concurrently; each worker writes
            // only its own index in pcmPaths, so that array needs no lock.
            var done = 0;
            await Parallel.ForEachAsync(Enumerable.Range(0, audioItems.Count),
                new ParallelOptions { MaxDegreeOfParallelism = 2, CancellationToken = ct },
                async (i, token) =>
                {
                    var pcmPath = Path.Combine(workDir, $"a{i:D4}.pcm");
                    // -vn drops any embedded picture stream and the output is headerless mono
                    // s16le, so the file size alone gives the duration.
                    await RunFfmpegAsync(
                        $"-y -v error -i \"{mp3Paths[i]}\" -vn -ac 1 -ar {SampleRate} -f s16le \"{pcmPath}\"", token);
                    pcmPaths[i] = pcmPath;

                    var n = Interlocked.Increment(ref done);
                    if (n % 10 == 0 || n == audioItems.Count)
                    {
                        await ReportAsync(request,
                            18 + (int)((double)n / audioItems.Count * 12),
                            $"Audio: po përpunohet {n} nga {audioItems.Count}…");
                    }
                });

            // ---------- 3. Concatenate the PCM into one WAV, building the timeline ----------
            var durations = new double[audioItems.Count];
            var audioWav = Path.Combine(workDir, "audio.wav");

            await using (var wavOut = File.Create(audioWav))
            {
                // A 44-byte placeholder reserves room for the header, which can only be written
                // once the total data length is known.
                wavOut.Write(new byte[44]);
                for (int i = 0; i < pcmPaths.Length; i++)
                {
                    await using var pcm = File.OpenRead(pcmPaths[i]);
                    // Duration is bytes divided by 96000, e.g. 480000 bytes give 5.0 s; durations
                    // stays index-aligned with audioItems.
                    durations[i] = pcm.Length / (double)(SampleRate * BytesPerSample);
                    await pcm.CopyToAsync(wavOut, ct);
                }

                var dataLength = wavOut.Length - 44L;
                wavOut.Position = 0;
                // Rewinds to the start and overwrites the placeholder with the real sizes.
                WriteWavHeader(wavOut, dataLength);
            }

            // Delete failures are ignored here; the whole work directory is removed in the finally
            // block anyway.
            foreach (var tmp in pcmPaths) TryDelete(tmp);

            await ReportAsync(request, 32, "Duke marrë përkthimin…");

            // ---------- 4. Build the screen timeline ----------
            var states = new List<ScreenState>();

            // Page of the first ayah's first geometry entry; screens without
            // geometry of their own fall back to the current page.
            var first = ayahGeom.TryGetValue(firstAyah, out var firstHits) && firstHits.Count > 0
                ? firstHits[0].Page
                : 1;

            // Index into durations; it advances once for the opening formula and once per ayah, so
            // it stays aligned with audioItems.
            int audioPos = 0;

            // Text mode shows the QPC Hafs text of each ayah.
            var textMushaf = textMode ? await _mushafAssets.GetQpcHafsTextAsync(surah, ct) : null;

            if (bismillahInAudio)
            {
                var bismillahVerse = await _verseCache.GetVerseAsync(1, 1, request.AlbanianEdition, ct);
                // In text mode the formula's Arabic is ayah 1 of surah 1 with its trailing
                // Arabic-Indic ayah number stripped by the regex.
                var bismillahArabic = textMode
                    ? TrailingAyahNumber().Replace((await _mushafAssets.GetQpcHafsTextAsync(1, ct))[1], "")
                    : null;
                // The formula screen has no ayah number, AyahIndex 0 and no highlight, and is
                // shown on the first ayah's page.
                states.Add(new ScreenState(
                    Page: first,
                    Highlight: [],
                    Ayah: null,
                    AyahIndex: 0,
                    Translation: bismillahVerse.Text,
                    DurationSec: durations[audioPos++],
                    Arabic: bismillahArabic));
            }

            // Last page actually shown; ayahs with no geometry reuse it so the page does not jump.
            int curPage = first;

            for (int a = firstAyah; a <= lastAyah; a++)
            {
                var verse = await _verseCache.GetVerseAsync(surah, a, request.AlbanianEdition, ct);
                var audioDur = durations[audioPos];

                var hits = ayahGeom.GetValueOrDefault(a) ?? new List<(int Page, int Weight, IReadOnlyList<GlyphBox> Boxes)>();
                if (hits.Count == 0)
                {
                    // No geometry found: a single screen on the current page, no highlight.
                    hits = new List<(int Page, int Weight, IReadOnlyList<GlyphBox> Boxes)>
                    {
                        (curPage, 1, Array.Empty<GlyphBox>())
                    };
                }

                if (textMode)
                {
                    // Text mode: Arabic and translation are paginated together;
                    // screen time follows the Arabic length.
                    var screens = _frameRenderer.PaginateTextScreen(textMushaf![a], verse.Text);
                    // Each screen counts as at least one character, so the total is never zero.
                    var chars = (double)Math.Max(1, screens.Sum(s => Math.Max(1, s.Item1.Length)));
                    double acc = 0;
                    for (int ti = 0; ti < screens.Count; ti++)
                    {
                        var (arabic, translation) = screens[ti];
                        // The last screen takes the remainder, so the screens sum exactly to the
                        // ayah's audio; e.g. 6 s over screens of 100 and 50 Arabic characters
                        // gives 4 s and 2 s.
                        var portion = ti == screens.Count - 1
                            ? audioDur - acc
                            : audioDur * (Math.Max(1, arabic.Length) / chars);
                        acc += portion;
                        states.Add(new ScreenState(
                            Page: hits[0].Page,
                            Highlight: [],
                            Ayah: a,
                            AyahIndex: a - firstAyah + 1,
                            Translation: translation,
                            DurationSec: portion,
                            Arabic: arabic));
                    }

                    // Text screens all carry the first page, but curPage follows the ayah's last
                    // page.
                    curPage = hits[^1].Page;
                }
                else
                {
                    // Geometry slices share the ayah's audio by weight; translation
                    // pages share it by length. Screens change at every boundary of either.
                    var weightTotal = (double)hits.Sum(h => h.Weight);
                    var sliceEnds = new List<double>();
                    double accum = 0;
                    foreach (var hit in hits)
                    {
                        accum += audioDur * (hit.Weight / weightTotal);
                        sliceEnds.Add(accum);
                    }

                    sliceEnds[^1] = audioDur; // absorb any floating rounding

                    // The attribution is left out of the translation pages in font mode.
                    var translationScreens = _frameRenderer.PaginateTranslation(verse.Text, includeAttribution: !fontMode);
                    var charTotal = (double)Math.Max(1, translationScreens.Sum(s => s.Length));
                    var pageEnds = new List<double>();
                    accum = 0;
                    foreach (var segment in translationScreens)
                    {
                        accum += audioDur * (Math.Max(1, segment.Length) / charTotal);
                        pageEnds.Add(accum);
                    }

                    pageEnds[^1] = audioDur;

                    // Merges the two sorted end-time lists; each step emits a screen up to the
                    // nearer boundary and advances whichever list ends there. E.g. slice ends 6
                    // and 9 with page ends 4 and 9 give [0,4) first page and first text, [4,6)
                    // first page and second text, and [6,9) second page and second text.
                    double tstart = 0;
                    int i = 0, j = 0;
                    while (i < hits.Count && j < translationScreens.Count)
                    {
                        var end = Math.Min(sliceEnds[i], pageEnds[j]);
                        // Intervals under half a millisecond produce no screen, but tstart still
                        // advances, so later screens keep their timing.
                        if (end - tstart > 0.0005)
                        {
                            var slice = hits[i];
                            states.Add(new ScreenState(
                                Page: slice.Page,
                                Highlight: slice.Boxes,
                                Ayah: a,
                                AyahIndex: a - firstAyah + 1,
                                Translation: translationScreens[j],
                                DurationSec: end - tstart));
                            curPage = slice.Page;
                        }

                        tstart = end;
                        // The small tolerance lets both lists advance when their boundaries
                        // coincide; both last ends were set to audioDur, so both lists finish on
                        // the same step.
                        if (sliceEnds[i] <= end + 1e-9)
                            i++;
                        if (pageEnds[j] <= end + 1e-9)
                            j++;
                    }
                }

                audioPos++;
            }

            // ---------- 5. Render PNG frames + ffconcat (precise durations) ----------
            var frames = new string[states.Count];
            var pageImages = new Dictionary<int, string>();
            var fontPages = new Dictionary<int, MushafFontPage>();
            // Image mode: the 1441 page PNG + page layout geometry.
            var pages1441 = new Dictionary<int, (Mushaf1441Page Page, MushafPageLayout Layout)>();

            // Page assets are loaded one by one before the parallel render, so workers only read
            // these dictionaries; text mode loads none.
            var pageNumbers = states.Select(s => s.Page).Distinct().ToList();
            if (imageMode)
                await ReportAsync(request, 32, "Duke përgatitur faqet e Mushafit 1441 (herën e parë shkarkohet Mushafi zyrtar, 137 MB)…");
            foreach (var pageNumber in textMode ? new List<int>() : pageNumbers)
            {
                if (fontMode)
                {
                    fontPages[pageNumber] = await _mushafAssets.GetFontPageAsync(pageNumber, request.MushafStyle, ct);
                }
                else if (imageMode)
                {
                    var page = await _mushafAssets.GetImage1441PageAsync(pageNumber, ct);
                    var layout = await _mushafAssets.GetPageLayoutAsync(pageNumber, ct);
                    pages1441[pageNumber] = (page, layout);
                }
                else
                {
                    pageImages[pageNumber] = await _mushafAssets.GetPageImagePathAsync(pageNumber, ct);
                }
            }

            // The frames are independent; render them in parallel.
            var rendered = 0;
            // Uses half the processor count, clamped to 1 through 4, e.g. 8 cores give 4 and 1
            // core gives 1.
            await Parallel.ForEachAsync(Enumerable.Range(0, states.Count),
                new ParallelOptions { MaxDegreeOfParallelism = Math.Clamp(Environment.ProcessorCount / 2, 1, 4), CancellationToken = ct },
                async (i, token) =>
                {
                    var frame = states[i];
                    var framePath = Path.Combine(workDir, $"f{i:D4}.png");
                    _frameRenderer.RenderToFile(new MushafFrameSpec(
                        PageNumber: frame.Page,
                        SurahNumber: surah,
                        AyahNumber: frame.Ayah,
                        AyahIndex: frame.AyahIndex,
                        AyahTotal: ayahCount,
                        Translation: frame.Translation,
                        ReciterName: reciterName,
                        Theme: request.Theme,
                        PanelStyle: request.PanelStyle,
                        HighlightOn: request.HighlightAyah,
                        PageImagePath: fontMode || textMode ? null : imageMode ? pages1441[frame.Page].Page.ImagePath : pageImages[frame.Page],
                        Highlight: frame.Highlight,
                        FontPage: fontMode ? fontPages[frame.Page] : null,
                        ImageHighlight: imageMode && frame.Ayah is { } ayahNumber
                            ? MushafAssetService.Ayah1441Highlight(pages1441[frame.Page].Page, pages1441[frame.Page].Layout, surah, ayahNumber)
                            : null,
                        Attribution: imageMode ? "Mushafi i Medinës 1441H · Kompleksi i Mbretit Fahd (KFGQPC)" : null,
                        TextOnly: textMode,
                        ArabicText: frame.Arabic), framePath);
                    frames[i] = framePath;

                    // Rendering progress moves from 32 to 50 percent.
                    var n = Interlocked.Increment(ref rendered);
                    if (n % 10 == 0 || n == states.Count)
                    {
                        await ReportAsync(request,
                            32 + (int)((double)n / states.Count * 18),
                            $"Kuadrot: {n} nga {states.Count}…");
                    }
                });

            // Re-check cancellation (the entity was loaded before the renders).
            await _db.Entry(request).ReloadAsync(ct);
            if (request.Status == VideoStatus.Cancelled) { await ReportAsync(request, request.ProgressPercent, "Anuluar"); return; }

            var concatListPath = Path.Combine(workDir, "frames.ffconcat");
            var listBuilder = new StringBuilder("ffconcat version 1.0\n");
            var startAt = 0.0;
            var lastWritten = 0.0;
            for (int i = 0; i < states.Count; i++)
            {
                // Divide into fixed slices before rounding, so the rounded
                // schedule sums to the exact timeline total.
                var pieces = Math.Max(1, (int)Math.Ceiling(states[i].DurationSec / MaxPieceSec));
                var slice = states[i].DurationSec / pieces;
                for (int p = 1; p <= pieces; p++)
                {
                    startAt += slice;
                    var boundary = Math.Round(startAt, 3);
                    var dur = Math.Max(0.001, boundary - lastWritten);
                    lastWritten = boundary;

                    listBuilder.Append("file '").Append(Path.GetFileName(frames[i])).Append("'\n");
                    listBuilder.Append("duration ").Append(dur.ToString("0.000", CultureInfo.InvariantCulture)).Append('\n');
                }
            }

            // The last frame is listed once more without a duration, the usual concat-demuxer
            // pattern, so the final duration line takes effect.
            listBuilder.Append("file '").Append(Path.GetFileName(frames[^1])).Append("'\n");

            await File.WriteAllTextAsync(concatListPath, listBuilder.ToString(), ct);

            // Each ayah's screens were sized to sum to its audio, so this also matches the
            // timeline length, apart from dropped sub-millisecond intervals.
            var totalSec = durations.Sum();

            // ---------- 6. Encode the final video ----------
            var outputFileName = $"mushaf_{requestId}.mp4";
            var outputFullPath = Path.Combine(outDir, outputFileName);

            await ReportAsync(request, 50, "Duke koduar videon…");
            var ffmpegArgs = new StringBuilder();
            // -progress pipe:1 writes key=value lines to stdout, which the callback below parses.
            ffmpegArgs.Append("-y -v error -nostats -progress pipe:1 ");
            ffmpegArgs.Append($"-f concat -safe 0 -i \"{concatListPath}\" "); // video
            ffmpegArgs.Append($"-i \"{audioWav}\" ");                          // audio
            ffmpegArgs.Append($"-map 0:v -map 1:a ");
            // Converts the variable per-image timing of the concat input into constant 25 fps
            // output.
            ffmpegArgs.Append($"-vf \"format=yuv420p,fps={Fps}\" ");
            ffmpegArgs.Append($"-c:v libx264 -preset veryfast -tune stillimage -crf 20 -g {Fps * 10} -profile:v high ");
            var threads = EncoderThreads;
            ffmpegArgs.Append($"-threads {threads} -filter_threads 1 ");
            ffmpegArgs.Append($"-c:a aac -b:a 192k -ar {SampleRate} ");
            // -shortest and -t both cap the output at the audio length.
            ffmpegArgs.Append($"-movflags +faststart -shortest ");
            ffmpegArgs.Append($"-t {totalSec.ToString("0.000", CultureInfo.InvariantCulture)} ");
            ffmpegArgs.Append($"\"{outputFullPath}\"");

            var args = ffmpegArgs.ToString();
            var lastReported = 50;
            // Encoding progress maps to 50 to 95 percent and is saved only after a gain of at
            // least 3 points. E.g. with totalSec 100, out_time_us=40000000 gives 50 + 18 = 68.
            await RunFfmpegAsync(args, ct, async line =>
            {
                if (line.StartsWith("out_time_us=", StringComparison.Ordinal)
                    && long.TryParse(line["out_time_us=".Length..], out var us)
                    && totalSec > 0)
                {
                    var p = 50 + (int)Math.Clamp(us / 1_000_000.0 / totalSec * 45, 0, 45);
                    if (p >= lastReported + 3)
                    {
                        lastReported = p;
                        await ReportAsync(request, p, $"Duke koduar videon… {TimeSpan.FromSeconds(us / 1_000_000.0):hh\\:mm\\:ss}");
                    }
                }
            });

            // A zero exit code is already required by RunFfmpegAsync; this also rejects a missing
            // or empty file.
            if (!File.Exists(outputFullPath) || new FileInfo(outputFullPath).Length == 0)
                throw new InvalidOperationException("FFmpeg nuk prodhoi videon.");

            await ReportAsync(request, 96, "Duke përgatitur përshkrimin dhe titrat…");
            var thumbFileName = $"mushaf_{requestId}_thumb.png";
            // The thumbnail is the first ayah screen, skipping the formula screen; if there is
            // none, index -1 becomes 0.
            var moFirstScreen = states.FindIndex(s => s.Ayah.HasValue);
            File.Copy(frames[Math.Max(0, moFirstScreen)], Path.Combine(outDir, thumbFileName), overwrite: true);

            var srtFileName = $"mushaf_{requestId}.sq.srt";
            // Written as UTF-8 without a byte order mark.
            await File.WriteAllTextAsync(
                Path.Combine(outDir, srtFileName),
                BuildSrt(states),
                new UTF8Encoding(encoderShouldEmitUTF8Identifier: false),
                ct);

            request.YouTubeDescription = BuildDescription(request, states, reciterName);
            // Stored as web paths relative to wwwroot, matching the outDir location.
            request.OutputFilePath = $"/generated/{outputFileName}";
            request.ThumbnailPath = $"/generated/{thumbFileName}";
            request.SubtitlesSrtPath = $"/generated/{srtFileName}";
            request.DurationSec = Math.Round(totalSec, 2);
            request.ErrorMessage = null;

            // This save also persists the output fields assigned just above, since ReportAsync
            // saves the whole context.
            await ReportAsync(request, 100, "Gati!", VideoStatus.Completed);
            _logger.LogInformation("Mushaf job {Id}: done — {Sec:0}s, {States} states", requestId, totalSec, states.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Mushaf job {Id} failed", requestId);
            // The stored message is cut to its first 1900 characters.
            request.ErrorMessage = ex.Message.Length > 1900 ? ex.Message[..1900] : ex.Message;
            await ReportAsync(request, 100, "Dështoi", VideoStatus.Failed);
        }
        finally
        {
            try
            {
                // Runs on success, failure and the cancelled return alike; a failed delete is only
                // logged.
                if (Directory.Exists(workDir)) Directory.Delete(workDir, true);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Mushaf job {Id}: temp cleanup failed", requestId);
            }
        }
    }

    // Progress writes come from parallel workers; they are serialized and
    // best-effort, so a failed progress save never fails the video.
    private readonly SemaphoreSlim _reportLock = new(1, 1);

    /// <summary>
    /// Percent is clamped to 0 to 100 and status changes only when one is given. SaveChangesAsync
    /// writes every pending change on the shared context, not just the progress fields, and any
    /// error is logged at debug level and swallowed.
    /// </summary>
    private async Task ReportAsync(MushafVideoRequest request, int percent, string message,
        VideoStatus? status = null)
    {
        await _reportLock.WaitAsync();
        try
        {
            request.ProgressPercent = Math.Clamp(percent, 0, 100);
            request.ProgressMessage = message;
            if (status.HasValue) request.Status = status.Value;
            request.UpdatedAt = DateTime.UtcNow;
            await _db.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Mushaf progress save failed for {Id}", request.Id);
        }
        finally { _reportLock.Release(); }
    }

    /// <summary>
    /// Writes the 44-byte PCM header: RIFF size is 36 plus the data length, then a 16-byte fmt
    /// chunk for format 1, one channel, 48000 Hz, byte rate 96000, block align 2 and 16 bits. E.g.
    /// 10 s of audio gives data 960000 and RIFF 960036. The int cast keeps the low 32 bits, so a
    /// clamped size is written as 0xFFFFFFFF.
    /// </summary>
    private static void WriteWavHeader(Stream s, long dataLength)
    {
        using var w = new BinaryWriter(s, Encoding.ASCII, leaveOpen: true);
        w.Write("RIFF"u8.ToArray());
        w.Write((int)Math.Min(uint.MaxValue, 36 + dataLength));
        w.Write("WAVE"u8.ToArray());
        w.Write("fmt "u8.ToArray());
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(SampleRate);
        w.Write(SampleRate * BytesPerSample);
        w.Write((short)BytesPerSample);
        w.Write((short)(BytesPerSample * 8));
        w.Write("data"u8.ToArray());
        w.Write((int)Math.Min(uint.MaxValue, dataLength));
    }

    /// <summary>
    /// Uses the binary folder configured in FFMpegCore's global options, adding the .exe suffix on
    /// Windows.
    /// </summary>
    private static string FfmpegExe()
    {
        return Path.Combine(
            GlobalFFOptions.Current.BinaryFolder,
            OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg");
    }

    /// <summary>
    /// Both output streams are redirected and drained concurrently, so a full pipe cannot stall
    /// ffmpeg. stderr is kept whole for the error text, and stdout lines are passed one at a time
    /// to the optional callback.
    /// </summary>
    private static async Task RunFfmpegAsync(string args, CancellationToken ct, Func<string, Task>? onStdoutLine = null)
    {
        var psi = new ProcessStartInfo
        {
            FileName = FfmpegExe(),
            Arguments = args,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true
        };

        using var proc = Process.Start(psi) ?? throw new InvalidOperationException("FFmpeg nuk u nis.");

        var stderrTask = proc.StandardError.ReadToEndAsync(ct);
        var stdoutTask = Task.Run(async () =>
        {
            string? line;
            while ((line = await proc.StandardOutput.ReadLineAsync(ct)) != null)
            {
                if (onStdoutLine != null)
                    await onStdoutLine(line);
            }
        }, ct);

        // On cancellation the process tree is killed, best effort, before the exception is
        // rethrown.
        try { await proc.WaitForExitAsync(ct); }
        catch (OperationCanceledException)
        {
            try { proc.Kill(entireProcessTree: true); } catch (Exception) { }
            throw;
        }
        await Task.WhenAll(stderrTask, stdoutTask);

        if (proc.ExitCode != 0)
        {
            var err = stderrTask.Result.Trim();
            // Only the last 600 characters of stderr go into the exception.
            throw new InvalidOperationException($"FFmpeg dështoi (kodi {proc.ExitCode}): {(err.Length > 600 ? err[^600..] : err)}");
        }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); } catch { }
    }

    private static string Timestamp(double sec, bool forSrt)
    {
        // Negative times become zero. E.g. 3725.5 s gives "01:02:05,500" for SRT, and "1:02:05"
        // for chapters; under an hour, chapters use "MM:SS".
        var t = TimeSpan.FromSeconds(Math.Max(0, sec));
        return forSrt
            ? $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00},{t.Milliseconds:000}"
            : t.TotalHours >= 1 ? $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}" : $"{t.Minutes:00}:{t.Seconds:00}";
    }

    /// <summary>
    /// Cue times are running sums of screen durations, so they follow the same timeline as the
    /// video. Screens of one ayah split across pages but sharing a translation become a single cue,
    /// and ayah cues are prefixed with the ayah number.
    /// </summary>
    private static string BuildSrt(IReadOnlyList<ScreenState> states)
    {
        var sb = new StringBuilder();
        double t = 0;
        int cue = 1;
        for (int i = 0; i < states.Count; i++)
        {
            var t0 = t;
            // Consecutive screens with the same ayah and translation form one cue.
            var curr = states[i];
            double span = 0;
            int j = i;

            while (j < states.Count && states[j].Ayah == curr.Ayah && states[j].Translation == curr.Translation)
            {
                span += states[j].DurationSec;
                j++;
            }
            t += span;
            var text = MushafFrameRenderer.CleanTranslation(curr.Translation);
            if (curr.Ayah is { } ayah) text = $"({ayah}) {text}";
            sb.Append(cue++).Append('\n')
              .Append(Timestamp(t0, forSrt: true)).Append(" --> ").Append(Timestamp(t, forSrt: true)).Append('\n')
              .Append(text).Append("\n\n");
            // j is always past i because a screen matches itself, so the loop's increment resumes
            // at the first unmatched screen.
            i = j - 1;
        }

        return sb.ToString();
    }

    /// <summary>
    /// One timed screen: Page is the Mushaf page, AyahIndex is the 1-based position in the range (0
    /// for the formula screen), and Arabic is set only in text mode.
    /// </summary>
    private sealed record ScreenState(
        int Page,
        IReadOnlyList<GlyphBox> Highlight,
        int? Ayah,
        int AyahIndex,
        string Translation,
        double DurationSec,
        string? Arabic = null);

    /// <summary>
    /// Unknown edition codes are shown as given.
    /// </summary>
    private static string EditionLabel(string edition) => edition switch
    {
        "sq.nahi" => "Hasan Efendi Nahi",
        "sq.ahmeti" => "Sherif Ahmeti",
        "sq.mehdiu" => "Feti Mehdiu",
        _ => edition
    };

    /// <summary>
    /// Chapter timestamps are rebuilt from the same screen durations as the video and subtitles.
    /// </summary>
    private static string BuildDescription(
        MushafVideoRequest r, IReadOnlyList<ScreenState> states, string reciterName)
    {
        var surahName = QuranMetadata.LatinName(r.SurahNumber);
        var ayahText = r.AyahStart == r.AyahEnd ? $"ajeti {r.AyahStart}" : $"ajetet {r.AyahStart}–{r.AyahEnd}";
        var sb = new StringBuilder();

        sb.Append($"Surja {surahName} ({r.SurahNumber}), {ayahText} — me përkthim shqip ({EditionLabel(r.AlbanianEdition)}).\n");
        sb.Append($"Recituesi: {reciterName}.\n\n");

        // Time-coded chapters, one per Mushaf page with its ayah range. Pages
        // shown for less than 10 s are merged into the previous chapter, and
        // chapters are listed only when there are at least three.
        var pageRuns = new List<(double T, int Page, int FromAyah, int ToAyah)>();
        double ct = 0;
        foreach (var s in states)
        {
            // The formula screen, which has no ayah, is counted as the first requested ayah.
            var ayahNum = s.Ayah ?? r.AyahStart;
            // A page that reappears after another page starts a new run instead of extending its
            // earlier one.
            if (pageRuns.Count == 0 || pageRuns[^1].Page != s.Page)
                pageRuns.Add((ct, s.Page, ayahNum, ayahNum));
            else
                pageRuns[^1] = pageRuns[^1] with { ToAyah = ayahNum };
            ct += s.DurationSec;
        }

        var total = ct;
        var coalesced = new List<(double T, int Page, int FromAyah, int ToAyah)>();
        for (int i = 0; i < pageRuns.Count; i++)
        {
            // A run lasts until the next run starts, or until the end for the last one. A short
            // run only extends the previous chapter's ayah range, and the first run is always
            // kept. E.g. runs at 0, 25 and 30 s in 60 s merge the 5 s middle run, leaving two
            // chapters, so no list is printed.
            var end = i + 1 < pageRuns.Count ? pageRuns[i + 1].T : total;
            if (coalesced.Count > 0 && (end - pageRuns[i].T) < 10.0)
                coalesced[^1] = coalesced[^1] with { ToAyah = pageRuns[i].ToAyah };
            else
                coalesced.Add(pageRuns[i]);
        }

        if (coalesced.Count >= 3)
        {
            sb.Append("Kapitujt:\n");
            foreach (var p in coalesced)
            {
                var range = p.FromAyah == p.ToAyah ? $"{r.SurahNumber}:{p.FromAyah}" : $"{r.SurahNumber}:{p.FromAyah}–{p.ToAyah}";
                sb.Append(Timestamp(p.T, forSrt: false)).Append($" Faqja {p.Page} ({range})\n");
            }
            sb.Append('\n');
        }

        sb.Append("Burimet:\n");
        sb.Append($"• Recitimi: {reciterName} — EveryAyah.com\n");
        sb.Append($"• Përkthimi shqip: {EditionLabel(r.AlbanianEdition)}\n");
        // The source line is chosen by style in this order: text, 1441 image, font, then page
        // images; the "Plain" font style cites a different edition year.
        sb.Append(r.MushafStyle == "Text"
            ? "• Teksti arab: Quran.com (kodimi QPC Hafs), shkruar me fontin KFGQPC Uthmanic Hafs të Kompleksit të Mbretit Fahd\n"
            : MushafAssetService.IsImage1441Style(r.MushafStyle)
            ? "• Faqet e Mushafit: Mushafi i Medinës, botimi 1441H — Mushafi dixhital zyrtar i Kompleksit të Mbretit Fahd për Shtypjen e Mushafit (KFGQPC)\n"
            : MushafAssetService.IsFontStyle(r.MushafStyle)
            ? "• Faqet e Mushafit: Mushafi i Medinës (" + (r.MushafStyle == "Plain" ? "1421H" : "1441H") + "), fontet e Kompleksit të Mbretit Fahd (KFGQPC), përmes Quran.com\n"
            : "• Faqet e Mushafit: Mushafi i Medinës, Kompleksi i Mbretit Fahd (KFGQPC), përmes Quran.com\n");
        sb.Append("\nPërgatitur me Frymëzim.");
        return sb.ToString();
    }

    /// <summary>
    /// Matches Arabic-Indic digits, with any surrounding whitespace, at the end of the string; the
    /// source-generated regex is why the class is partial.
    /// </summary>
    [GeneratedRegex(@"\s*[٠-٩]+\s*$")]
    private static partial Regex TrailingAyahNumber();
}
