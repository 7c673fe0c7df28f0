using SkiaSharp;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Renders the creator's social-handle bar as a transparent 1080×1920 PNG - the same idea
/// as <see cref="TitleOverlayRenderer"/>. The bar sits near the bottom of the canvas with
/// the platform icons centered in a row inside it.
/// </summary>
public static class SocialOverlayRenderer
{
    public record SocialEntry(string Platform, string Handle);

    private const int W = 1080;
    private const int H = 1920;
    private const int BarH = 110;
    private const int BottomPad = 70;

    /// <summary>
    /// Platform marks drawn into the bar: Font Awesome Brands codepoints and the brand
    /// color each glyph is painted in.
    /// </summary>
    private static readonly Dictionary<string, (string Glyph, SKColor Color)> PlatformGlyphs = new()
    {
        ["YT"] = ("\uF09A", new SKColor(0x18, 0x77, 0xF2)),
        ["IG"] = ("\uF16D", new SKColor(0xE4, 0x40, 0x5F)),
        ["TT"] = ("\uE07B", new SKColor(0xFF, 0xFF, 0xFF)),
    };

    /// <summary>Icon box size in canvas pixels.</summary>
    private const float IconSize = 68f;

    public const float BottomClearanceY = 204f;

    /// <summary>
    /// Renders the social handle bar. The bar fill depends on <paramref name="style"/>:
    /// "Subtle" is a lighter panel, "Ghost" and the icon-badge styles ("WhiteIcons",
    /// "BlackIcons", "Custom") draw no panel, anything else draws the solid panel.
    /// </summary>
    public static byte[] Render(string fontPath, IReadOnlyList<SocialEntry> entries, string style = "Solid", string? customColorHex = null)
    {
        // An empty list returns a zero-length array rather than a blank PNG, so callers must check
        // the length before using the result as an image.
        if (entries.Count == 0) return [];

        using var bmp = new SKBitmap(W, H, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        using var canvas = new SKCanvas(bmp);
        canvas.Clear(SKColors.Transparent);

        using var typeface = SKTypeface.FromFile(fontPath) ?? SKTypeface.Default;
        string faPath = Path.Combine(Path.GetDirectoryName(fontPath)!, "fa-brands-400.ttf");
        // The icon font is looked up beside the text font. If it is absent, faTypeface is null, so
        // plain styles draw lettered tiles and badge styles draw two-letter text inside the
        // circle.
        using var faTypeface = File.Exists(faPath) ? SKTypeface.FromFile(faPath) : null;

        // With the constants, barTop = 1920 - 110 - 70 = 1740, so the bar spans y 1740–1850 and
        // leaves 70px of the canvas below it.
        float barTop = H - BarH - BottomPad;
        float barW = W - 80f;
        float barX = 40f;

        // Any unrecognised style, including the default "Solid", gets the 215-alpha panel. Only
        // the four listed names suppress it.
        byte fillAlpha = style switch
        {
            "Subtle" => (byte)140,
            "Ghost" or "WhiteIcons" or "BlackIcons" or "Custom" => (byte)0,
            _ => (byte)215,
        };

        // -- Soft translucent panel fill --
        if (fillAlpha > 0)
        {
            using var barPaint = new SKPaint { Color = new SKColor(0, 0, 0, fillAlpha), IsAntialias = true };
            canvas.DrawRoundRect(barX, barTop, barW, BarH, 22f, 22f, barPaint);

            using var borderPaint = new SKPaint
            {
                Color = new SKColor(255, 255, 255, 30),
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.2f,
            };
            canvas.DrawRoundRect(barX, barTop, barW, BarH, 22f, 22f, borderPaint);
        }

        const float gap = 22f;
        // Three icons give a row of 3*68 + 2*22 = 248 and startX = 40 + (1000 - 248) / 2 = 416.
        // One icon gives startX = 40 + (1000 - 68) / 2 = 506.
        float rowW = entries.Count * IconSize + (entries.Count - 1) * gap;
        float startX = barX + (barW - rowW) / 2f;
        float iconCy = barTop + BarH / 2f;
        for (int i = 0; i < entries.Count; i++)
        {
            float iconX = startX + i * (IconSize + gap);
            float iconY = iconCy - IconSize / 2f;
            DrawPlatformIcon(canvas, entries[i].Platform, iconX, iconY, IconSize, faTypeface, style, customColorHex);
        }

        using var img = SKImage.FromBitmap(bmp);
        using var data = img.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    /// <summary>
    /// Builds the SocialEntry list from individual handles, keyed by the "YT"/"IG"/"TT"
    /// abbreviations <see cref="PlatformGlyphs"/> uses. Empty handles are skipped.
    /// </summary>
    public static IReadOnlyList<SocialEntry> BuildEntries(string? youtube, string? instagram, string? tiktok)
    {
        // Output order is always YT, IG, TT whatever the caller's order, and it fixes the
        // left-to-right icon order in the bar.
        var entries = new List<SocialEntry?>
        {
            string.IsNullOrWhiteSpace(youtube) ? null : new SocialEntry("YT", youtube.Trim()),
            string.IsNullOrWhiteSpace(instagram) ? null : new SocialEntry("IG", instagram.Trim()),
            string.IsNullOrWhiteSpace(tiktok) ? null : new SocialEntry("TT", tiktok.Trim()),
        };
        // OfType drops the null placeholders, so all-blank input yields an empty list and Render
        // returns an empty array.
        return entries.OfType<SocialEntry>().ToList();
    }

    /// <summary>
    /// Draws a single platform icon in the size×size box whose top-left corner is (x, y).
    ///
    /// The badge styles draw a round badge with a contrasting glyph; otherwise the raw
    /// brand-colored glyph is drawn over a soft drop shadow, falling back to a lettered
    /// tile when no icon font or glyph is available.
    /// </summary>
    private static void DrawPlatformIcon(SKCanvas canvas, string platform, float x, float y, float size, SKTypeface? faTypeface, string style, string? customColorHex = null)
    {
        // The badge check comes before the font check, so badge styles still draw a circle even
        // when no icon font is available.
        if (style == "WhiteIcons" || style == "BlackIcons" || style == "Custom")
        {
            SKColor badgeColor = style switch
            {
                "WhiteIcons" => SKColors.White,
                "BlackIcons" => new SKColor(0x12, 0x12, 0x12),
                _ => ParseHexColor(customColorHex) ?? SKColors.White
            };
            SKColor glyphColor = ContrastingGlyphColor(badgeColor);

            DrawRoundedBadgeIcon(canvas, platform, x, y, size, faTypeface, badgeColor, glyphColor);
            return;
        }

        if (faTypeface == null || !PlatformGlyphs.TryGetValue(platform, out var brand))
        {
            DrawFallbackIcon(canvas, platform, x, y, size);
            return;
        }

        // Raw glyph (no badge circle) over a soft drop shadow.
        using var glyphFont = new SKFont(faTypeface, size * 0.88f)
        {
            Edging = SKFontEdging.SubpixelAntialias,
            Subpixel = true,
        };
        glyphFont.GetFontMetrics(out var gm);
        float gh = gm.Descent - gm.Ascent;
        // The metrics box is centered in the icon box, and subtracting Ascent (negative) turns
        // that top edge into a baseline. With size 68 the font is 68 * 0.88 ≈ 59.8.
        float gy = y + (size - gh) / 2f - gm.Ascent;
        float gw = glyphFont.MeasureText(brand.Glyph, out _);
        float gx = x + (size - gw) / 2f;

        using var glyphShadow = new SKPaint
        {
            Color = new SKColor(0, 0, 0, 90),
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 3f),
        };
        // The shadow is drawn first at the same position so the glyph covers it. Only the 3px blur
        // spill shows around the edges.
        canvas.DrawText(brand.Glyph, gx, gy, SKTextAlign.Left, glyphFont, glyphShadow);

        using var glyphPaint = new SKPaint { Color = brand.Color, IsAntialias = true };
        canvas.DrawText(brand.Glyph, gx, gy, SKTextAlign.Left, glyphFont, glyphPaint);
    }

    /// <summary>
    /// Draws a Font Awesome Brands glyph as a round badge icon: shadow -> solid circle in
    /// the requested badge color -> contrasting glyph color centered inside.
    /// </summary>
    private static void DrawRoundedBadgeIcon(
        SKCanvas canvas,
        string platform,
        float x,
        float y,
        float size,
        SKTypeface? faTypeface,
        SKColor badgeColor,
        SKColor glyphColor)
    {
        float centerX = x + size / 2f;
        float centerY = y + size / 2f;

        using var shadow = new SKPaint
        {
            Color = new SKColor(0, 0, 0, 70),
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 4f),
        };
        // The shadow is offset 1px down so a sliver shows under the badge drawn next at the true
        // center.
        canvas.DrawCircle(centerX, centerY + 1f, size / 2f, shadow);

        using var badge = new SKPaint { Color = badgeColor, IsAntialias = true };
        canvas.DrawCircle(centerX, centerY, size / 2f, badge);

        if (faTypeface == null || !PlatformGlyphs.TryGetValue(platform, out var brand))
        {
            // No font file / unknown platform - keep a recognizable two-letter badge.
            using var fallback = new SKPaint { Color = glyphColor, IsAntialias = true };
            // A baseline at 0.65 of the box with a 0.3-size font roughly centers the letters
            // vertically.
            using var fallbackFont = new SKFont(SKTypeface.Default, size * 0.3f);
            canvas.DrawText(platform, centerX, y + size * 0.65f, SKTextAlign.Center,
                fallbackFont, fallback);
            return;
        }

        using var glyphFont = new SKFont(faTypeface, size * 0.5f)
        {
            Edging = SKFontEdging.SubpixelAntialias,
            Subpixel = true,
        };
        glyphFont.GetFontMetrics(out var gm);
        float gh = gm.Descent - gm.Ascent;
        float gy = y + (size - gh) / 2f - gm.Ascent;
        float gw = glyphFont.MeasureText(brand.Glyph, out _);
        // This centers horizontally on the measured advance width. The vertical placement uses the
        // same metrics-box centering as the plain glyph, at half the box size.
        float gx = centerX - gw / 2f;
        using var glyphPaint = new SKPaint { Color = glyphColor, IsAntialias = true };
        canvas.DrawText(brand.Glyph, gx, gy, SKTextAlign.Left, glyphFont, glyphPaint);
    }

