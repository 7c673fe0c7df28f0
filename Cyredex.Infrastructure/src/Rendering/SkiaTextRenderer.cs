using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using SkiaSharp.HarfBuzz;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Rasterizes the Arabic ayah + Albanian translation into a transparent PNG overlay with
/// SkiaSharp, shaped with HarfBuzz for right-to-left Arabic.
/// </summary>
public class SkiaTextRenderer : ITextRenderService
{
    // ── CINEMATIC REEL LAYOUT ──
    // The layout is drawn on a logical 1080x1920 canvas that is scaled to the output size. A
    // backdrop sits behind the text, the Arabic + Albanian block is placed at the requested
    // vertical position with a 90px side margin, and each ayah ends with a small centred
    // reference row such as "EN-NAS  ·  6".
    private ILogger<SkiaTextRenderer> _logger;

    private const int Padding = 90;                         // side margin (px)
    private const float LineSpacing = 1.55f;                // line height multiplier (tall for Albanian diacritics)
    private const float OverlayPaddingV = 60f;              // min gap from frame edges

    // Cinematic reference row + large Arabic.
    private static readonly SKColor ReferenceColor = new(201, 169, 97, 210);   // antique gold reference text
    private const float LetterSpacing = 3.2f;               // wide tracking for the Latin reference text
    private const string HonorificFontFile = "Amiri-Regular.ttf"; // Arabic font for honorifics embedded in the translation

    // Honorifics in the Albanian translation come as Arabic script (صلى الله عليه وسلم, ﷻ) and cannot
    // shape inside the Latin font. They are therefore rendered as runs of their own in Amiri at
    // HonorificScale times the translation size.
    private const float HonorificScale = 1.35f;

    public SkiaTextRenderer(ILogger<SkiaTextRenderer> logger)
    {
        _logger = logger;
    }

