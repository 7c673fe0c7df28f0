using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Hosting;
using QRCoder;
using SkiaSharp;
using System.Collections;
using System.Drawing;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Renders the 1080x1350 (4:5) follow-up card that carries a QR code, and the bare QR code.
///
/// Fonts and the logo are read from wwwroot/fonts and wwwroot/assets. A missing font falls
/// back to the default typeface and a missing logo is simply left out.
/// </summary>
public sealed class QrCardRenderer : IQrCardRenderer
{
    private const int CardW = 1080, CardH = 1350;

    private readonly string _serifPath;
    private readonly string _sansPath;
    private readonly string _logoPath;

    public QrCardRenderer(IHostEnvironment env)
    {
        // ContentRootPath is the app's own folder; wwwroot lives directly
        // under it. Nothing is hard-coded to an install location.
        var wwwroot = Path.Combine(env.ContentRootPath, "wwwroot");

        _serifPath = Path.Combine(wwwroot, "fonts", "SourceSerif4-SemiBold.ttf");
        _sansPath = Path.Combine(wwwroot, "fonts", "Poppins-Medium.ttf");
        _logoPath = Path.Combine(wwwroot, "assets", "brand", "cyredex-logo.png");
    }

    /// <summary>The bare QR code for a URL — a plain white square with no header.</summary>
    public byte[] RenderCode(string url, int size)
    {
        // The same QR the card uses, with no header and no wordmark.
        size = Math.Clamp(size, 128, 4096);
        // Sizes outside 128–4096 are clamped rather than rejected, so the returned PNG may not be
        // the size asked for.
        using var surface = SKSurface.Create(new SKImageInfo(size, size));
        SKCanvas c = surface.Canvas;
        c.Clear(SKColors.White);
        using var logo = LoadLogo();
        // The margin is 6% of the side on each edge. For example, size 1000 gives a 60 px margin
        // and an 880 px code area.
        float px = size * 0.06f;
        DrawCode(c, url, new SKRect(px, px, size - px, size - px), logo);
        return Encode(surface);
    }

    public byte[] RenderCard(QrCardRequest r)
    {
        using var surface = SKSurface.Create(new SKImageInfo(CardW, CardH));
        SKCanvas c = surface.Canvas;
        c.Clear(Paper);

        // FromFile returns null when the font cannot be loaded, so a missing file falls back to
        // the default typeface instead of throwing.
        using var serif = SKTypeface.FromFile(_serifPath) ?? SKTypeface.Default;
        using var sans = SKTypeface.FromFile(_sansPath) ?? SKTypeface.Default;
        using var logo = LoadLogo();
        using var paint = new SKPaint { IsAntialias = true };

        // --- Wordmark: the logo and the name sit together as ONE unit, centred at the top. ---
        // The name is measured first so the whole lockup — logo plus gap plus name — can be
        // centred in that width, rather than the logo floating above an otherwise empty span.
        const float nameSize = 40f;
        using var wordFont = new SKFont(serif, nameSize);
        // The name is measured before anything is drawn, because its width decides where the logo
        // starts.
        float nameW = wordFont.MeasureText("Frymëzim");
        const float logoH = 64f;                 // height of the mark, on the same scale as the name
        const float gap = 18f;
        float lockupW = logoH + gap + nameW;     // the logo is drawn as a square
        // The whole lockup is centred. A 200 px name gives lockupW = 64 + 18 + 200 = 282 and x0 =
        // 399.
        float x0 = (CardW - lockupW) / 2f;

        // The name sits beside the logo, on a baseline inside the logo's height.
        const float markY = 84f;
        const float nameY = 130f;

        if (logo != null)
        {
            var cubic = new SKSamplingOptions(SKCubicResampler.Mitchell);
            c.DrawImage(logo, new SKRect(x0, markY, x0 + logoH, markY + logoH), cubic);
        }
        paint.Color = Green;
        c.DrawText("Frymëzim", x0 + logoH + gap, nameY, SKTextAlign.Left, wordFont, paint);

        // --- Kind label ---
        float y = 250f;
        using (var lbl = new SKFont(sans, 30))
        {
            paint.Color = Gold;
            c.DrawText(r.KindLabel, CardW / 2f, y, SKTextAlign.Center, lbl, paint);
        }
        y += 30;

        // --- Episode title, up to three lines, sized by its length --------
        float sz = r.Title.Length > 70 ? 52 : r.Title.Length > 40 ? 60 : 68;
        using var title = new SKFont(serif, sz);
        // A 920 px line width leaves an 80 px margin on each side of the 1080 px card.
        var lines = Wrap(r.Title, title, 920, 3);
        float lh = sz * 1.22f;
        paint.Color = Ink;
        foreach (var ln in lines)
        {
            // y is a baseline, so it is advanced before each line is drawn. The first line
            // therefore sits one line-height below the kind label.
            y += lh;
            c.DrawText(ln, CardW / 2f, y, SKTextAlign.Center, title, paint);
        }

        // --- The QR code, on a soft card of its own -------------------------
        // Square, with a generous margin around the symbol.
        float top = Math.Max(y + 60, 520f);
        // x = 230 centres the 620 px box, since (1080 − 620) / 2 = 230. The box never starts above
        // y = 520, but a long title pushes it further down.
        var box = SKRect.Create(230, top, 620, 620);

        // Card shadow: painted as a blurred, offset rounded rect behind the
        // QR card, so the artwork reads as paper resting on the background
        // rather than a sticker. The filter is attached to a throwaway
        // paint so it never bleeds into the crisp drawing above it.
        using (var shadow = new SKPaint
        {
            IsAntialias = true,
            Color = new SKColor(28, 39, 34, 26),
            ImageFilter = SKImageFilter.CreateBlur(28, 28),
        })
        {
            // The box is a struct, so s is a copy. Offsetting it moves only the shadow down by 14
            // px, not the card.
            var s = box; s.Offset(0, 14);
            c.DrawRoundRect(s, 36, 36, shadow);
        }

        paint.Color = SKColors.White;
        c.DrawRoundRect(box, 36, 36, paint);

        // A 48 px inset on every side leaves a 524 × 524 area for the symbol.
        var inner = box; inner.Inflate(-48, -48);
        DrawCode(c, r.Url, inner, logo);

        // --- Calls to action ------------------------------------------------
        using (var cta = new SKFont(sans, 34))
        {
            paint.Color = Green;
            // The call to action follows the box, so it moves down with the title. The footer
            // stays fixed at y = 1290.
            c.DrawText(r.CallToAction, CardW / 2f, box.Bottom + 84, SKTextAlign.Center, cta, paint);
        }
        using (var foot = new SKFont(sans, 26))
        {
            paint.Color = Muted;
            c.DrawText(r.FooterText, CardW / 2f, 1290, SKTextAlign.Center, foot, paint);
        }
        return Encode(surface);
    }

