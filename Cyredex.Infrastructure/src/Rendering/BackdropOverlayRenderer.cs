using SkiaSharp;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Paints the post's calm-styling backdrop wash as a 1080×1920 transparent PNG overlaid on the
/// video. White for light-text posts (BottomWhite), near-black for dark-text posts (BottomBlack);
/// None renders nothing.
/// </summary>
public static class BackdropOverlayRenderer
{
    private const int W = 1080, H = 1920;

    public static byte[] Render(string backdrop)
    {
        var white = string.Equals(backdrop, "BottomWhite", StringComparison.OrdinalIgnoreCase);
        var black = string.Equals(backdrop, "BottomBlack", StringComparison.OrdinalIgnoreCase);
        // Any other value, including null or "None", yields an empty array rather than a
        // transparent image.
        if (!white && !black)
            return [];

        using var bmp = new SKBitmap(W, H, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        using var canvas = new SKCanvas(bmp);
        canvas.Clear(SKColors.Transparent);

        // Near-black rather than pure black, with slightly lower alphas than the white wash.
        var wash = white ? new SKColor(255, 255, 255) : new SKColor(8, 8, 8);
        // 768 is 40% of 1920, so the band covers the bottom 60%.
        const float bandTop = 768f; // bottom 60%
        using var shader = SKShader.CreateLinearGradient(
            new SKPoint(0, bandTop), new SKPoint(0, H),
            [wash.WithAlpha(0), wash.WithAlpha((byte)(white ? 90 : 78)),
             wash.WithAlpha((byte)(white ? 200 : 182)), wash.WithAlpha((byte)(white ? 252 : 240))],
            [0f, 0.26f, 0.58f, 1f], SKShaderTileMode.Clamp);
        using var paint = new SKPaint { Shader = shader, IsAntialias = true };
        canvas.DrawRect(0, bandTop, W, H - bandTop, paint);

        using var img = SKImage.FromBitmap(bmp);
        // PNG keeps the alpha channel the overlay depends on; quality 100 has no effect on
        // lossless PNG.
        using var data = img.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