    public Task<byte[]> RenderOverlayAsync(IReadOnlyList<AyahPair> pairs, RenderOptions opts, CancellationToken ct)
    {
        if (pairs.Count == 0)
        {
            // With no ayat there is nothing to measure, and layoutScale could not be chosen.
            throw new ArgumentException("At least one ayah pair is required", nameof(pairs));
        }

        _logger.LogDebug("Rendering overlay {W}x{H} for {N} pair(s)", opts.Width, opts.Height, pairs.Count);

        using var bitmap = new SKBitmap(opts.Width, opts.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Transparent);
        // All layout below uses logical 1080x1920 units. A 720x1280 output scales by 2/3 on both
        // axes, so a non-9:16 output stretches the text.
        canvas.Scale((float)opts.Width / 1080, (float)opts.Height / 1920);

        const float maxWidth = 900f; // 1080 - 90*2

        // HarfBuzz shapes every Arabic run.
        using var arabicTypeface = SKTypeface.FromFile(opts.ArabicFontPath)
            ?? throw new FileNotFoundException($"Arabic font not found: {opts.ArabicFontPath}");
        using var latinTypeface = SKTypeface.FromFile(opts.AlbanianFontPath)
            ?? throw new FileNotFoundException($"Albanian font not found: {opts.AlbanianFontPath}");
        using var shaper = new SKShaper(arabicTypeface);
        // Runs of whitespace and zero-width spaces collapse to one space. This keeps the
        // space-split wrapping from producing empty words, and a null translation becomes an empty
        // string.
        pairs = pairs.Select(p => p with
        {
            Albanian = System.Text.RegularExpressions.Regex.Replace(p.Albanian ?? "", @"[\s\u200B]+", " ").Trim(),
        }).ToList();
        // The honorific font is only loaded when some translation actually contains Arabic script.
        // Otherwise it stays null, and SplitScriptRuns then treats every line as Latin.
        var hasEmbeddedHonorific = pairs.Any(p => p.Albanian.Any(IsArabicScript));
        // Fall back to the Arabic ayah font if Amiri is missing, so the honorifics still render.
        var honorificPath = Path.Combine(
            Path.GetDirectoryName(opts.AlbanianFontPath) ?? "",
            HonorificFontFile);
        using var honorificTypeface = hasEmbeddedHonorific
            ? (SKTypeface.FromFile(honorificPath) ?? SKTypeface.FromFile(opts.ArabicFontPath))
            : null;
        using var honorificShaper = honorificTypeface is null ? null : new SKShaper(honorificTypeface);

        // ── reel font scaling ──
        // Length-aware sizing (long blocks need more room): 1 → 1.00, 2 → 0.82, 3 → 0.72, 4-5 → 0.62, 6+ → 0.52.
        var layoutScale = pairs.Count switch
        {
            1 => 1.00f,
            2 => 0.82f,
            3 => 0.72f,
            <= 5 => 0.62f,
            _ => 0.52f,   // 6+ ayat in one block
        };
        var arSize = opts.ArabicFontSize * layoutScale;
        var albSize = opts.AlbanianFontSize * layoutScale;
        // The reference size is fixed at a base of 22 and does not follow the client font sizes.
        var refSize = 22f * layoutScale;

        // Line spacing per ayah block; the gaps scale with the text.
        var lineHeightArabic = arSize * LineSpacing;
        var lineHeightAlbanian = albSize * LineSpacing;
        var ayahDividerExtra = 46f * layoutScale;
        var titleRefGap = 26f * layoutScale;                 // translation → ayah reference
        var betweenAyahGap = 52f * layoutScale;

        using var arabicFont = new SKFont(arabicTypeface, arSize) { Edging = SKFontEdging.SubpixelAntialias, Subpixel = true };
        using var latinFont = new SKFont(latinTypeface, albSize) { Edging = SKFontEdging.SubpixelAntialias, Subpixel = true };
        using var refFont = new SKFont(latinTypeface, refSize) { Edging = SKFontEdging.SubpixelAntialias, Subpixel = true };
        // Honorific Arabic inside the translation is drawn with Amiri at HonorificScale times the
        // translation size.
        using var honorificFont = honorificTypeface is null
            ? null
            : new SKFont(honorificTypeface, albSize * HonorificScale) { Edging = SKFontEdging.SubpixelAntialias, Subpixel = true };
        var latin = new LatinFonts(latinFont, honorificFont, honorificShaper);

        var wrappedPairs = pairs.Select(p => (
            Arabic: WrapArabicText(p.Arabic, maxWidth, shaper, arabicFont),
            Albanian: WrapLatinText("\"" + p.Albanian + "\"", maxWidth, latin),
            Reference: BuildReference(opts.SurahNumber, p.AyahNumber)
        )).ToList();

        var showRef = !string.Equals(opts.ReferenceStyle, "Hidden", StringComparison.OrdinalIgnoreCase);

        // ── reel placement: measure the laid-out height, then position the block ──
        // The block sits at the client's fractional position, clamped so it keeps the vertical padding.
        var blockH = 0f;
        for (var i = 0; i < pairs.Count; i++)
        {
            // The divider height is only counted when the ayah has Arabic lines, the same rule the
            // draw loop applies.
            var hasDiv = wrappedPairs[i].Arabic.Count > 0;
            blockH += wrappedPairs[i].Arabic.Count * lineHeightArabic
               + (hasDiv ? ayahDividerExtra : 0f)
               + wrappedPairs[i].Albanian.Count * lineHeightAlbanian
               + (showRef ? titleRefGap + refSize : 0f);
            if (i < pairs.Count - 1)
            {
                blockH += betweenAyahGap;            // real gap between ayat
            }
        }
        // For example, a block of 820 leaves 1100 free. A TextPositionY of 0.5 gives 550, which
        // lies inside [60, 1040]. When the block is taller than 1920 it is pinned at the top
        // padding and runs off the bottom.
        var freeSpace = 1920f - blockH;
        var blockTop = freeSpace > 0
            ? Math.Clamp(opts.TextPositionY * freeSpace, OverlayPaddingV, Math.Max(OverlayPaddingV, freeSpace - OverlayPaddingV))
            : OverlayPaddingV;

        DrawBackdrop(canvas, 1080, 1920, blockTop, blockH, opts.TextBackdrop);

        var textColor = ParseHexColor(opts.ArabicFontColor); // Arabic glyph color
        var translationColor = ParseHexColor(opts.FontColor); // Albanian translation color
        var highlightColor = ParseHexColor(opts.HighlightColor); // per-word highlight color for Word Sync mode
        // Warm glow when the Arabic fill is a warm yellow/gold; a white glow on the Glass panel.
        SKColor? arabicGlow = textColor.Red > 200 && textColor.Blue < 210 && textColor.Green > 160
            ? new SKColor(220, 158, 55)
            : string.Equals(opts.TextBackdrop, "Glass", StringComparison.OrdinalIgnoreCase)
                ? SKColors.White
                : null;

        // Word Sync: per-word coloring only applies to a single ayah AND when the client sent an
        // active word index; otherwise the ayah is drawn in a uniform single color.
        var endWordActive = opts.ActiveWordIndex is not null && pairs.Count == 1;

        using var basePaint = new SKPaint { Color = textColor, IsAntialias = true };
        using var translationPaint = new SKPaint { Color = translationColor, IsAntialias = true };
        using var refPaint = new SKPaint { Color = ReferenceColor, IsAntialias = true };

        var wordSpacingScale = RenderAssetMap.ArabicWordSpacingScale(opts.ArabicWordSpacing);
        var currentY = blockTop;
        for (var p = 0; p < pairs.Count; p++)
        {
            var hasDivider = wrappedPairs[p].Arabic.Count > 0;
            var arabicBlockHeight = wrappedPairs[p].Arabic.Count * lineHeightArabic;
            var ayahGroupHeight = arabicBlockHeight
                + (hasDivider ? ayahDividerExtra : 0f)
                + wrappedPairs[p].Albanian.Count * lineHeightAlbanian
                + (showRef ? titleRefGap + refSize : 0f);

            // The baseline sits one font size below the top of the block, and the same holds for
            // the translation below.
            var y = currentY + arSize;
            int wordIndex = 0;
            foreach (var line in wrappedPairs[p].Arabic)
            {
                // wordIndex carries over from line to line, so the highlight index counts words
                // across the whole ayah, not per line. Lines are walked top to bottom and words
                // right to left within each, so index 0 is the rightmost word of the first line.
                if (endWordActive)
                {
                    // Word Sync: draw this Arabic line word-by-word, coloring the words up to the
                    // active one. wordIndex is this line's starting index into the ayah's words
                    // (line-major order), and the reading order is right-to-left, the same as
                    // DrawArabicLine uses within a line.
                    wordIndex = DrawArabicWordsLine(canvas, shaper, line, 1080, y,
                        arabicFont, basePaint, wordIndex, opts.ActiveWordIndex!.Value,
                        highlightColor, wordSpacingScale);
                    y += lineHeightArabic;
                    continue;
                }

                DrawArabicLine(canvas, shaper, line, 1080, y, arabicFont, basePaint,
                    wordSpacingScale, arabicGlow);
                y += lineHeightArabic;
            }
            // The divider sits 42% of the way into the divider gap, slightly above its middle.
            var dividerY = currentY + arabicBlockHeight + ayahDividerExtra * 0.42f;
            if (hasDivider)
            {
                DrawInlineDivider(canvas, 1080, dividerY);
            }

            y = currentY + arabicBlockHeight + (hasDivider ? ayahDividerExtra : 0f) + albSize;
            foreach (var line in wrappedPairs[p].Albanian)
            {
                DrawLatinLine(canvas, line, 1080, y, latin, translationPaint);
                y += lineHeightAlbanian;
            }

            if (showRef)
            {
                // The reference row steps clear of the centred text block instead of packing up
                // against the last translation line.
                y += titleRefGap;
                DrawReference(canvas, opts.ReferenceStyle, wrappedPairs[p].Reference, 1080, y, refFont, refPaint);
            }

            currentY = currentY + ayahGroupHeight;

            if (p < pairs.Count - 1)
            {
                // The separator is centred within the gap between ayat.
                DrawSeparator(canvas, 1080, currentY + betweenAyahGap / 2f);
                currentY += betweenAyahGap;
            }
        }

        // ── SAVE ──
        using var finalImage = SKImage.FromBitmap(bitmap);
        // PNG is lossless, so the quality value has no effect here. The transparent background
        // survives into the file.
        using var encoded = finalImage.Encode(SKEncodedImageFormat.Png, 100);

        return Task.FromResult(encoded.ToArray());
    }

