/*
 * Helpers for the video controller: admin checks, YouTube link checks and audio download, seeding
 * of system background assets, and text timing and phrase splitting for verse subtitles. A YouTube
 * download fetches the best audio-only stream with YoutubeExplode, then either converts it with
 * FFmpeg or copies it to the target path. For timing, GetVerseWeightDurationsAsync scores each
 * verse with GetTextTimingWeight, while DeterminePhraseCount and SplitIntoPhraseChunks decide how
 * one verse's text is cut into phrases. The Normalize methods map free-form style input onto a
 * fixed set of values with a default, so stored settings stay within known options.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Constants;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Cyredex.Web.Authorization;
using FFMpegCore;
using Cyredex.Infrastructure;
using Cyredex.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    /// <summary>
    /// Extensions accepted for uploaded media, compared case-insensitively, so ".MP4" matches as
    /// well; it covers both audio and video formats.
    /// </summary>
    private static readonly HashSet<string> AllowedAudioVideoExts =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ".mp3",".wav",".aac",".m4a",".m4b",".ogg",".oga",".opus",
            ".flac",".wma",".aiff",".aif",".amr",".mpeg",".mpga",".mp2",
            ".mp1",".mp4",".mov",".mkv",".webm",".avi",".mpg",".m4v",
            ".3gp",".flv",".ts",".wmv"
        };

    /// <summary>
    /// The video-only subset of the accepted extensions, also case-insensitive; audio types such as
    /// ".mp3" are not in it.
    /// </summary>
    private static readonly HashSet<string> VideoExts =
        new(StringComparer.OrdinalIgnoreCase)
            { ".mp4",".mov",".mkv",".webm",".avi",".mpg",".m4v",".3gp",".flv",".ts",".wmv" };

    /// <summary>
    /// Built-in desktop backgrounds as file name and display label. A name containing "oriental" is
    /// seeded as Islamic with tag "oriental"; the .mp4 entries become Abstract with tag "gradient".
    /// </summary>
    private static readonly (string FileName, string DisplayName)[] DesktopBuiltInBackgrounds =
    {
        ("bg_oriental_smerald.jpg", "Oriental · Smerald"),
        ("bg_oriental_nate.jpg", "Oriental · Mihrab natë"),
        ("bg_oriental_bordo.jpg", "Oriental · Bordo rozetë"),
        ("bg_oriental_qymyr.jpg", "Oriental · Qymyr"),
        ("bg_oriental_gurkali.jpg", "Oriental · Gurkali"),
        ("bg_oriental_vjollce.jpg", "Oriental · Vjollcë yje"),
        ("bg_oriental_kafe.jpg", "Oriental · Mushrabije"),
        ("bg_oriental_blu.jpg", "Oriental · Blu e thellë"),
        ("bg_night_blue.mp4", "Gradient · Blu e natës"),
        ("bg_deep_purple.mp4", "Gradient · Vjollcë"),
        ("bg_forest_night.mp4", "Gradient · Pyll në natë"),
        ("bg_warm_desert.mp4", "Gradient · Shkretëtirë")
    };

    /// <summary>
    /// True for an org super admin of the current membership's organization or for the global Admin
    /// role; an anonymous user gets false before any membership lookup.
    /// </summary>
    private async Task<bool> IsAdminUserAsync()
    {
        var userId = User.GetUserId();
        if (string.IsNullOrEmpty(userId)) return false;
        // With no membership the organization id is null, and the role check on the next line
        // still applies.
        var orgId = (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted))?.OrganizationId;
        return User.IsOrgSuperAdmin(orgId) || User.IsInRole(AppRoles.Admin);
    }

    private static bool IsValidYoutubeUrl(string url) => System.Text.RegularExpressions.Regex.IsMatch(
        url,
        @"^(https?://)?(www\.)?(youtube\.com/(watch\?.*v=|shorts/|live/)|youtu\.be/)[\w\-]{11}",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>
    /// Returns outputPath on success and null on any failure; when tempData is given, the failure
    /// reason is stored under "Error" for the next request.
    /// </summary>
    internal static async Task<string?> DownloadYoutubeAudioAsync(string url, string outputPath, Microsoft.AspNetCore.Mvc.ViewFeatures.ITempDataDictionary? tempData = null)
    {
        try
        {
            var yt = new YoutubeClient();
            var streamManifest = await yt.Videos.Streams.GetManifestAsync(url);

            // Merr audio stream me bitrate-in më të lartë
            var audioStreamInfo = streamManifest
                .GetAudioOnlyStreams()
                .OrderByDescending(s => s.Bitrate)
                .FirstOrDefault();

            if (audioStreamInfo == null)
            {
                tempData?["Error"] = "Nuk u gjet audio stream në këtë video YouTube.";
                return null;
            }

            var youtubeTempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "youtube");
            System.IO.Directory.CreateDirectory(youtubeTempDir);
            // A fresh GUID in the name keeps parallel downloads from sharing a temp file; the .m4a
            // name is fixed whatever the stream's container is.
            var tempFile = System.IO.Path.Combine(youtubeTempDir, $"yt_{Guid.NewGuid():N}.m4a");

            try
            {
                await yt.Videos.Streams.DownloadAsync(audioStreamInfo, tempFile);

                // Konverto në MP3 nëse kërkohet
                if (outputPath.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                {
                    await FFMpegArguments
                        .FromFileInput(tempFile)
                        .OutputToFile(outputPath, true)
                        .ProcessAsynchronously();
                }
                else
                {
                    System.IO.File.Copy(tempFile, outputPath, true);
                }
            }
            finally
            {
                // The temp file is removed after the conversion or copy, and also when either throws.
                if (System.IO.File.Exists(tempFile))
                    System.IO.File.Delete(tempFile);
            }

            return outputPath;
        }
        catch (Exception ex)
        {
            tempData?["Error"] = $"Gabim gjatë shkarkimit: {ex.Message}";
            return null;
        }
    }

    public sealed record SaveDraftRequest(string ChunksJson, string? ReciterName);
    public sealed record TrimPreviewRequest(double Start, double End);
    /// <summary>
    /// Bundles the background, watermark and end-screen choice lists so they can be passed around
    /// as one value.
    /// </summary>
    private sealed record ReviewChoicesData(
        List<BackgroundChoiceViewModel> Backgrounds,
        List<WatermarkChoiceViewModel> Watermarks,
        List<EndScreenChoiceViewModel> EndScreens);

    /// <summary>
    /// Desktop installs seed the fixed built-in list per organization; other hosts seed every .mp4
    /// in the backgrounds folder.
    /// </summary>
    private async Task EnsureBackgroundsSeededAsync()
    {
        if (_config.IsDesktop())
        {
            await EnsureDesktopBuiltInBackgroundsAsync();
        }
        else
        {
            await SeedGradientBackgroundsAsync();
        }
    }

    /// <summary>Desktop: sigurohu që desktop built-in (oriental) bgs ekzistojnë për org-in.</summary>
    private async Task EnsureDesktopBuiltInBackgroundsAsync()
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        // Without a membership there is no organization to own the rows, so nothing is seeded.
        if (membership is null) return;
        var orgId = membership.OrganizationId;

        var bgDir = System.IO.Path.Combine(_env.WebRootPath, "backgrounds");
        var names = DesktopBuiltInBackgrounds.Select(o => o.FileName).ToList();
        // One query returns the built-in names this organization already has, so each file is
        // inserted at most once per organization.
        var existing = await _context.BackgroundAssets
            .Where(b => b.OrganizationId == orgId && names.Contains(b.FileName))
            .Select(b => b.FileName)
            .ToListAsync();

        var seeded = false;
        foreach (var (fileName, displayName) in DesktopBuiltInBackgrounds)
        {
            if (existing.Contains(fileName)) continue;
            // Entries whose file is missing on disk are skipped, so a file added later is seeded
            // on a later call.
            if (!System.IO.File.Exists(System.IO.Path.Combine(bgDir, fileName))) continue;

            _context.BackgroundAssets.Add(new BackgroundAsset
            {
                FileName = fileName,
                DisplayName = displayName,
                BackgroundType = fileName.Contains("oriental")
                        ? BackgroundType.Islamic
                        : BackgroundType.Abstract,
                IsActive = true,
                UserId = null,                // sistem: i gjithë organizata
                OrganizationId = orgId,
                Tag = fileName.Contains("oriental") ? "oriental" : "gradient"
            });
            seeded = true;
        }

        // SaveChanges runs only when at least one row was added.
        if (seeded) await _context.SaveChangesAsync();
    }

    /// <summary>Shton si background sistemi çdo .mp4 nga wwwroot/backgrounds nëse nuk ka ende asnjë aktiv.</summary>
    private async Task SeedGradientBackgroundsAsync()
    {
        // Any active asset without a user, in any organization, stops seeding, so this runs only
        // while no such row exists.
        var hasAny = await _context.BackgroundAssets.AnyAsync(b => b.IsActive && b.UserId == null);
        if (hasAny) return;

        var root = System.IO.Path.Combine(_env.WebRootPath, "backgrounds");
        if (!System.IO.Directory.Exists(root)) return;

        // Only .mp4 files directly in the folder are taken, not those in subfolders.
        var files = System.IO.Directory.EnumerateFiles(root, "*.mp4").ToList();
        if (files.Count == 0) return;

        foreach (var path in files)
        {
            // The display name is the file name without extension and with underscores as spaces,
            // e.g. "bg_night_blue.mp4" becomes "bg night blue".
            var name = System.IO.Path.GetFileNameWithoutExtension(path);
            _context.BackgroundAssets.Add(new BackgroundAsset
            {
                FileName = System.IO.Path.GetFileName(path),
                DisplayName = name.Replace('_', ' '),
                BackgroundType = BackgroundType.Abstract,
                IsActive = true,
                UserId = null
            });
        }

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Builds a JSON object keyed by ayah number whose value joins that ayah's non-blank Albanian
    /// phrases with PhraseSeparator, e.g. ayah 1 with "A" and "B" gives {"1":"A{separator}B"}.
    /// Title chunks are left out, and ayahs with no text are dropped; null comes back for an empty
    /// list or when nothing is left.
    /// </summary>
    private static string? BuildCustomTranslationsFromChunks(IReadOnlyList<ReviewChunk> chunks)
    {
        if (chunks.Count == 0)
            return null;
        var grouped = chunks
            .Where(c => !c.IsTitle)
            .GroupBy(c => c.AyahNumber)
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    return string.Join(
                        PhraseSeparator,
                        g.Where(c => !string.IsNullOrWhiteSpace(c.AlbanianText))
                         .Select(c => c.AlbanianText)
                    );
                }
            );

        var cleaned = grouped
            .Where(kv => !string.IsNullOrWhiteSpace(kv.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        return cleaned.Count > 0
            ? JsonSerializer.Serialize(cleaned)
            : null;
    }

    /// <summary>
    /// Returns one weight per ayah from ayahStart to ayahEnd inclusive, in order; an empty list if
    /// start exceeds end, and null if any verse fetch fails, never a partial list.
    /// </summary>
    private async Task<IReadOnlyList<double>?> GetVerseWeightDurationsAsync(
        VideoRequest request,
        int ayahStart,
        int ayahEnd)
    {
        try
        {
            var weights = new List<double>();
            for (var ayah = ayahStart; ayah <= ayahEnd; ayah++)
            {
                // Verses are fetched one after another with no cancellation token, so an aborted
                // request does not stop the loop.
                var verse = await _verseCacheService.GetVerseAsync(
                    request.SurahNumber,
                    ayah,
                    ArabicEdition,
                    CancellationToken.None);

                weights.Add(GetTextTimingWeight(verse.Text));
            }

            return weights;
        }
        catch
        {
            return null;
        }
    }    

    /// <summary>
    /// Either a short segment or a short verse lowers the count. Example: 10 s and 20 words fails
    /// the first two tests (10 ≥ 8.5, 20 &gt; 16) and passes 10 &lt; 13.5, giving 3; 6 s with 30
    /// words gives 2.
    /// </summary>
    private static int DeterminePhraseCount(string arabicText, double segmentDurationSec)
    {
        var wordCount = CountWords(arabicText);

        if (segmentDurationSec < 4.2 || wordCount <= 8)
            return 1;

        if (segmentDurationSec < 8.5 || wordCount <= 16)
            return 2;

        if (segmentDurationSec < 13.5 || wordCount <= 26)
            return 3;

        return 4;
    }    

    private static List<string> SplitIntoPhraseChunks(string text, int requestedCount)
    {
        // Text that already holds PhraseSeparator is split on it as given, ignoring
        // requestedCount; if every part is blank the result is an empty list.
        if (text.Contains(PhraseSeparator, StringComparison.Ordinal))
        {
            return text
                .Split(PhraseSeparator, StringSplitOptions.None)
                .Select(p => p.Trim())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToList();
        }

        // Ndarje sipas fjalëve
        var words = text
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();

        // Whitespace-only text yields one empty chunk, so callers always get at least one entry
        // here.
        if (words.Count == 0)
            return new List<string> { string.Empty };

        // The count is kept between 1 and the word count, so no chunk is left empty.
        var chunkCount = Math.Clamp(requestedCount, 1, words.Count);
        var chunks = new List<string>(chunkCount);

        for (var i = 0; i < chunkCount; i++)
        {
            // Boundaries are rounded proportional cuts. Example: 7 words in 3 chunks gives cuts 0,
            // 2, 5, 7, that is chunks of 2, 3 and 2 words.
            var start = (int)Math.Round(i * words.Count / (double)chunkCount, MidpointRounding.AwayFromZero);
            var end = (int)Math.Round((i + 1) * words.Count / (double)chunkCount, MidpointRounding.AwayFromZero);

            start = Math.Clamp(start, 0, words.Count - 1);
            // End is held at least one past start, so every chunk takes at least one word.
            end = Math.Clamp(end, start + 1, words.Count);

            chunks.Add(string.Join(' ', words.Skip(start).Take(end - start)));
        }

        return chunks;
    }

    /// <summary>
    /// The weight grows with both words and letters: 5 words and 30 non-space characters give 4.25
    /// + 3 = 7.25. Empty text still weighs 1, so no verse gets zero time.
    /// </summary>
    private static double GetTextTimingWeight(string text)
    {
        var wordCount = CountWords(text);
        var charCount = text.Count(c => !char.IsWhiteSpace(c));
        return Math.Max(1d, wordCount * 0.85 + charCount * 0.1);
    }

    /// <summary>
    /// Words are split on the space character only, so tabs or line breaks stay inside a word;
    /// empty text counts 0.
    /// </summary>
    private static int CountWords(string text)
        => text.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;

    /// <summary>
    /// Exact, case-sensitive match against the allowed names; null, "small" or any other value
    /// becomes "Medium". The Normalize methods below follow the same pattern with their own
    /// defaults.
    /// </summary>
    private static string NormalizeTextSizePreset(string? value)
        => value switch
        {
            "Smaller" => "Smaller",
            "Small" => "Small",
            "Large" => "Large",
            _ => "Medium"
        };

    private static string NormalizeVideoStylePreset(string? value)
        => value switch
        {
            "ClassicDark" => "ClassicDark",
            "MinimalWhite" => "MinimalWhite",
            "Cinematic" => "Cinematic",
            "LogoBrand" => "LogoBrand",
            "Custom" => "Custom",
            _ => "EmeraldGold"
        };

    private static string NormalizeReferenceStyle(string? value)
        => value switch
        {
            "White" => "White",
            "Pill" => "Pill",
            "Hidden" => "Hidden",
            _ => "Gold"
        };

    private static string NormalizeArabicFontFamily(string? value)
        => value switch
        {
            "Amiri" => "Amiri",
            "Scheherazade" => "Scheherazade",
            "ArefRuqaa" => "ArefRuqaa",
            "Rakkas" => "Rakkas",
            "Akatab" => "Akatab",
            "NotoKufiArabic" => "NotoKufiArabic",
            "NotoNaskhArabic" => "NotoNaskhArabic",
            "ReemKufi" => "ReemKufi",
            "Lateef" => "Lateef",
            "Vibes" => "Vibes",
            "UthmanTN" => "UthmanTN",
            _ => "UthmanicHafs"
        };

    private static string NormalizeArabicWordSpacing(string? value)
        => value switch
        {
            "Tight" => "Tight",
            "Tighter" => "Tighter",
            _ => "Normal"
        };

    private static string NormalizeTextBackdrop(string? value)
        => value switch
        {
            "Black" => "Black",
            "DimBlack" => "DimBlack",
            "White" => "White",
            "DimWhite" => "DimWhite",
            "DimGreen" => "DimGreen",
            "Glass" => "Glass",
            "Vignette" => "Vignette",
            "BottomWhite" => "BottomWhite",
            "BottomBlack" => "BottomBlack",
            _ => "None"
        };

    /// <summary>
    /// "None" is allowed explicitly, but null or unknown input gives "Ghost", not "None".
    /// </summary>
    private static string NormalizeSocialBarStyle(string? value)
        => value switch
        {
            "None" => "None",
            "Subtle" => "Subtle",
            "Solid" => "Solid",
            "WhiteIcons" => "WhiteIcons",
            "BlackIcons" => "BlackIcons",
            "Custom" => "Custom",
            _ => "Ghost"
        };

    private static string NormalizeSocialBarTiming(string? value)
        => value switch
        {
            "End" => "End",
            "Full" => "Full",
            _ => "Start"
        };

    private static string NormalizeVideoTitlePosition(string? value)
        => value switch
        {
            "Left" => "Left",
            "Right" => "Right",
            _ => "Center"
        };

    /// <summary>
    /// Trims the value, requires "#" plus six hex digits and upper-cases it: " #a1b2c3 " becomes
    /// "#A1B2C3", while "#abc" or null falls back to "#FFFFFF".
    /// </summary>
    private static string NormalizeHexColor(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "#FFFFFF";

        var trimmed = value.Trim();
        if (!Regex.IsMatch(trimmed, "^#[0-9A-Fa-f]{6}$"))
            return "#FFFFFF";

        return trimmed.ToUpperInvariant();
    }

    /// <summary>
    /// Blank input becomes null; otherwise whitespace runs collapse to single spaces and the result
    /// is cut to maxLength characters, e.g. "  a \n b " becomes "a b".
    /// </summary>
    private static string? NormalizeOptionalText(string? value, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        var normalized = Regex.Replace(value.Trim(), "\\s+", " ");
        return normalized.Length <= maxLength
            ? normalized
            : normalized[..maxLength];
    }

    private static string GenerateShareToken()
    {
        // Nine random bytes encode to exactly 12 Base64 characters with no padding; swapping "+"
        // and "/" for "-" and "_" makes the token usable in a URL.
        var bytes = RandomNumberGenerator.GetBytes(9);
        return Convert.ToBase64String(bytes)
            .Replace("+", "-")
            .Replace("/", "_")
            .Replace("=", string.Empty);
    }
}
