/*
 * Renders a one-verse text overlay preview as a PNG for authenticated callers. The request body is
 * checked for Arabic text, then each style field is either mapped through RenderAssetMap to a font
 * file or size, defaulted when blank, checked against a hex pattern, or clamped into range, all to
 * build one RenderOptions. That options object and a single AyahPair go to ITextRenderService, and
 * its output is returned with an image/png content type.
 */
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.Rendering;
using Microsoft.AspNetCore.Mvc;
using System.Text.RegularExpressions;

namespace Cyredex.Web.Controllers.Api;

/// <summary>Render-only overlay preview endpoint.</summary>
[ApiController]
[Route("api/preview")]
[Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Identity.Application,Identity.Bearer")]
public partial class PreviewController : ControllerBase
{
    private readonly ITextRenderService _textRenderService;
    private readonly IWebHostEnvironment _env;

    public PreviewController(ITextRenderService textRenderService, IWebHostEnvironment env)
    {
        _textRenderService = textRenderService;
        _env = env;
    }

    [HttpPost("overlay")]
    public async Task<IActionResult> Overlay([FromBody] OverlayPreviewRequest body, CancellationToken ct)
    {
        // Only the Arabic text is required, so a request with blank Albanian text still renders.
        if (string.IsNullOrWhiteSpace(body.ArabicText))
            return BadRequest(new { error = "Teksti arab është bosh." });

        // Font files are looked up under the fonts folder of the web root, and RenderAssetMap
        // supplies the file name for the chosen family.
        var fontsDir = Path.Combine(_env.WebRootPath, "fonts");

        // Blank string options fall back to fixed defaults, and numbers are clamped. For example,
        // TextPositionY 1.5 becomes 0.9 and SurahNumber 0 or 200 becomes 1 or 114.
        var options = new RenderOptions
        {
            ArabicFontPath = Path.Combine(fontsDir, RenderAssetMap.ArabicFontFileName(body.ArabicFontFamily)),
            AlbanianFontPath = Path.Combine(fontsDir, RenderAssetMap.FontFileName(body.FontFamily)),
            ArabicFontSize = RenderAssetMap.ArabicFontSize(body.ArabicTextSizePreset),
            AlbanianFontSize = RenderAssetMap.AlbanianFontSize(body.AlbanianTextSizePreset),
            VideoStylePreset = string.IsNullOrWhiteSpace(body.VideoStylePreset) ? "EmeraldGold" : body.VideoStylePreset,
            ArabicFontColor = SafeHexColor(body.ArabicFontColor),
            FontColor = SafeHexColor(body.FontColor),
            TextBackdrop = string.IsNullOrWhiteSpace(body.TextBackdrop) ? "None" : body.TextBackdrop,
            ReferenceStyle = string.IsNullOrWhiteSpace(body.ReferenceStyle) ? "Gold" : body.ReferenceStyle,
            TextPositionY = Math.Clamp(body.TextPositionY, 0.1f, 0.9f),
            SurahNumber = Math.Clamp(body.SurahNumber, 1, 114),
            ArabicWordSpacing = string.IsNullOrWhiteSpace(body.ArabicWordSpacing) ? "Normal" : body.ArabicWordSpacing,
        };

        // Only one pair is rendered. Both texts are trimmed, a null Albanian text becomes empty,
        // and an AyahNumber below 1 (such as 0 or -3) is raised to 1.
        var result = await _textRenderService.RenderOverlayAsync(
            [new AyahPair(body.ArabicText.Trim(), (body.AlbanianText ?? string.Empty).Trim(), Math.Max(1, body.AyahNumber))],
            options,
            ct);

        return File(result, "image/png");
    }

    /// <summary>
    /// Only '#' followed by exactly six hex digits passes, for example "#1a2B3c". Null, "#FFF" or
    /// "red" all fall back to white "#FFFFFF".
    /// </summary>
    private static string SafeHexColor(string? value)
        => value != null && HexColorRegex().IsMatch(value) ? value : "#FFFFFF";

    [GeneratedRegex("^#[0-9A-Fa-f]{6}$")]
    private static partial Regex HexColorRegex();

    /// <summary>
    /// JSON body of the preview request. ArabicWordSpacing may be omitted, and it is then treated
    /// as "Normal".
    /// </summary>
    public sealed record OverlayPreviewRequest(
        string ArabicText,
        string AlbanianText,
        int AyahNumber,
        int SurahNumber,
        string FontFamily,
        string ArabicFontFamily,
        string ArabicTextSizePreset,
        string AlbanianTextSizePreset,
        string VideoStylePreset,
        string ArabicFontColor,
        string FontColor,
        string TextBackdrop,
        string ReferenceStyle,
        float TextPositionY,
        string? ArabicWordSpacing = null);
}