    // ── Backdrop ──
    // Default/White/Dim*: one continuous band behind the text block, feathered at top and bottom.
    private static void DrawBackdrop(SKCanvas canvas, int width, int height, float blockTop, float blockH, string? backdrop = null)
    {
        if (string.Equals(backdrop, "None", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (string.Equals(backdrop, "Glass", StringComparison.OrdinalIgnoreCase))
        {
            DrawGlassPanel(canvas, width, height, blockTop, blockH);
            return;
        }

        if (string.Equals(backdrop, "Vignette", StringComparison.OrdinalIgnoreCase))
        {
            DrawVignette(canvas, width, height);
            return;
        }

        if (string.Equals(backdrop, "BottomWhite", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(backdrop, "BottomBlack", StringComparison.OrdinalIgnoreCase))
        {
            // The Bottom* styles draw no band here.
            return;
        }

        var isWhite = string.Equals(backdrop, "White", StringComparison.OrdinalIgnoreCase);
        var isDimBlack = string.Equals(backdrop, "DimBlack", StringComparison.OrdinalIgnoreCase);
        var isDimWhite = string.Equals(backdrop, "DimWhite", StringComparison.OrdinalIgnoreCase);
        var isDimGreen = string.Equals(backdrop, "DimGreen", StringComparison.OrdinalIgnoreCase);
        const float feather = 95f; // longer, tapered fade so the edges vanish gradually

        // The band extends 95 past the text at each end and is clipped to the canvas. The gradient
        // stops ramp the fill from the feather colour to full strength over the first and last
        // 16%.
        var top = Math.Max(0f, blockTop - feather);
        var bot = Math.Min(height, blockTop + blockH + feather);

        var b = isWhite ? new SKColor(255, 255, 255, 150)        // White+ (dimmer pure white)
              : isDimWhite ? new SKColor(255, 255, 255, 92)
              : isDimBlack ? new SKColor(0, 0, 0, 95)
              : isDimGreen ? new SKColor(9, 44, 33, 120)         // deep emerald
              : new SKColor(0, 0, 0, 185);         // Ambient / Amazing Black
        var f = isWhite ? new SKColor(255, 255, 255, 42)
              : isDimWhite ? new SKColor(255, 255, 255, 24)
              : isDimBlack ? new SKColor(0, 0, 0, 20)
              : isDimGreen ? new SKColor(9, 44, 33, 26)
              : new SKColor(0, 0, 0, 58);

        using var vignette = SKShader.CreateLinearGradient(
            new SKPoint(0, top), new SKPoint(0, bot),
            new[] { f, Lerp(f, b, 0.55f), b, b, Lerp(f, b, 0.55f), f },
            new[] { 0f, 0.07f, 0.16f, 0.84f, 0.93f, 1f },
            SKShaderTileMode.Clamp);

        using var paint = new SKPaint { Shader = vignette, IsAntialias = true };
        canvas.DrawRect(0, top, width, bot - top, paint);
    }

    /// <summary>
    /// The channels are interpolated in straight RGBA; a t between 0 and 1 keeps each within byte
    /// range.
    /// </summary>
    private static SKColor Lerp(SKColor a, SKColor b, float t) => new(
        (byte)(a.Red + (b.Red - a.Red) * t),
        (byte)(a.Green + (b.Green - a.Green) * t),
        (byte)(a.Blue + (b.Blue - a.Blue) * t),
        (byte)(a.Alpha + (b.Alpha - a.Alpha) * t));

    /// <summary>
    /// Glass: one continuous rounded panel — a translucent deep-black vertical gradient fill,
    /// darkest in the middle, with an antique-gold hairline and a faint top highlight line.
    /// </summary>
    private static void DrawGlassPanel(SKCanvas canvas, int width, int height, float blockTop, float blockH)
    {
        const float inset = 56f;
        // The panel pads the block by 50 on each side and never comes closer than 4 to the frame
        // edge.
        var top = Math.Max(4f, blockTop - 50f);
        var bot = Math.Min(height - 4f, blockTop + blockH + 50f);
        var r = new SKRect(inset, top, width - inset, bot);

        using var shader = SKShader.CreateLinearGradient(
            new SKPoint(inset, top), new SKPoint(inset, bot),
            new[] { new SKColor(8, 6, 4, 165), new SKColor(4, 3, 2, 195), new SKColor(8, 6, 4, 165) },
            new[] { 0f, 0.5f, 1f },
            SKShaderTileMode.Clamp);
        using var fill = new SKPaint { Shader = shader, IsAntialias = true };
        canvas.DrawRoundRect(r, 26, 26, fill);

        // Antique-gold hairline.
        using var edge = new SKPaint
        {
            Color = new SKColor(201, 169, 97, 130), IsAntialias = true,
            Style = SKPaintStyle.Stroke, StrokeWidth = 1.6f
        };
        // The stroke is inset by half its width so the hairline stays inside the fill.
        canvas.DrawRoundRect(new SKRect(r.Left + 0.8f, r.Top + 0.8f, r.Right - 0.8f, r.Bottom - 0.8f), 26, 26, edge);

        // Faint highlight line along the top edge, kept clear of the rounded corners.
        using var gloss = new SKPaint { Color = new SKColor(255, 255, 255, 18), IsAntialias = true,
            Style = SKPaintStyle.Stroke, StrokeWidth = 1f };
        // The line is shortened by the corner radius so it does not cross the rounded corners.
        canvas.DrawLine(inset + 26, r.Top + 0.8f, width - inset - 26, r.Top + 0.8f, gloss);
    }

    /// <summary>
    /// Vignette (Reel style): one radial shader — fully clear across the frame centre, easing into a dark
    /// oval from 38% of the radius out to the far corners.
    /// </summary>
    private static void DrawVignette(SKCanvas canvas, int width, int height)
    {
        var cx = width / 2f;
        var cy = height / 2f;
        // The radius is 92% of the half-diagonal, so the extreme corners are already fully
        // shadowed before the gradient ends.
        var maxRadius = MathF.Sqrt(cx * cx + cy * cy) * 0.92f;
        var shadow = new SKColor(0, 0, 0, 215);
        var clear = new SKColor(0, 0, 0, 0);

        using var vignette = SKShader.CreateRadialGradient(
            new SKPoint(cx, cy), maxRadius,
            new[] { clear, shadow },
            new[] { 0.38f, 1f },
            SKShaderTileMode.Clamp);

        using var paint = new SKPaint { Shader = vignette, IsAntialias = true };
        canvas.DrawRect(0, 0, width, height, paint);
    }

    private static void DrawSeparator(SKCanvas canvas, int width, float y)
    {
        using var paint = new SKPaint
        {
            Color = new SKColor(255, 255, 255, 50), IsAntialias = true, StrokeWidth = 1,
            Style = SKPaintStyle.Stroke
        };
        canvas.DrawLine(width * 0.38f, y, width * 0.62f, y, paint);
    }

    private static void DrawInlineDivider(SKCanvas canvas, int width, float y)
    {
        using var paint = new SKPaint
        {
            Color = new SKColor(201, 169, 97, 178),   // gold, 70% opacity
            IsAntialias = true,
            StrokeWidth = 4.2f,
            StrokeCap = SKStrokeCap.Round,
            Style = SKPaintStyle.Stroke,
        };
        canvas.DrawLine(width * 0.42f, y, width * 0.58f, y, paint);
    }

    // Centered letter-spaced label for the reference row.
    private static void DrawSpacedLabel(SKCanvas canvas, string text, int canvasWidth, float y, SKFont font, SKPaint paint)
    {
        // Measure glyph-by-glyph so the custom letter spacing is centered as well.
        float total = 0f;
        foreach (var ch in text)
        {
            // Each character is measured on its own, so kerning between pairs is not applied. The
            // drawing loop below advances the same way, which keeps the centring exact.
            total += font.MeasureText(ch.ToString(), null) + LetterSpacing;
        }
        // The trailing spacing is removed so the label centres on its glyphs. An empty string
        // would come out as -3.2.
        total -= LetterSpacing;

        float x = (canvasWidth - total) / 2f;
        foreach (var ch in text)
        {
            var s = ch.ToString();
            var w = font.MeasureText(s, null);
            canvas.DrawText(s, x, y, SKTextAlign.Left, font, paint);
            x += w + LetterSpacing;
        }
    }

    private static void DrawReference(SKCanvas canvas, string style, string text, int canvasWidth, float y, SKFont font, SKPaint defaultPaint)
    {
        if (string.Equals(style, "White", StringComparison.OrdinalIgnoreCase))
        {
            using var paint = new SKPaint { Color = new SKColor(255, 255, 255, 210), IsAntialias = true };
            DrawSpacedLabel(canvas, text, canvasWidth, y, font, paint);
            return;
        }

        if (string.Equals(style, "Pill", StringComparison.OrdinalIgnoreCase))
        {
            DrawReferencePill(canvas, text, canvasWidth, y, font);
            return;
        }

        DrawSpacedLabel(canvas, text, canvasWidth, y, font, defaultPaint);
    }

    private static void DrawReferencePill(SKCanvas canvas, string text, int canvasWidth, float y, SKFont font)
    {
        float total = 0f;
        foreach (var ch in text)
        {
            total += font.MeasureText(ch.ToString(), null) + LetterSpacing;
        }
        total -= LetterSpacing;

        const float padX = 18f;
        const float padY = 6f;
        var w = total + padX * 2;
        var h = font.Size + padY * 2 + 2;
        var x = (canvasWidth - w) / 2f;
        // The top is placed so the pill surrounds the text baseline y. The text is then re-centred
        // vertically inside the pill rather than drawn at y.
        var top = y - (font.Size * 0.88f) - padY;   // pin the row's baseline to the pill's lower area
        var radius = h / 2f;

        using var bg = new SKPaint { Color = new SKColor(0, 0, 0, 155), IsAntialias = true };
        canvas.DrawRoundRect(x, top, w, h, radius, radius, bg);

        using var textPaint = new SKPaint { Color = new SKColor(255, 255, 255, 220), IsAntialias = true };
        float tx = x + padX;
        float ty = top + h / 2f + font.Size * 0.36f;
        foreach (var ch in text)
        {
            var s = ch.ToString();
            var charW = font.MeasureText(s, null);
            canvas.DrawText(s, tx, ty, SKTextAlign.Left, font, textPaint);
            tx += charW + LetterSpacing;
        }
    }

    // ── Arabic (HarfBuzz/Skia shaped) ──
    private static void DrawArabicLine(SKCanvas canvas, SKShaper shaper, string line, int canvasWidth,
        float y, SKFont font, SKPaint textPaint, float wordSpacingScale, SKColor? glowColor = null)
    {
        // Draw word-by-word from right to left: Arabic reading mandates the first word
        // lands on the far right.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        var wordWidths = new float[words.Length];
        float totalWidth = 0f;
        for (var i = 0; i < words.Length; i++)
        {
            wordWidths[i] = shaper.Shape(words[i], font).Width;
            totalWidth += wordWidths[i];
        }

        // The natural inter-word gap (shaped line minus the shaped words) is scaled by the
        // word-spacing multiplier.
        var spaceWidth = (words.Length > 1
            ? Math.Max(0f, ((shaper.Shape(line, font).Width - totalWidth) / (words.Length - 1)))
            : 0f) * wordSpacingScale;
        var lineWidth = totalWidth + spaceWidth * Math.Max(0, words.Length - 1);
        var x = (canvasWidth - lineWidth) / 2f;  // centered
        using var halo = glowColor.HasValue
            ? new SKPaint
            {
                Color = glowColor.Value.WithAlpha(42), IsAntialias = true,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 26f)
            }
            : null;
        using var innerHalo = glowColor.HasValue
            ? new SKPaint
            {
                Color = glowColor.Value.WithAlpha(22), IsAntialias = true,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 12f)
            }
            : null;

        // The cursor starts at the right edge and moves left, so the first word in logical order
        // lands rightmost. Each word is shaped on its own, so letters are never joined across word
        // boundaries.
        float cursorX = x + lineWidth;
        for (var i = 0; i < words.Length; i++)
        {
            var w = cursorX - wordWidths[i];
            // The glow layers draw before the fill so the text stays sharp above both blurs.
            if (halo is not null)
            {
                canvas.DrawShapedText(shaper, words[i], w, y, font, halo);
            }
            if (innerHalo is not null)
            {
                canvas.DrawShapedText(shaper, words[i], w, y, font, innerHalo);
            }
            canvas.DrawShapedText(shaper, words[i], w, y, font, textPaint);
            cursorX = w - spaceWidth;
        }
    }

    /// <summary>
    /// Word Sync line-draw: same right-to-left layout as <see cref="DrawArabicLine"/>, but each
    /// word is colored individually — every word up to and including the global word index
    /// <paramref name="activeIndex"/> wears <paramref name="highlightColor"/>, the active word
    /// additionally gets a blurred glow in that color, and every other word stays
    /// <paramref name="basePaint"/>. Returns the word index following this line.
    /// </summary>
    private static int DrawArabicWordsLine(SKCanvas canvas, SKShaper shaper, string line, int canvasWidth,
        float y, SKFont font, SKPaint basePaint, int wordStartIndex, int activeIndex, SKColor highlightColor,
        float wordSpacingScale)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return wordStartIndex;
        }

