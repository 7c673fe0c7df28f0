using SkiaSharp;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Renders the transparent 1080x1920 PNG that carries the reciter name in a rounded pill.
/// The pill sits <see cref="GapAboveBar"/> px above the player's bar, which itself takes
/// <see cref="BarH"/> px above a <see cref="BottomPad"/> px clearance at the bottom of the frame.
/// </summary>
public static class ReciterIntroRenderer
{
    private const int W = 1080, H = 1920;
    private const int BarH = 110;      // the player's bar
    private const int BottomPad = 70;  // canvas clearance below the bar
    private const float FontSize = 35f;
    private const float PadX = 28f, PadY = 14f;
    private const float PillH = 63;
    private const float GapAboveBar = 16f;
    /// <summary>
    /// 110 + 70 + 63 + 16 = 259 px, the distance from the frame bottom to the top of the pill. It
    /// is public so other code can keep clear of it.
    /// </summary>
    public const float ClearanceY = BarH + BottomPad + PillH + GapAboveBar;

    public static byte[] Render(string fontPath, string reciterName, string? backdrop = null)
    {
        // A blank name gives an empty array, not a PNG, so callers must check the length before
        // using the result.
        if (string.IsNullOrWhiteSpace(reciterName)) return [];
        string label = reciterName.Trim();

        // Transparent raster: this PNG only carries the name.
        using var bitmap = new SKBitmap(W, H, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Transparent);

        using var typeface = SKTypeface.FromFile(fontPath) ?? SKTypeface.Default;
        using var font = new SKFont(typeface, FontSize) { Edging = SKFontEdging.SubpixelAntialias, Subpixel = true };
        // Centred horizontally, placed above the player's bar.
        float textW = font.MeasureText(label);
        // The pill is the text width plus 28 px on each side. A 400 px name gives a 456 px pill
        // starting at x = 312.
        float pillW = textW + PadX * 2, pillX = (W - pillW) / 2;
        // 1920 − 110 − 70 − 63 − 16 puts the pill's top at y = 1661.
        float pillY = H - BarH - BottomPad - PillH - GapAboveBar;

        // "Glass" backdrop: a darker pill with a faint white rim; otherwise a plain dark pill.
        bool glass = string.Equals(backdrop, "Glass", StringComparison.OrdinalIgnoreCase);
        var pillColor = glass ? new SKColor(0x08, 0x08, 0x08, 185) : new SKColor(16, 16, 16, 170);
        // White ink on either pill.
        var inkColor = new SKColor(255, 255, 255, 230);

        using var pill = new SKPaint { Color = pillColor, IsAntialias = true };
        canvas.DrawRoundRect(pillX, pillY, pillW, PillH, PillH / 2, PillH / 2, pill);
        if (glass)
        {
            using var rim = new SKPaint
            {
                Color = new SKColor(255, 255, 255, 38), IsAntialias = true, IsStroke = true,
                StrokeWidth = 1f
            };
            canvas.DrawRoundRect(pillX + 0.5f, pillY + 0.5f, pillW - 1f, 62, PillH / 2, PillH / 2, rim);
        }

        // Baseline for a centred box: the pill's middle plus roughly half the cap height.
        // A soft blurred black shadow is drawn first, then the white text over it.
        float textX = W / 2f;
        // 1661 + 31.5 + 12.95 gives a baseline of about 1705.45. The 12.95 is tied to the 35 px
        // font size.
        float baseline = pillY + PillH / 2 + 12.95f;
        using var shadow = new SKPaint
        {
            Color = new SKColor(0, 0, 0, 70), IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 3f)
        };
        // The blurred shadow is drawn first so the white text covers its centre and only the soft
        // edge shows.
        canvas.DrawText(label, textX, baseline, SKTextAlign.Center, font, shadow);

        using var paint = new SKPaint { Color = inkColor, IsAntialias = true };
        canvas.DrawText(label, textX, baseline, SKTextAlign.Center, font, paint);

        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