    private static void DrawCode(SKCanvas canvas, string url, SKRect area, SKImage? logo)
    {
        using var gen = new QRCodeGenerator();
        using QRCodeData data = gen.CreateQrCode(url, QRCodeGenerator.ECCLevel.H);
        List<BitArray> m = data.ModuleMatrix;

        // The matrix already contains the quiet zone (4 modules of it). We
        // only draw the symbol itself.
        int n = m.Count - 8;
        // n is the symbol width in modules without the quiet zone. For example, n = 29 on the
        // card's 524 px area gives cells of about 18.07 px.
        float cell = area.Width / n;
        var centre = new SKPoint(area.MidX, area.MidY);

        // A clear circle in the middle of the code, behind the logo. High
        // ECC (level H) is what makes this affordable: roughly 30% of the
        // symbol can be unreadable and it still scans.
        float holeR = logo != null ? area.Width * 0.11f : 0;
        // Modules whose centre falls within this radius are skipped. On the card, holeR = 524 ×
        // 0.11 ≈ 57.6 px, and the extra 1.2 cells keep modules clear of the logo's edge.
        float clear = holeR + cell * 1.2f;

        using var paint = new SKPaint { IsAntialias = true, Color = Green };
        for (int row = 0; row < n; row++)
        {
            for (int col = 0; col < n; col++)
            {
                // The +4 offsets skip the quiet-zone border that is stored in the matrix.
                if (!m[row + 4][col + 4]) continue;
                // The three 7×7 finder corners are left out here, because DrawEye paints them as
                // rounded shapes.
                if (InFinder(row, col, n)) continue;    // drawn below as eyes

                float x = area.Left + (col + 0.5f) * cell;
                float y = area.Top + (row + 0.5f) * cell;

                if (holeR > 0 && SKPoint.Distance(new SKPoint(x, y), centre) < clear)
                    continue;

                // Modules slightly smaller than the grid, with rounded
                // corners — the symbol still reads as a QR, it just stops
                // looking clinical.
                float s = cell * 0.94f;
                canvas.DrawRoundRect(
                    SKRect.Create(x - s / 2, y - s / 2, s, s), s * 0.30f, s * 0.30f, paint);
            }
        }

        // The three eyes, each a ring with a dot: what scanners lock onto.
        DrawEye(canvas, area.Left, area.Top, cell);
        // Only the top-right and bottom-left eyes follow the top-left one. A QR symbol has no
        // finder pattern in the bottom-right corner.
        DrawEye(canvas, area.Left + (n - 7) * cell, area.Top, cell);
        DrawEye(canvas, area.Left, area.Top + (n - 7) * cell, cell);

        if (logo != null)
        {
            // A white disc under the logo so the image cuts cleanly out of
            // the code rather than ghosting through the modules behind it.
            using var back = new SKPaint { IsAntialias = true, Color = SKColors.White };
            // The disc radius, holeR + 0.9 cells, is smaller than the skip radius. No skipped
            // module would have reached under it, so it only backs the logo.
            canvas.DrawCircle(centre, holeR + cell * 0.9f, back);

            var dst = SKRect.Create(centre.X - holeR, centre.Y - holeR, holeR * 2, holeR * 2);
            canvas.DrawImage(logo, dst, new SKSamplingOptions(SKCubicResampler.Mitchell));
        }
    }