        var wordWidths = new float[words.Length];
        float totalWidth = 0f;
        for (var i = 0; i < words.Length; i++)
        {
            wordWidths[i] = shaper.Shape(words[i], font).Width;
            totalWidth += wordWidths[i];
        }

        var spaceWidth = (words.Length > 1
            ? Math.Max(0f, ((shaper.Shape(line, font).Width - totalWidth) / (words.Length - 1)))
            : 0f) * wordSpacingScale;
        var lineWidth = totalWidth + spaceWidth * Math.Max(0, words.Length - 1);
        var x = (canvasWidth - lineWidth) / 2f;

        using var activePaint = new SKPaint { Color = highlightColor, IsAntialias = true };
        // Glow matches the active-word highlight color.
        using var activeGlow = new SKPaint
        {
            Color = highlightColor.WithAlpha(70), IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 20f)
        };

        float cursorX = x + lineWidth;
        for (var i = 0; i < words.Length; i++)
        {
            var wordIndex = wordStartIndex + i;
            var w = cursorX - wordWidths[i];
            var isActive = wordIndex == activeIndex;

            // The active word gets a blurred glow layer under its crisp fill; every other word
            // fills normally.
            if (isActive)
            {
                // The glow is drawn before the fill so the crisp glyphs sit on top of the blur.
                canvas.DrawShapedText(shaper, words[i], w, y, font, activeGlow);
            }
            // Words before the active index are drawn in the highlight colour too, so the colour
            // sweeps forward as the recitation advances. With activeIndex 3, words 0 to 3 are
            // highlighted and only word 3 glows.
            canvas.DrawShapedText(shaper, words[i], w, y, font, wordIndex <= activeIndex ? activePaint : basePaint);

            cursorX = w - spaceWidth;
        }

        // The returned index becomes the start index of the next line. An empty line returns its
        // start index unchanged, so the count stays continuous.
        return wordStartIndex + words.Length;
    }

    // Renders one Albanian line with the Latin font. Honorific passages written in Arabic script
    // (صلى الله عليه وسلم, ﷻ do not shape inside the Latin font) are switched to the honorific
    // font one contiguous run at a time and carried along the line's baseline.
    // A line-scoped bundle of the two rendering fonts, grouped so DrawLatinLine and the
    // Albanian wrap helpers take one argument instead of three.
    private sealed record LatinFonts(SKFont Latin, SKFont? Honorific, SKShaper? HonorificShaper);

    private static void DrawLatinLine(SKCanvas canvas, string line, int canvasWidth, float y,
        LatinFonts fonts, SKPaint textPaint)
    {
        // MeasureLatin uses the same run split and widths as the drawing below, so centring
        // matches what is drawn, including the larger honorific runs.
        var x = (canvasWidth - MeasureLatin(line, fonts)) / 2f;
        foreach (var (segment, isArabic) in SplitScriptRuns(line, fonts))
        {
            if (isArabic)
            {
                // HonorificShaper is non-null here because SplitScriptRuns only yields Arabic runs
                // when Honorific is set, and both are created together.
                canvas.DrawShapedText(fonts.HonorificShaper!, segment, x, y, fonts.Honorific!, textPaint);
                x += fonts.HonorificShaper!.Shape(segment, fonts.Honorific!).Width;
            }
            else
            {
                canvas.DrawText(segment, x, y, SKTextAlign.Left, fonts.Latin, textPaint);
                x += fonts.Latin.MeasureText(segment, null);
            }
        }
    }

    /// <summary>
    /// These ranges do not include the Arabic extended-A block.
    /// </summary>
    private static bool IsArabicScript(char c) =>
        c is >= '\u0600' and <= '\u06FF' // Arabic
          or >= '\u0750' and <= '\u077F'   // Arabic supplement
          or >= '\uFB50' and <= '\uFDFF'   // Arabic presentation forms-A
          or >= '\uFE70' and <= '\uFEFC';  // Arabic presentation forms-B

    private static IEnumerable<(string Text, bool IsArabic)> SplitScriptRuns(string text, LatinFonts fonts)
    {
        // Without an honorific font, the whole line goes through the Latin font, Arabic included.
        if (fonts.Honorific is null || !text.Any(IsArabicScript))
        {
            yield return (text, false);
            yield break;
        }

        int start = 0;
        // The loop runs to text.Length so the final run is emitted. Spaces count as non-Arabic, so
        // spaces between Arabic words split the honorific into separate runs.
        for (int i = 1; i <= text.Length; i++)
        {
            if (i == text.Length || IsArabicScript(text[i]) != IsArabicScript(text[start]))
            {
                yield return (text[start..i], IsArabicScript(text[start]));
                start = i;
            }
        }
    }

    private static float MeasureLatin(string text, LatinFonts fonts)
    {
        var width = 0f;
        foreach (var (segment, isArabic) in SplitScriptRuns(text, fonts))
        {
            width += isArabic
                ? fonts.HonorificShaper!.Shape(segment, fonts.Honorific!).Width
                : fonts.Latin.MeasureText(segment, null);
        }
        return width;
    }

    // e.g. "EN-NAS  ·  6": upper-cased surah name and ayah number.
    private static string BuildReference(int surahNumber, int ayahNumber)
    {
        return $"{SurahName(surahNumber).ToUpperInvariant()}  ·  {ayahNumber}";
    }

    // Albanian transliterations of the 114 surah names, used for the ayah reference row.
    private static string SurahName(int n) => n switch
    {
        1 => "El-Fatiha", 2 => "El-Bekare", 3 => "Ali Imran", 4 => "En-Nisa",
        5 => "El-Maide", 6 => "El-En'am", 7 => "El-A'raf", 8 => "El-Enfal",
        9 => "Et-Teube", 10 => "Junus", 11 => "Hud", 12 => "Jusuf",
        13 => "Er-Ra'd", 14 => "Ibrahim", 15 => "El-Hixhr", 16 => "En-Nahl",
        17 => "El-Isra", 18 => "El-Kehf", 19 => "Merjem", 20 => "Ta-Ha",
        21 => "El-Enbija", 22 => "El-Haxhxh", 23 => "El-Mu'minun", 24 => "En-Nur",
        25 => "El-Furkan", 26 => "Esh-Shu'ara", 27 => "En-Neml", 28 => "El-Kasas",
        29 => "El-Ankebut", 30 => "Er-Rum", 31 => "Lukman", 32 => "Es-Sexhde",
        33 => "El-Ahzab", 34 => "Sebe", 35 => "Fatir", 36 => "Ja-Sin",
        37 => "Es-Saffat", 38 => "Sad", 39 => "Ez-Zumer", 40 => "Gafir",
        41 => "Fussilet", 42 => "Esh-Shura", 43 => "Ez-Zuhruf", 44 => "Ed-Duhan",
        45 => "El-Xhathije", 46 => "El-Ahkaf", 47 => "Muhammed", 48 => "El-Feth",
        49 => "El-Huxhurat", 50 => "Kaf", 51 => "Ez-Zarijat", 52 => "Et-Tur",
        53 => "En-Nexhm", 54 => "El-Kamer", 55 => "Er-Rahman", 56 => "El-Vakia",
        57 => "El-Hadid", 58 => "El-Muxhadile", 59 => "El-Hashr", 60 => "El-Mumtehine",
        61 => "Es-Saff", 62 => "El-Xhumu'a", 63 => "El-Munafikun", 64 => "Et-Tegabun",
        65 => "Et-Talak", 66 => "Et-Tahrim", 67 => "El-Mulk", 68 => "El-Kalem",
        69 => "El-Hakka", 70 => "El-Mearixh", 71 => "Nuh", 72 => "El-Xhinn",
        73 => "El-Muzzemmil", 74 => "El-Muddethir", 75 => "El-Kijame", 76 => "El-Insan",
        77 => "El-Murselat", 78 => "En-Nebe", 79 => "En-Nazi'at", 80 => "Abese",
        81 => "Et-Tekvir", 82 => "El-Infitar", 83 => "El-Mutaffifin", 84 => "El-Inshikak",
        85 => "El-Buruxh", 86 => "Et-Tarik", 87 => "El-A'la", 88 => "El-Gashije",
        89 => "El-Fexhxhr", 90 => "El-Beled", 91 => "Esh-Shems", 92 => "El-Lejl",
        93 => "Ed-Duha", 94 => "Esh-Sherh", 95 => "Et-Tin", 96 => "El-Alek",
        97 => "El-Kadr", 98 => "El-Bejjine", 99 => "Ez-Zelzele", 100 => "El-Adijat",
        101 => "El-Kari'a", 102 => "Et-Tekathur", 103 => "El-Asr", 104 => "El-Humeze",
        105 => "El-Fil", 106 => "Kurejsh", 107 => "El-Ma'un", 108 => "El-Keuther",
        109 => "El-Kafirun", 110 => "En-Nasr", 111 => "El-Mesed", 112 => "El-Ihlas",
        113 => "El-Felek", 114 => "En-Nas",
        _ => $"Sure {n}",
    };

    /// <summary>
    /// A single word wider than maxWidth still gets a line of its own and overflows rather than
    /// being broken. Empty text gives no lines, which also removes the divider.
    /// </summary>
    private static List<string> WrapArabicText(string text, float maxWidth, SKShaper shaper, SKFont font)
    {
        // Greedy wrap: words accumulate until adding the next word would exceed the width;
        // measurement uses the real HarfBuzz-shaped width, so line breaks match what is drawn.
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var lines = new List<string>();
        var current = new List<string>();

        foreach (var word in words)
        {
            current.Add(word);
            var candidate = string.Join(' ', current);
            // Each candidate reshapes the whole line, so cost grows quadratically with words per
            // line.
            if (shaper.Shape(candidate, font).Width > maxWidth && current.Count > 1)
            {
                current.RemoveAt(current.Count - 1);
                lines.Add(string.Join(' ', current));
                current.Clear();
                current.Add(word);
            }
        }
        if (current.Count > 0)
        {
            lines.Add(string.Join(' ', current));
        }

        return lines;
    }

    /// <summary>
    /// This uses the same greedy rule as the Arabic wrap, but measures with MeasureLatin so that
    /// honorific runs count at their larger size.
    /// </summary>
    private static List<string> WrapLatinText(string text, float maxWidth, LatinFonts fonts)
    {
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var lines = new List<string>();
        var current = new List<string>();

        foreach (var word in words)
        {
            current.Add(word);
            var candidate = string.Join(' ', current);
            if (MeasureLatin(candidate, fonts) > maxWidth && current.Count > 1)
            {
                current.RemoveAt(current.Count - 1);
                lines.Add(string.Join(' ', current));
                current.Clear();
                current.Add(word);
            }
        }
        if (current.Count > 0)
        {
            lines.Add(string.Join(' ', current));
        }

        return lines;
    }

    /// <summary>
    /// Only the six-digit RRGGBB form is accepted, with or without '#'. Any other length or non-hex
    /// input falls back to opaque white. Because of the 6-digit length check, alpha cannot be
    /// given.
    /// </summary>
    private static SKColor ParseHexColor(string hex)
    {
        hex = hex.TrimStart('#');
        if (hex.Length != 6)
        {
            return SKColors.White;
        }

        try
        {
            return new SKColor(
                Convert.ToByte(hex.Substring(0, 2), 16),
                Convert.ToByte(hex.Substring(2, 2), 16),
                Convert.ToByte(hex.Substring(4, 2), 16));
        }
        catch (FormatException)
        {
            return SKColors.White;
        }
    }
}
