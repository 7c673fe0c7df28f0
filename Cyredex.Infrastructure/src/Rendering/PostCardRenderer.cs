/*
 * Renders a square-or-portrait text card to PNG bytes on an RGBA bitmap. RenderAsync paints the
 * layers in a fixed order: backdrop, scrim, readability panel, top motif, frame, verse and
 * attribution, then watermark. The panel samples pixels already on the bitmap, so it has to run
 * after the backdrop and scrim and before any text. Every size is a design value at 1080 px width
 * multiplied by the scale factor s. The rendering itself is synchronous, and its result is wrapped
 * in a completed task.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Application.PostStyles;
using Cyredex.Application.DTOs;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using SkiaSharp.HarfBuzz;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Renders single-verse social cards through SkiaSharp + a HarfBuzz shaper.
///
/// Card composition: optional photo backdrop or gradient → scrim → readability
/// panel → top motif → shadowed verse → rule + attribution → watermark.
/// </summary>
public class PostCardRenderer : IPostCardRenderer
{
    /// <summary>
    /// Logger injected through the constructor; it is used only for the debug line at the start of
    /// each render.
    /// </summary>
    private ILogger<PostCardRenderer> _logger;

    public PostCardRenderer(ILogger<PostCardRenderer> logger)
    {
        _logger = logger;
    }

    public Task<byte[]> RenderAsync(PostCardOptions opts, CancellationToken ct)
    {
        PostStyleDef style = PostStyleCatalog.Get(opts.StyleKey);
        int width = opts.Width;
        int height = opts.Height;
        float s = width / 1080f; // scale all design metrics against the 1080 reference

        _logger.LogDebug("Rendering post card {Style} {W}x{H} transparent={T}",
             style.Key, width, height, opts.Transparent);

        using var bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(bmp);

        // Start from a transparent surface.
        canvas.Clear(SKColors.Transparent);
        // True for transparent cards and whenever a photo path is given, whether or not the file
        // exists; DrawScrim uses it to choose full or half strength.
        bool hasMedia = opts.Transparent || !string.IsNullOrEmpty(opts.BasePhotoPath);

        // Baked library backdrop (solid exports only)
        if (!opts.Transparent)
        {
            // Solid exports use the photo when the file exists and otherwise fall back to the
            // style's two-colour gradient; transparent exports get neither, so only the scrim and
            // later layers cover the cleared surface.
            if (!string.IsNullOrEmpty(opts.BasePhotoPath) && File.Exists(opts.BasePhotoPath))
            {
                DrawCoverPhoto(canvas, opts.BasePhotoPath, width, height);
            }
            else
            {
                DrawGradientBackground(canvas, width, height, style.BgTop, style.BgBottom);
            }
        }

        // Readability scrim
        DrawScrim(canvas, width, height, style.Scrim, hasMedia);

        // SKTypeface.FromFile returns null when the font cannot be loaded, and that is turned into
        // FileNotFoundException here; the same typeface is shared by the shaper and every font
        // below.
        using var typeface = SKTypeface.FromFile(opts.FontPath)
                ?? throw new FileNotFoundException("Post font not found: " + opts.FontPath);
        using var shaper = new SKShaper(typeface);

        // A caller-supplied text colour takes precedence over the style's, and an unparsable value
        // falls back to white.
        var textColor = ParseHex(opts.TextColorOverride ?? style.TextColor, SKColors.White);
        var accentColor = ParseHex(style.AccentColor, new SKColor(0xC9, 0xA9, 0x61));

        // The side margin is both the horizontal inset for left-aligned text and the edge of the
        // panel; at width 1080 it is 110 px, which leaves 860 px for wrapping.
        float sideMargin = 110f * s;
        float maxWidth = width - sideMargin * 2f;

        bool leftAlign = style.Align == PostTextAlign.Left;

        string body = (opts.BodyText ?? string.Empty).Trim();
        if (style.Uppercase) body = body.ToUpperInvariant();
        // The placeholder guarantees the wrap produces at least one drawable line, so later layout
        // never works from an empty body.
        if (string.IsNullOrWhiteSpace(body)) body = "…";

        // Size the verse to comfortably fit below the top motif and above the
        // attribution block; the vertical band and panel are sized afterwards
        // from the actual wrapped line count.
        float maxFont = style.BaseFontSize * s * Math.Clamp(opts.FontScale, 0.5f, 2.0f);
        // The smallest size the shrink loop aims for; it is 24 px at 1080 width.
        float minFont = 24f * s;
        // The verse alone may take at most 60% of the card height, for example 810 px on a 1350 px
        // card.
        float maxTextBlock = height * 0.60f;

        List<string> lines;
        float lineHeight;

        // Local function that assigns both lines and lineHeight. It rewraps at the current size
        // and shrinks the size by 6% until the lines fit maxTextBlock or the size reaches minFont.
        // Example: base 64 with spacing 1.3 gives a line height of 83.2, so 10 lines need 832 >
        // 810 and the next try uses 60.16. The final size can land up to one 6% step below
        // minFont.
        void SizeBody()
        {
            while (true)
            {
                using var probe = new SKFont(typeface, maxFont, 1.0f, 0f);
                lines = WrapText(body, maxWidth, probe);
                lineHeight = maxFont * style.LineSpacing;
                if (lines.Count * lineHeight <= maxTextBlock || maxFont <= minFont) break;
                maxFont *= 0.94f;
            }
        }
        SizeBody();

        // Built from the size SizeBody settled on, so the drawn lines match the widths that were
        // measured during wrapping.
        using var font = new SKFont(typeface, maxFont, 1.0f, 0f)
        {
            Edging = SKFontEdging.SubpixelAntialias,
            Subpixel = true
        };

        bool hasSource = !string.IsNullOrWhiteSpace(opts.Attribution);
        bool hasTranslator = !string.IsNullOrWhiteSpace(opts.Translator);
        bool hasAttribution = hasSource || hasTranslator;
        // Attribution and translator sizes follow the verse size but have floors. At s = 1 and a
        // 64 px verse, the attribution is max(24, 25.6) = 25.6 and the translator is max(20, 19.2)
        // = 20.
        float attrSize = Math.Max(24f * s, maxFont * 0.40f);
        float userSize = Math.Max(20f * s, maxFont * 0.30f);
        using var attrFont = new SKFont(typeface, attrSize, 1.0f, 0f)
        {
            Edging = SKFontEdging.SubpixelAntialias,
            Subpixel = true
        };
        using var userFont = new SKFont(typeface, userSize, 1.0f, 0f)
        {
            Edging = SKFontEdging.SubpixelAntialias,
            Subpixel = true
        };

        string attribCaps = (opts.Attribution ?? string.Empty).Trim().ToUpperInvariant();
        // The translator line is a fixed prefix plus the trimmed name; it stays empty when no
        // translator is given, which DrawSpacedText treats as nothing to draw.
        string userText = hasTranslator ? "Përktheu: " + opts.Translator.Trim() : string.Empty;

        // Vertical space reserved for the top motif, which is zero for styles without one; the
        // motif itself may draw outside this band.
        float topHeight = DecorationTopHeight(style.Decoration, s);
        float topMargin = 40f * s;
        float bodyBlock = lines.Count * lineHeight;
        float dividerH = 44f * s;
        float dividerGap = hasAttribution ? 2f * s : 0f;     // rule→attr gap
        float attribBlockGap = hasAttribution ? 30f * s : 0f;
        float attribBlock = hasSource ? attrSize : 0f;
        float interLine = hasSource && hasTranslator ? 16f * s : 0f;
        float userBlock = hasTranslator ? userSize : 0f;

        // Total block height. It adds the motif and its margin only when a motif exists, then the
        // verse, then the rule, the gaps and the one or two attribution lines only when either
        // attribution field is present.
        float blockH = topHeight + (topHeight > 0 ? topMargin : 0f) + bodyBlock
                     + (hasAttribution ? dividerH + dividerGap + attribBlockGap + attribBlock + interLine + userBlock : 0f);

        float topMargin2 = 150f * s;
        // The free vertical space left after the block.
        float bottomMargin = height - blockH;
        // centerY is used as the top of the block, not its middle. TextPositionY scales the free
        // space, and the result is clamped so at least 150·s remains above and below. Example:
        // height 1350 and blockH 600 give 750 free; a position of 0.5 gives 375, which lies inside
        // [150, 600]. When the block does not fit, the top is pinned at 150·s.
        float centerY = bottomMargin > 0
            ? Math.Clamp(opts.TextPositionY * bottomMargin, topMargin2, Math.Max(topMargin2, bottomMargin - topMargin2))
            : topMargin2;

        float y = centerY;

        // Readability panel behind the verse block.
        DrawReadabilityPanel(canvas, bmp, width, height, centerY, blockH, sideMargin, s,
            textColor, opts.TextBackdrop);

        // Top decoration sits ABOVE the text block — drawn before `y` advances past it.
        if (topHeight > 0)
        {
            // The motif is drawn at the block top, and y then moves past it so the verse starts
            // below the reserved band.
            DrawTopDecoration(canvas, style.Decoration, width, y, topHeight, s,
                accentColor, sideMargin, leftAlign, typeface);
            y += topHeight + topMargin;
        }

        // Frame motif surrounds the whole card (drawn once, behind the text)
        if (style.Decoration == PostDecoration.Frame)
            DrawFrame(canvas, width, height, s, accentColor);

        // The shadow has no offset; it is the same glyphs blurred and darkened underneath, and the
        // blur radius scales with the card.
        using var shadow = new SKPaint
        {
            Color = new SKColor(0, 0, 0, 165),
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 9f * s)
        };
        using var textPaint = new SKPaint { Color = textColor, IsAntialias = true };
        // Styles with glow pass the accent colour down, and DrawTextLine adds a wide faint blurred
        // pass in that colour before the shadow.
        var glow = style.Glow ? (SKColor?)accentColor : null;

        // Verse — the first baseline sits one font size below the block top.
        float baseline = y + maxFont;
        // Empty lines from blank paragraphs still advance the baseline, so the spacing between
        // paragraphs is kept even though nothing is drawn on those lines.
        foreach (var line in lines)
        {
            DrawTextLine(canvas, shaper, line, width, baseline, font, textPaint, shadow, leftAlign, sideMargin, glow, s);
            baseline += lineHeight;
        }

        // Attribution block
        if (hasAttribution)
        {
            // The rule sits dividerH below the last line slot, and the attribution starts
            // dividerGap + attribBlockGap below the rule.
            float dividerY = y + bodyBlock + dividerH;
            // The rule is aligned like the text: centred, or starting at the side margin when
            // left-aligned.
            DrawAttributionDivider(canvas, width, dividerY, s, accentColor, leftAlign, sideMargin);
            float current = dividerY + dividerGap + attribBlockGap;

            if (!string.IsNullOrWhiteSpace(opts.Attribution))
            {
                // 0.82 of the font size places the baseline roughly where the cap height ends, so
                // the visible glyph top sits at current.
                float attrBaseline = current + attribBlock * 0.82f;
                using var attrPaint = new SKPaint { Color = accentColor, IsAntialias = true };
                DrawSpacedText(canvas, attribCaps, width, attrBaseline,
                    attrFont, attrPaint, leftAlign, sideMargin, 3f * s);
                // The translator line starts interLine below the attribution baseline; without a
                // source, current stays at the gap under the rule.
                current = attrBaseline + interLine;
            }

            if (!string.IsNullOrWhiteSpace(userText))
            {
                float userBaseline = current + userSize * 0.82f;
                using var userPaint = new SKPaint { Color = textColor.WithAlpha(150), IsAntialias = true };
                DrawSpacedText(canvas, userText, width, userBaseline,
                    userFont, userPaint, leftAlign, sideMargin, 1.2f * s);
            }
        }

        // Watermark logo
        if (!string.IsNullOrEmpty(opts.WatermarkPath) && File.Exists(opts.WatermarkPath))
            DrawWatermark(canvas, opts.WatermarkPath, width, height, s);

        // The finished bitmap is wrapped and encoded losslessly as PNG, and the bytes are copied
        // out before the using scopes dispose the bitmap and the encoded data.
        using var image = SKImage.FromBitmap(bmp);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return Task.FromResult(data.ToArray());
    }

    /// <summary>
    /// Fills the card with a vertical two-stop gradient and falls back to fixed dark colours when
    /// the style's hex values do not parse. A second pass adds a faint white diagonal wash that
    /// fades out by the middle of the card.
    /// </summary>
    private static void DrawGradientBackground(SKCanvas canvas, int w, int h, string top, string bottom)
    {
        var c1 = ParseHex(top, new SKColor(0x1A, 0x26, 0x20));
        var c2 = ParseHex(bottom, new SKColor(0x0B, 0x12, 0x0E));

        using var shader = SKShader.CreateLinearGradient(
            new SKPoint(0, 0), new SKPoint(0, h),
            new[] { c1, c2 },
            new[] { 0f, 1f },
            SKShaderTileMode.Clamp);
        using var paint = new SKPaint { Shader = shader, IsAntialias = true };
        canvas.DrawRect(0, 0, w, h, paint);

        // Subtle highlight sweep, top-left → center
        using var hiShader = SKShader.CreateLinearGradient(
            new SKPoint(0, 0), new SKPoint(w, h),
            new[] { new SKColor(255, 255, 255, 10), new SKColor(255, 255, 255, 0) },
            new[] { 0f, 0.5f }, SKShaderTileMode.Clamp);
        using var hiPaint = new SKPaint { Shader = hiShader, IsAntialias = true };
        canvas.DrawRect(0, 0, w, h, hiPaint);
    }

    /// <summary>
    /// Scales the logo to fit inside a box of 30% of the width by 8.5% of the height, keeping its
    /// aspect ratio. It centres the logo horizontally and places its bottom 70·s above the card's
    /// bottom edge. An undecodable or zero-sized image is skipped.
    /// </summary>
    private static void DrawWatermark(SKCanvas canvas, string path, int w, int h, float s)
    {
        using var wmBmp = SKBitmap.Decode(path);
        if (wmBmp is null || wmBmp.Width == 0 || wmBmp.Height == 0) return;

        float maxWmWidth = w * 0.30f;
        float maxWmHeight = h * 0.085f;

        // The smaller ratio keeps both sides inside the box. Example: a 1000×200 logo on a
        // 1080×1350 card gives min(0.324, 0.574), so it is drawn at 324×64.8.
        float ratio = Math.Min(maxWmWidth / wmBmp.Width, maxWmHeight / wmBmp.Height);
        if (ratio <= 0) return;

        float drawWidth = wmBmp.Width * ratio;
        float drawHeight = wmBmp.Height * ratio;

        float x = (w - drawWidth) / 2;
        float y = h - drawHeight - 70f * s;

        using var image = SKImage.FromBitmap(wmBmp);
        var rect = SKRect.Create(x, y, drawWidth, drawHeight);
        var sampling = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
        using var wkPaint = new SKPaint { Color = SKColors.White.WithAlpha(235) };
        canvas.DrawImage(image, rect, sampling, wkPaint);
    }

    /// <summary>Cover-fits a baked photo to the card (center-cropped, no stretch).</summary>
    private static void DrawCoverPhoto(SKCanvas canvas, string path, int w, int h)
    {
        using var photo = SKBitmap.Decode(path);
        if (photo is null) return;

        // The larger of the two ratios makes the photo cover the whole card, and the overflow is
        // split evenly off both sides. Example: a 2000×1000 photo on a 1080×1350 card scales by
        // 1.35 to 2700×1350 and is drawn at x = −810.
        float scale = MathF.Max((float)w / photo.Width, (float)h / photo.Height);
        float dw = photo.Width * scale;
        float dh = photo.Height * scale;
        float x = (w - dw) / 2f;
        float y = (h - dh) / 2f;

        using var image = SKImage.FromBitmap(photo);
        var rect = SKRect.Create(x, y, dw, dh);
        var sampling = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
        canvas.DrawImage(image, rect, sampling, (SKPaint)null);
    }

    /// <summary>
    /// Tonal scrim over the backdrop. Photo and transparent cards get the full
    /// strength; plain gradient cards get half.
    /// </summary>
    private static void DrawScrim(SKCanvas canvas, int w, int h, PostScrim scrim, bool hasMedia)
    {
        if (scrim == PostScrim.None) return;
        // Half strength applies only to gradient cards; each alpha below is multiplied by this
        // value before it is cast to a byte.
        float m = hasMedia ? 1f : 0.5f;

        switch (scrim)
        {
            // Clear for the top 45% of the height, then a ramp to black at alpha 210·m at the
            // bottom edge.
            case PostScrim.Bottom:
                {
                    using var g = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, h),
                        new[] { new SKColor(0, 0, 0, 0), new SKColor(0, 0, 0, 0), new SKColor(0, 0, 0, (byte)(210f * m)) },
                        new[] { 0f, 0.45f, 1.0f }, SKShaderTileMode.Clamp);
                    using var p = new SKPaint { Shader = g };
                    canvas.DrawRect(0, 0, w, h, p);
                    break;
                }
            case PostScrim.Full:
                {
                    using var p = new SKPaint { Color = new SKColor(0, 0, 0, (byte)(120f * m)) };
                    canvas.DrawRect(0, 0, w, h, p);
                    break;
                }
            // The radius is 95% of the half-diagonal, so the corners get close to full darkness,
            // and the inner 35% of the radius stays clear.
            case PostScrim.Vignette:
                {
                    float cx = w / 2f, cy = h / 2f;
                    float r = MathF.Sqrt(cx * cx + cy * cy) * 0.95f;
                    using var g = SKShader.CreateRadialGradient(new SKPoint(cx, cy), r,
                        new[] { new SKColor(0, 0, 0, 0), new SKColor(0, 0, 0, (byte)(200f * m)) },
                        new[] { 0.35f, 1.0f }, SKShaderTileMode.Clamp);
                    using var p = new SKPaint { Shader = g };
                    canvas.DrawRect(0, 0, w, h, p);
                    break;
                }
        }
    }

    /// <summary>
    /// Soft-edged band behind the verse block. "dark" and "light" force the plate
    /// tone; "none" skips it. Auto mode picks a dark plate for light text and a
    /// light plate for dark text, and sets its strength from how close the sampled
    /// backdrop brightness is to the text brightness (no plate when contrast is ample).
    /// </summary>
    private static void DrawReadabilityPanel(SKCanvas canvas, SKBitmap bmp,
        int W, int H, float blockTop, float blockH, float padH, float s,
        SKColor textColor, string mode)
    {
        // Empty or missing mode means auto; matching ignores case and surrounding spaces, and
        // unrecognised values also take the auto path.
        mode = string.IsNullOrWhiteSpace(mode) ? "auto" : mode.Trim().ToLowerInvariant();
        if (mode == "none") return;

        // The panel extends 60·s above and below the block, clamped to the card. Its horizontal
        // extent is used only for sampling, while the band itself is drawn across the full width.
        float midY = Math.Max(0f, blockTop - 60f * s);
        float midB = Math.Min(H, blockTop + blockH + 60f * s);

        int x0 = (int)padH, x1 = W - (int)padH;
        int y0 = (int)midY, y1 = (int)midB;
        if (y1 <= y0 || x1 <= x0) return;

        // Rec. 601 luma of the text colour, scaled to 0–1; white is 1.
        float brightText = (0.299f * textColor.Red + 0.587f * textColor.Green + 0.114f * textColor.Blue) / 255f;

        bool darkPlate;
        float maxA;

        if (mode == "dark") { darkPlate = true; maxA = 175f; }
        else if (mode == "light") { darkPlate = false; maxA = 175f; }
        else
        {
            // About a 12×10 grid of sample points over the band, with a step of at least 1 px so
            // the loops always advance.
            int stepY = Math.Max(1, (y1 - y0) / 12);
            int stepX = Math.Max(1, (x1 - x0) / 10);

            float phIntensity = 0f;
            int sampled = 0, transparent = 0;
            for (int ypix = y0; ypix < y1; ypix += stepY)
            for (int xpix = x0; xpix < x1; xpix += stepX)
            {
                var px = bmp.GetPixel(Math.Clamp(xpix, 0, W - 1), Math.Clamp(ypix, 0, H - 1));
                // Nearly transparent pixels, which come from transparent exports with little or no
                // scrim, are counted separately and left out of the mean.
                if (px.Alpha < 12) { transparent++; continue; }
                phIntensity += (0.299f * px.Red + 0.587f * px.Green + 0.114f * px.Blue) / 255f;
                sampled++;
            }

            // Light text gets a dark plate and dark text a light plate.
            darkPlate = brightText > 0.5f;

            // When the band is mostly transparent, the brightness cannot be judged, so a medium
            // plate is used.
            if (sampled == 0 || transparent > sampled) { maxA = 120f; }
            else {
                float photoMean = phIntensity / sampled;
                float delta = Math.Abs(brightText - photoMean);
                // The plate fades out as the brightness difference approaches 0.5. Example: white
                // text over a mean of 0.7 gives a delta of 0.3 and an excess of 0.2, so the alpha
                // is 84. A mean of 0.4 gives a delta of 0.6, and no panel is drawn.
                float excess = 0.5f - delta;
                if (excess <= 0f) return;
                maxA = Math.Clamp(excess * 420f, 0f, 210f);
            }
        }

        var plate = darkPlate ? new SKColor(0, 0, 0) : new SKColor(255, 255, 255);
        // The plate is solid between 14% and 86% of the band height and fades to clear at both
        // ends, which gives the soft edges.
        using var shader = SKShader.CreateLinearGradient(
            new SKPoint(0, midY), new SKPoint(0, midB),
            new[] { plate.WithAlpha(0), plate.WithAlpha((byte)maxA), plate.WithAlpha((byte)maxA), plate.WithAlpha(0) },
            new[] { 0f, 0.14f, 0.86f, 1f },
            SKShaderTileMode.Clamp);
        using var paint = new SKPaint { Shader = shader };
        canvas.DrawRect(0, midY, W, midB - midY, paint);
    }

    /// <summary>
    /// Height kept free for each top motif in RenderAsync's layout; Frame and other values reserve
    /// nothing.
    /// </summary>
    private static float DecorationTopHeight(PostDecoration d, float s) => d switch
    {
        PostDecoration.QuoteMarks => 90f * s,
        PostDecoration.Divider => 10f * s,
        PostDecoration.Ornament => 40f * s,
        _ => 0f
    };

    private static void DrawTopDecoration(SKCanvas canvas, PostDecoration d, int w,
        float top, float h, float s, SKColor accent, float padH, bool left, SKTypeface typeface)
    {
        switch (d)
        {
            case PostDecoration.QuoteMarks:
                {
                    using var qFont = new SKFont(typeface, 150f * s);
                    using var qPaint = new SKPaint { Color = accent.WithAlpha(210), IsAntialias = true };
                    float qx = left ? padH : w / 2f;
                    var align = left ? SKTextAlign.Left : SKTextAlign.Center;
                    // A large opening quote glyph in the accent colour, anchored at the margin or
                    // centred, with its baseline 120·s below the band top.
                    canvas.DrawText("“", qx, top + 120f * s, align, qFont, qPaint);
                    break;
                }
            case PostDecoration.Divider:
                {
                    using var p = new SKPaint { Color = accent, IsAntialias = true };
                    float rw = 92f * s;
                    float rh = 8f * s;
                    float rx = left ? padH : (w - rw) / 2f;
                    // A pill-shaped bar 92·s wide, with its corner radius at half its height.
                    canvas.DrawRoundRect(rx, top, rw, rh, rh / 2f, rh / 2f, p);
                    break;
                }
            case PostDecoration.Ornament:
                {
                    using var p = new SKPaint { Color = accent, IsAntialias = true };
                    float cy = top + h / 2f;
                    float cx = left ? padH + 6f * s : w / 2f;
                    float d2 = 5f * s;   // half-diagonal
                    float gap = 22f * s;
                    // Three diamonds at −1, 0 and +1 gap from the anchor, each drawn as a closed
                    // four-point path.
                    for (int i = -1; i <= 1; i++)
                    {
                        float dx = cx + i * gap;
                        using var path = new SKPath();
                        path.MoveTo(dx, cy - d2);
                        path.LineTo(dx + d2, cy);
                        path.LineTo(dx, cy + d2);
                        path.LineTo(dx - d2, cy);
                        path.Close();
                        canvas.DrawPath(path, p);
                    }
                    using var line = new SKPaint { Color = accent.WithAlpha(120), StrokeWidth = 1.4f * s, IsAntialias = true };
                    // Thin lines run from 1.7 to 3.2 gaps out on each side of the anchor; in
                    // left-aligned mode they are not shifted, so the left line extends past the
                    // margin.
                    canvas.DrawLine(cx - gap * 3.2f, cy, cx - gap * 1.7f, cy, line);
                    canvas.DrawLine(cx + gap * 1.7f, cy, cx + gap * 3.2f, cy, line);
                    break;
                }
        }
    }

    /// <summary>
    /// Two stroked rectangles inset 44·s and 54·s from the edges; the inner one is thinner and
    /// fainter.
    /// </summary>
    private static void DrawFrame(SKCanvas canvas, int w, int h, float s, SKColor accent)
    {
        float m = 44f * s;
        using var p = new SKPaint
        {
            Color = accent.WithAlpha(150),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2f * s
        };
        canvas.DrawRect(m, m, w - 2 * m, h - 2 * m, p);

        using var inner = new SKPaint
        {
            Color = accent.WithAlpha(70),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f * s
        };
        float m2 = m + 10f * s;
        canvas.DrawRect(m2, m2, w - 2 * m2, h - 2 * m2, inner);
    }

    /// <summary>
    /// A 70·s round-capped rule, 3·s thick, in the accent colour at alpha 200.
    /// </summary>
    private static void DrawAttributionDivider(SKCanvas canvas, int w, float y, float s,
        SKColor accent, bool left, float padH)
    {
        using var p = new SKPaint
        {
            Color = accent.WithAlpha(200),
            IsAntialias = true,
            StrokeWidth = 3f * s,
            StrokeCap = SKStrokeCap.Round
        };
        float width = 70f * s;
        float x = left ? padH : (w - width) / 2f;
        canvas.DrawLine(x, y, x + width, y, p);
    }

    private static void DrawTextLine(SKCanvas canvas, SKShaper shaper, string line,
        int w, float y, SKFont font, SKPaint textPaint, SKPaint shadow, bool left,
        float padH, SKColor? glow, float s)
    {
        if (string.IsNullOrEmpty(line)) return;

        // The shaped width, measured with the same shaper and font used for drawing, is what
        // centres complex scripts correctly.
        float width = shaper.Shape(line, font).Width;
        float x = left ? padH : (w - width) / 2f;

        if (glow.HasValue)
        {
            using var g = new SKPaint
            {
                Color = glow.Value.WithAlpha(46),
                IsAntialias = true,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 24f * s)
            };
            canvas.DrawShapedText(shaper, line, x, y, font, g);
        }
        // Each pass is drawn at the same position, with glow first and the text last, so later
        // passes sit on top.
        canvas.DrawShapedText(shaper, line, x, y, font, shadow);
        canvas.DrawShapedText(shaper, line, x, y, font, textPaint);
    }

    /// <summary>Draws text with tracking (letter-spacing), centered or left-anchored.</summary>
    private static void DrawSpacedText(SKCanvas canvas, string text, int w, float y,
        SKFont font, SKPaint paint, bool left, float padH, float letterSpacing)
    {
        if (string.IsNullOrEmpty(text)) return;

        // Each character's advance plus the tracking, minus one trailing gap. Example: advances of
        // 20 and 22 with a spacing of 3 give 45.
        float totalWidth = 0f;
        foreach (char c in text)
            totalWidth += font.MeasureText(c.ToString()) + letterSpacing;
        totalWidth -= letterSpacing;

        float x = left ? padH : (w - totalWidth) / 2f;
        foreach (char c in text)
        {
            // Characters are drawn one at a time with left alignment, so the tracking gap can be
            // inserted after each.
            canvas.DrawText(c.ToString(), x, y, SKTextAlign.Left, font, paint);
            x += font.MeasureText(c.ToString()) + letterSpacing;
        }
    }

    // Greedy word wrap per paragraph, measured with the given font.
    private static List<string> WrapText(string text, float maxWidth, SKFont font)
    {
        var allLines = new List<string>();
        // Carriage returns are dropped so CRLF and LF input both split into the same paragraphs.
        var paragraphs = text.Replace("\r", "").Split('\n');

        foreach (var para in paragraphs)
        {
            var words = para.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank paragraph becomes an empty line, which keeps the vertical gap the writer
            // intended.
            if (words.Length == 0) { allLines.Add(""); continue; }

            var currentLine = new List<string>();
            foreach (var word in words)
            {
                currentLine.Add(word);

                float width = font.MeasureText(string.Join(" ", currentLine));

                // Greedy fit: the word that overflows starts the next line. A single word wider
                // than maxWidth stays alone on its own line, because the count check prevents an
                // empty line.
                if (width > maxWidth && currentLine.Count > 1)
                {
                    currentLine.RemoveAt(currentLine.Count - 1);
                    allLines.Add(string.Join(" ", currentLine));
                    currentLine.Clear();
                    currentLine.Add(word);
                }
            }

            if (currentLine.Count > 0)
                allLines.Add(string.Join(" ", currentLine));
        }

        return allLines;
    }

    /// <summary>
    /// Accepts an optional leading #. Six digits give an opaque colour, and eight digits read the
    /// fourth pair as alpha. Any other length, or non-hex digits, which raise FormatException,
    /// returns the fallback.
    /// </summary>
    private static SKColor ParseHex(string hex, SKColor fallback)
    {
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        hex = hex.TrimStart('#');
        try
        {
            if (hex.Length == 6)
                return new SKColor(
                    Convert.ToByte(hex[..2], 16),
                    Convert.ToByte(hex.Substring(2, 2), 16),
                    Convert.ToByte(hex.Substring(4, 2), 16));
            if (hex.Length == 8)
                return new SKColor(
                    Convert.ToByte(hex[..2], 16),
                    Convert.ToByte(hex.Substring(2, 2), 16),
                    Convert.ToByte(hex.Substring(4, 2), 16),
                    Convert.ToByte(hex.Substring(6, 2), 16));
        }
        catch (FormatException) { /* fall through to fallback */ }
        return fallback;
    }
}
