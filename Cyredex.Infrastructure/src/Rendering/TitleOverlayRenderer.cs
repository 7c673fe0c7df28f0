using SkiaSharp;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Renders the clip title as a transparent PNG — the same idea as the social handle bar
/// (<see cref="SocialOverlayRenderer"/>). Layout is done in 1080×1920 space and scaled to
/// the requested canvas size; callers that omit dimensions get a 1080x1920 canvas.
/// </summary>
public static class TitleOverlayRenderer
{
    private const int W = 1080;
    private const int H = 1920;
    private const float MinFontSize = 22f;
    private const float SideMargin = 52f;

    /// <summary>Fixed base time so even a very short title has a moment to register.</summary>
    private const double BaseIntroSec = 1.6;

    /// <summary>
    /// Extra read time per character of the title.
    /// </summary>
    private const double SecPerChar = 0.045;
    private const double MinIntroSec = 2.0;
    private const double MaxIntroSec = 4.5;

    /// <summary>
    /// Intro length for a title, scaled to the line length: 1.6s base plus 45ms per
    /// character, clamped to 2–4.5s. Returns 0 for an empty title. Depends only on the
    /// title itself, not on the clip it's burned into.
    /// </summary>
    public static double IntroDurationSec(string? title)
    {
        if (string.IsNullOrWhiteSpace(title)) return 0;
        int chars = title.Trim().Length;
        // "Hi" gives 1.6 + 0.09 = 1.69, clamped up to 2.0. 40 chars gives 3.4. From 65 chars (1.6
        // + 2.925) the value is capped at 4.5.
        return Math.Clamp(BaseIntroSec + chars * SecPerChar, MinIntroSec, MaxIntroSec);
    }

    /// <param name="width">Target PNG width; drawing is scaled from the 1080-wide layout space.</param>
    /// <param name="height">Target PNG height; drawing is scaled from the 1920-high layout space.</param>
    public static byte[] Render(
        string fontPath,
        string title,
        string position,
        string colorHex,
        float baseFontSize,
        int width = 1080,
        int height = 1920,
        string? frameStyle = null)
    {
        if (string.IsNullOrWhiteSpace(title)) return [];

        string t = title.Trim();

        using var bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        using var canvas = new SKCanvas(bmp);
        canvas.Clear(SKColors.Transparent);

        // Lay out in 1080x1920 space and let the canvas scale it to the requested size.
        canvas.Scale(width / (float)W, height / (float)H);

        using var typeface = SKTypeface.FromFile(fontPath) ?? SKTypeface.Default;

        // 1080 - 2*52 = 976 layout pixels of usable width.
        float maxTextWidth = W - SideMargin * 2f;

        float size = baseFontSize;
        using var font = new SKFont(typeface, size) { Edging = SKFontEdging.SubpixelAntialias, Subpixel = true };
        // The font shrinks in steps of 2 until the title fits or the size reaches the minimum. An
        // odd base such as 23 can end at 21, a base at or below 22 never shrinks, and a title
        // still too wide at that size extends past the margins.
        while (font.MeasureText(t, out _) > maxTextWidth && size > MinFontSize)
        {
            size -= 2;
            font.Size = size;
        }

        var align = position switch
        {
            "Left" => SKTextAlign.Left,
            "Right" => SKTextAlign.Right,
            _ => SKTextAlign.Center,
        };

        float anchorX = position switch
        {
            "Left" => SideMargin,
            "Right" => W - SideMargin,
            _ => W / 2f,
        };

        font.GetFontMetrics(out var metrics);
        // Ascent is negative, so this places the middle of the ascent–descent box on the canvas's
        // vertical center.
        float baseline = H / 2f - (metrics.Ascent + metrics.Descent) / 2f;
        var color = ParseHexColor(colorHex);

        if (string.Equals(frameStyle, "Oriental", StringComparison.OrdinalIgnoreCase))
        {
            // Measured after shrinking, so the frame matches the size the text is actually drawn
            // at.
            float textW = font.MeasureText(t, out _);
            var (textLeft, textRight) = align switch
            {
                SKTextAlign.Left => (anchorX, anchorX + textW),
                SKTextAlign.Right => (anchorX - textW, anchorX),
                _ => (anchorX - textW / 2f, anchorX + textW / 2f),
            };
            // The frame is drawn before the text so the text paints over any overlap.
            DrawOrientalFrame(canvas, textLeft, textRight, baseline + metrics.Ascent, baseline + metrics.Descent, color);
        }

        using var paint = new SKPaint { Color = color, IsAntialias = true };
        canvas.DrawText(t, anchorX, baseline, align, font, paint);

        using var img = SKImage.FromBitmap(bmp);
        using var data = img.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    /// <summary>
    /// Ornamental double-rule frame around the title text: two parallel horizontal rules
    /// above and below the glyphs, joined at their ends, with a small diamond ornament at
    /// the center of each band. Drawn under the text whenever <c>frameStyle</c> is
    /// <c>"Oriental"</c>.
    /// </summary>
    private static void DrawOrientalFrame(SKCanvas canvas, float textLeft, float textRight, float textTop, float textBottom, SKColor color)
    {
        float padX = 46f;
        float left = textLeft - padX;
        float right = textRight + padX;

        using var linePaint = new SKPaint
        {
            Color = color,
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2.2f,
            StrokeCap = SKStrokeCap.Round,
        };

        void RuledBar(float innerY, int direction)
        {
            // direction: -1 = above the text, +1 = below it; the outer rule is offset
            // further out from the text and a diamond sits on its center, pointing away
            // from the text.
            float outerY = innerY + 6f * direction;
            canvas.DrawLine(left, innerY, right, innerY, linePaint);
            canvas.DrawLine(left, outerY, right, outerY, linePaint);
            canvas.DrawLine(left, innerY, left, outerY, linePaint);
            canvas.DrawLine(right, innerY, right, outerY, linePaint);

            float cx = (left + right) / 2f;
            // The diamond is 14px wide and 14px tall, with its near tip on the outer rule, and
            // points away from the text.
            float midY = outerY + 7f * direction;
            using var path = new SKPath();
            path.MoveTo(cx, outerY);
            path.LineTo(cx + 7f, midY);
            path.LineTo(cx, midY + 7f * direction);
            path.LineTo(cx - 7f, midY);
            path.Close();
            using var fill = new SKPaint { Color = color, IsAntialias = true, Style = SKPaintStyle.Fill };
            canvas.DrawPath(path, fill);
        }

        // The gaps are asymmetric: 26px above the ascent line and 20px below the descent line.
        RuledBar(textTop - 26f, -1);
        RuledBar(textBottom + 20f, +1);
    }

    private static SKColor ParseHexColor(string hex)
    {
        // A null colorHex stays null through the ?. call and falls back to white. So does any
        // non-6-digit value or one with non-hex digits.
        hex = hex?.TrimStart('#');
        if (string.IsNullOrEmpty(hex) || hex.Length != 6) return SKColors.White;
        try
        {
            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = Convert.ToByte(hex.Substring(4, 2), 16);
            return new SKColor(r, g, b);
        }
        catch (FormatException)
        {
            return SKColors.White;
        }
    }
}