    private static void DrawFallbackIcon(SKCanvas canvas, string platform, float x, float y, float s)
    {
        var color = platform switch
        {
            "YT" => new SKColor(0x18, 0x77, 0xF2),
            "IG" => new SKColor(0xC8, 0x30, 0x64),
            _    => new SKColor(0x14, 0x14, 0x14),
        };

        using var bg = new SKPaint { Color = color, IsAntialias = true };
        canvas.DrawRoundRect(x, y, s, s, s * 0.22f, s * 0.22f, bg);

        using var txt = new SKPaint { Color = SKColors.White, IsAntialias = true };
        using var txtFont = new SKFont(SKTypeface.Default, s * 0.3f);
        canvas.DrawText(platform, x + s / 2f, y + s * 0.65f, SKTextAlign.Center,
            txtFont, txt);
    }

    private static SKColor? ParseHexColor(string? hex)
    {
        if (string.IsNullOrWhiteSpace(hex)) return null;
        string h = hex.TrimStart('#');
        // Only the 6-digit form is accepted. 3- or 8-digit forms return null and so fall back to
        // white.
        if (h.Length != 6) return null;
        if (!byte.TryParse(h.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out byte r)) return null;
        if (!byte.TryParse(h.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out byte g)) return null;
        if (!byte.TryParse(h.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out byte b)) return null;
        return new SKColor(r, g, b);
    }

    /// <summary>
    /// Near-black glyph for light badge fills, white for dark badge fills.
    /// </summary>
    private static SKColor ContrastingGlyphColor(SKColor badge)
    {
        // Rec. 601 luma; close enough for glyph readability.
        double luma = (0.299 * badge.Red + 0.587 * badge.Green + 0.114 * badge.Blue) / 255.0;
        // White (luma 1.0) gets the dark glyph. The 0x121212 black badge (luma ≈ 0.07) gets white.
        return luma > 0.6 ? new SKColor(0x18, 0x18, 0x18) : SKColors.White;
    }
}