    private static void DrawEye(SKCanvas canvas, float x, float y, float m)
    {
        using var outer = new SKPaint
        {
            IsAntialias = true,
            Color = SKColor.Parse("#01423D"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = m
        };
        // A stroke is centred on its path. Insetting by half a module puts the ring's outer edge
        // exactly on the 7-module finder square.
        var o = SKRect.Create(x + m / 2, y + m / 2, 6 * m, 6 * m);
        canvas.DrawRoundRect(o, m * 1.8f, m * 1.8f, outer);

        using var dot = new SKPaint { IsAntialias = true, Color = SKColor.Parse("#01423D") };
        // The 3×3 dot starts two modules in, which leaves a one-module light gap inside the ring,
        // as in the standard finder pattern.
        var d = SKRect.Create(x + 2 * m, y + 2 * m, 3 * m, 3 * m);
        canvas.DrawRoundRect(d, m * 0.9f, m * 0.9f, dot);
    }

    private static bool InFinder(int row, int col, int n) =>
        (row < 7 && col < 7) || (row < 7 && col >= n - 7) || (row >= n - 7 && col < 7);

    private static List<string> Wrap(string text, SKFont font, float maxWidth, int maxLines)
    {
        var output = new List<string>();
        string cur = "";

        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var cand = cur.Length == 0 ? word : cur + " " + word;
            // A word is always accepted on an empty line, even if it is wider than maxWidth, so a
            // single over-long word never loops or gets dropped.
            if (font.MeasureText(cand) <= maxWidth || cur.Length == 0)
            {
                cur = cand;
                continue;
            }

            output.Add(cur);
            cur = word;
            // Once maxLines lines are full, the remaining words are not read. cur still holds the
            // word that did not fit, and that leftover triggers the ellipsis.
            if (output.Count == maxLines) break;
        }

        // Empty or all-space text yields an empty list, and then nothing is drawn.
        if (output.Count < maxLines && cur.Length > 0) output.Add(cur);
        else if (output.Count == maxLines && cur.Length > 0 && !output[^1].EndsWith('…'))
        {
            // We ran out of lines with text left over: end on an ellipsis
            // rather than silently dropping the rest of the title.
            var last = output[^1];
            // Characters are removed from the end until the line plus the ellipsis fits. At least
            // one character is always kept.
            while (last.Length > 1 && font.MeasureText(last + "…") > maxWidth)
                last = last[..^1];
            output[^1] = last.TrimEnd() + "…";
        }

        return output;
    }

    private SKImage? LoadLogo()
    {
        if (!File.Exists(_logoPath)) return null;
        // Returns null when the file cannot be decoded, which callers treat the same as no logo.
        return SKImage.FromEncodedData(_logoPath);
    }

    private static byte[] Encode(SKSurface surface)
    {
        using SKImage snap = surface.Snapshot();
        using SKData data = snap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    // Palette.
    private static readonly SKColor Green = SKColor.Parse("#01423D");
    private static readonly SKColor Gold = SKColor.Parse("#B79560");
    private static readonly SKColor Paper = SKColor.Parse("#F7F5EE");
    private static readonly SKColor Ink = SKColor.Parse("#1C2722");
    private static readonly SKColor Muted = SKColor.Parse("#66736B");
}
