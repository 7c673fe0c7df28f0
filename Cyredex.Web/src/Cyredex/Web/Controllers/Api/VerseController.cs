/*
 * Serves a verse's text as JSON and renders a single verse as a PNG overlay. Both endpoints read
 * verses through the verse cache service. The Arabic edition comes from configuration, defaulting
 * to "ar.uthmani". GetVerse lets the caller choose the translation edition, which is checked
 * against a pattern before use. PreviewText always uses the configured translation edition and
 * passes both texts, with font files from the web root's fonts folder, to the text render service.
 */
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Text.RegularExpressions;

namespace Cyredex.Web.Controllers.Api;

[ApiController]
[Route("api/verses")]
public class VerseController : ControllerBase
{
    /// <summary>
    /// Accepts two lowercase letters, a dot, then lowercase letters: "sq.nahi" matches, while
    /// "SQ.nahi", "sq-nahi" and "sq." do not.
    /// </summary>
    private static readonly Regex EditionPattern = new(@"^[a-z]{2}\.[a-z]+$", RegexOptions.Compiled);

    private readonly IVerseCacheService _verseCacheService;
    private readonly ITextRenderService _textRenderService;
    private readonly IConfiguration _configuration;
    private readonly IWebHostEnvironment _env;

    public VerseController(IVerseCacheService verseCacheService, ITextRenderService textRenderService, 
        IConfiguration configuration, IWebHostEnvironment env)
    {
        _verseCacheService = verseCacheService;
        _textRenderService = textRenderService;
        _configuration = configuration;
        _env = env;
    }

    [HttpGet("{surah:int}/{ayah:int}")]
    public async Task<IActionResult> GetVerse(int surah, int ayah, [FromQuery] string? edition, CancellationToken ct)
    {
        var edArabic = _configuration["ExternalApis:AlQuranCloud:ArabicEdition"] ?? "ar.uthmani";
        var albanianEdition = ResolveTranslationEdition(edition);

        var arabic = await _verseCacheService.GetVerseAsync(surah, ayah, edArabic, ct);
        // Only an empty Arabic text yields 404, so an empty translation text is still returned
        // with 200.
        if (string.IsNullOrEmpty(arabic.Text))
            return NotFound(new { surah, ayah, message = $"Ajeti {surah}:{ayah} nuk u gjet." });

        var albanian = await _verseCacheService.GetVerseAsync(surah, ayah, albanianEdition, ct);

        return Ok(new { surah, ayah, arabic = arabic.Text, albanian = albanian.Text });
    }

    [HttpGet("preview-text")]
    public async Task<IActionResult> PreviewText([FromQuery] int surah = 1, [FromQuery] int ayah = 1, CancellationToken ct = default)
    {
        var edArabic = _configuration["ExternalApis:AlQuranCloud:ArabicEdition"] ?? "ar.uthmani";
        // Unlike GetVerse, this endpoint has no edition parameter and always uses the configured
        // translation.
        var albanianEdition = _configuration["ExternalApis:AlQuranCloud:AlbanianEdition"] ?? "sq.nahi";

        var arabic = await _verseCacheService.GetVerseAsync(surah, ayah, edArabic, ct);
        var albanian = await _verseCacheService.GetVerseAsync(surah, ayah, albanianEdition, ct);

        var fontsDir = Path.Combine(_env.WebRootPath, "fonts");

        var renderOptions = new RenderOptions
        {
            SurahNumber = surah,
            ArabicFontPath = Path.Combine(fontsDir, "UthmanicHafs-Regular.otf"),
            AlbanianFontPath = Path.Combine(fontsDir, "Poppins-Medium.ttf")
        };

        // A single pair is passed, so the image holds one verse, and the renderer receives the
        // ayah number with its texts.
        var overlayPng = await _textRenderService.RenderOverlayAsync(
            new[] { new AyahPair(arabic.Text, albanian.Text, ayah) }, renderOptions, ct);

        return File(overlayPng, "image/png");
    }

    /// <summary>
    /// Returns the configured default for null, blank or non-matching input, so " sq.nahi " is
    /// trimmed and accepted while "../x" falls back to the default.
    /// </summary>
    private string ResolveTranslationEdition(string? edition)
    {
        var defaultEd = _configuration["ExternalApis:AlQuranCloud:AlbanianEdition"] ?? "sq.nahi";
        if (string.IsNullOrWhiteSpace(edition)) return defaultEd;
        var e = edition.Trim();
        if (!EditionPattern.IsMatch(e)) return defaultEd;
        return e;
    }
}
