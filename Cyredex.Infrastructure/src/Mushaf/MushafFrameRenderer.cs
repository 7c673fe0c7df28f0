using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Cyredex.Infrastructure.Rendering;
using Microsoft.Extensions.Hosting;
using SkiaSharp;
using SkiaSharp.HarfBuzz;

namespace Cyredex.Infrastructure.Mushaf;

/// <summary>
/// Renders one 1920×1080 frame of a Mushaf video: the page (page image, font page or, in text
/// mode, the ayah's Arabic) on a paper card at the left, and the translation panel in the
/// chosen palette at the right. Fonts are read from wwwroot/fonts; a missing file falls back
/// to the default typeface.
/// </summary>
public sealed partial class MushafFrameRenderer
{
    private const int W = 1920, H = 1080;
    private static readonly SKRect PageBox = new(60, 40, 678, 1040);
    private static readonly SKRect Panel = new(738, 40, 1860, 1040);

    // The pagination and the drawing share these, so a page always fits its panel.
    private const float TextWidth = 940f;
    private const float TextTop = 270f;
    private const float TranslationSize = 40f, TranslationLineHeight = 58f;
    private const int MaxTranslationLines = 10;
    private const float ArabicWidth = 538f;
    private const float ArabicSize = 46f, ArabicLineHeight = 88f;
    private const int MaxArabicLines = 10;

    private readonly string _fontsDir;
    private readonly ConcurrentDictionary<string, SKTypeface> _typefaces = new();

    public MushafFrameRenderer(IHostEnvironment env)
    {
        _fontsDir = Path.Combine(env.ContentRootPath, "wwwroot", "fonts");
    }

    /// <summary>Translation text as shown and subtitled: footnote markers and tags removed,
    /// whitespace collapsed.</summary>
    public static string CleanTranslation(string text) =>
        Whitespace().Replace(Tag().Replace(FootNote().Replace(text, ""), ""), " ").Trim();

    /// <summary>
    /// Splits a translation into panel pages of whole wrapped lines, as few pages as fit and
    /// the lines spread evenly over them. With the attribution one line slot stays free for it.
    /// Always at least one page.
    /// </summary>
    public List<string> PaginateTranslation(string text, bool includeAttribution)
    {
        using var font = TranslationFont();
        var lines = Wrap(CleanTranslation(text), TextWidth, s => font.MeasureText(s));
        return Chunk(lines, Pages(lines.Count, includeAttribution ? MaxTranslationLines - 1 : MaxTranslationLines));
    }

    /// <summary>
    /// Text mode: the Arabic and its translation split into the same number of screens, enough
    /// for whichever needs more; each side's lines are spread evenly over them.
    /// </summary>
    public List<(string, string)> PaginateTextScreen(string arabic, string translation)
    {
        var arabicTypeface = Font(RenderAssetMap.ArabicFontFileName("UthmanicHafs"));
        using var shaper = new SKShaper(arabicTypeface);
        using var arabicFont = new SKFont(arabicTypeface, ArabicSize);
        var arabicLines = Wrap(arabic, ArabicWidth, s => shaper.Shape(s, arabicFont).Width);

        using var font = TranslationFont();
        var translationLines = Wrap(CleanTranslation(translation), TextWidth, s => font.MeasureText(s));

        var count = Math.Max(Pages(arabicLines.Count, MaxArabicLines), Pages(translationLines.Count, MaxTranslationLines));
        return Chunk(arabicLines, count).Zip(Chunk(translationLines, count)).ToList();
    }

    /// <summary>Draws the frame and writes it as a PNG.</summary>
    public void RenderToFile(MushafFrameSpec spec, string outputPath)
    {
        var palette = MushafPanelStyles.Get(spec.PanelStyle);
        var (paper, ink) = PageColours(spec.Theme, palette);
        using var highlight = new SKPaint { Color = palette.Accent.WithAlpha(70), IsAntialias = true };

        using var surface = SKSurface.Create(new SKImageInfo(W, H));
        var c = surface.Canvas;
        DrawBackground(c, palette);

        using (var shadow = new SKPaint { Color = SKColors.Black.WithAlpha(70), MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 16) })
        using (var paperPaint = new SKPaint { Color = paper })
        {
            c.DrawRect(SKRect.Create(PageBox.Left + 6, PageBox.Top + 8, PageBox.Width, PageBox.Height), shadow);
            c.DrawRect(PageBox, paperPaint);
        }

        // Text mode takes precedence over a page image, and a page image over a font page.
        if (spec.TextOnly)
        {
            DrawArabic(c, spec.ArabicText ?? "", ink);
        }
        else if (spec.PageImagePath is { } imagePath)
        {
            DrawPageImage(c, spec, imagePath, paper, ink, spec.HighlightOn ? highlight : null);
        }
        else if (spec.FontPage is { } fontPage)
        {
            DrawFontPage(c, spec, fontPage, ink, spec.HighlightOn ? highlight : null);
        }

        DrawPanel(c, spec, palette);

        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        using var file = File.Create(outputPath);
        data.SaveTo(file);
    }

    /// <summary>
    /// Paper and ink of the page: Light is black on white, Sepia brown on cream, and Match takes
    /// the palette's text colour on whichever of its arch fill and background contrasts more.
    /// </summary>
    private static (SKColor Paper, SKColor Ink) PageColours(string theme, MushafPanelPalette p) => theme switch
    {
        "Sepia" => (new SKColor(0xF4, 0xE8, 0xD0), new SKColor(0x3B, 0x2A, 0x18)),
        "Match" => (Math.Abs(Luma(p.ArchFill) - Luma(p.Text)) >= Math.Abs(Luma(p.Bg1) - Luma(p.Text)) ? p.ArchFill : p.Bg1, p.Text),
        _ => (SKColors.White, SKColors.Black),
    };

    private static float Luma(SKColor c) => (0.2126f * c.Red + 0.7152f * c.Green + 0.0722f * c.Blue) / 255f;

    private static void DrawBackground(SKCanvas c, MushafPanelPalette p)
    {
        using var paint = new SKPaint
        {
            Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, H), [p.Bg1, p.Bg2], null, SKShaderTileMode.Clamp),
        };
        c.DrawRect(0, 0, W, H, paint);
        if (p.PatternAlpha > 0)
        {
            IslamicPattern.DrawStraps(c, new SKRect(0, 0, W, H), 18f, p.Pattern.WithAlpha(p.PatternAlpha),
                p.Bg2.WithAlpha(p.PatternAlpha), SKColors.Black.WithAlpha((byte)(p.PatternAlpha / 3)), 4f);
        }
    }

    /// <summary>
    /// The page image fitted into the page card, its grey levels mapped from black–white onto
    /// ink–paper, with the glyph boxes and image rectangles (both in image pixels) highlighted.
    /// </summary>
    private static void DrawPageImage(SKCanvas c, MushafFrameSpec spec, string path, SKColor paper, SKColor ink, SKPaint? highlight)
    {
        using var bitmap = SKBitmap.Decode(path);
        if (bitmap is null)
        {
            return;
        }

        var scale = Math.Min(PageBox.Width / bitmap.Width, PageBox.Height / bitmap.Height);
        var dest = SKRect.Create(PageBox.MidX - bitmap.Width * scale / 2, PageBox.MidY - bitmap.Height * scale / 2,
            bitmap.Width * scale, bitmap.Height * scale);

        float Row(byte p, byte i) => (p - i) / 255f;
        float[] matrix =
        [
            Row(paper.Red, ink.Red) * 0.2126f, Row(paper.Red, ink.Red) * 0.7152f, Row(paper.Red, ink.Red) * 0.0722f, 0, ink.Red / 255f,
            Row(paper.Green, ink.Green) * 0.2126f, Row(paper.Green, ink.Green) * 0.7152f, Row(paper.Green, ink.Green) * 0.0722f, 0, ink.Green / 255f,
            Row(paper.Blue, ink.Blue) * 0.2126f, Row(paper.Blue, ink.Blue) * 0.7152f, Row(paper.Blue, ink.Blue) * 0.0722f, 0, ink.Blue / 255f,
            0, 0, 0, 1, 0,
        ];
        using var paint = new SKPaint { ColorFilter = SKColorFilter.CreateColorMatrix(matrix) };
        using var image = SKImage.FromBitmap(bitmap);
        c.DrawImage(image, dest, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);

        if (highlight is null)
        {
            return;
        }

        var rects = (spec.Highlight ?? []).Select(b => new SKRect(b.MinX, b.MinY, b.MaxX + 1, b.MaxY + 1))
            .Concat(spec.ImageHighlight ?? []);
        foreach (var r in rects)
        {
            c.DrawRoundRect(new SKRect(dest.Left + r.Left * scale, dest.Top + r.Top * scale,
                dest.Left + r.Right * scale, dest.Top + r.Bottom * scale), 6, 6, highlight);
        }
    }

    /// <summary>
    /// The page's lines drawn from its layout with the page font, words placed right to left:
    /// full lines justified, short ones centred. The spec's ayah is highlighted behind its words.
    /// </summary>
    private void DrawFontPage(SKCanvas c, MushafFrameSpec spec, MushafFontPage fp, SKColor ink, SKPaint? highlight)
    {
        var box = new SKRect(PageBox.Left + 30, PageBox.Top + 40, PageBox.Right - 30, PageBox.Bottom - 40);
        var lineHeight = box.Height / 15;
        var lines = fp.Layout.Lines;
        var top = box.Top + (box.Height - lines.Count * lineHeight) / 2;

        // One size for the page: the widest line just fits the width.
        using var font = new SKFont(Typeface(fp.FontPath), 100f);
        var widest = lines.Where(l => l.Kind == MushafLineKind.Ayah)
            .Select(l => l.Words.Sum(w => font.MeasureText(w.Code)))
            .DefaultIfEmpty(0).Max();
        font.Size = widest > 0 ? Math.Min(lineHeight * 0.8f, box.Width * 0.95f / widest * 100f) : lineHeight * 0.8f;
        using var basmalaFont = new SKFont(Typeface(fp.BasmalaFontPath), font.Size);
        using var paint = new SKPaint { Color = ink, IsAntialias = true };

        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            var lineTop = top + i * lineHeight;
            var baseline = lineTop + lineHeight * 0.72f;
            if (line.Kind == MushafLineKind.SurahHeader)
            {
                DrawSurahHeader(c, fp, line.Surah, new SKRect(box.Left, lineTop, box.Right, lineTop + lineHeight), ink);
                continue;
            }

            var lineFont = line.Kind == MushafLineKind.Basmala ? basmalaFont : font;
            var codes = line.Kind == MushafLineKind.Basmala ? fp.BasmalaCodes : line.Words.Select(w => w.Code).ToList();
            if (codes.Count == 0)
            {
                continue;
            }

            var widths = codes.Select(code => lineFont.MeasureText(code)).ToList();
            var total = widths.Sum();
            var natural = lineFont.Size * 0.2f;
            var gap = line.Kind == MushafLineKind.Ayah && codes.Count > 1 && total > box.Width * 0.8f
                ? (box.Width - total) / (codes.Count - 1)
                : natural;
            var x = box.MidX + (total + gap * (codes.Count - 1)) / 2;
            var positions = new float[codes.Count];
            for (var w = 0; w < codes.Count; w++)
            {
                x -= widths[w];
                positions[w] = x;
                x -= gap;
            }

            var mine = Enumerable.Range(0, codes.Count)
                .Where(w => line.Kind == MushafLineKind.Ayah && line.Words[w].Surah == spec.SurahNumber && line.Words[w].Ayah == spec.AyahNumber)
                .ToList();
            if (highlight is not null && mine.Count > 0)
            {
                c.DrawRoundRect(new SKRect(positions[mine.Max()] - gap / 2, lineTop + 2,
                    positions[mine.Min()] + widths[mine.Min()] + gap / 2, lineTop + lineHeight - 2), 6, 6, highlight);
            }

            for (var w = 0; w < codes.Count; w++)
            {
                c.DrawText(codes[w], positions[w], baseline, SKTextAlign.Left, lineFont, paint);
            }
        }
    }

    /// <summary>A framed band with the surah's name: the surah-names font's ligature for its
    /// three-digit number, or the Latin name in Amiri when that font is missing.</summary>
    private void DrawSurahHeader(SKCanvas c, MushafFontPage fp, int surah, SKRect band, SKColor ink)
    {
        using var frame = new SKPaint { Color = ink.WithAlpha(150), IsStroke = true, StrokeWidth = 2, IsAntialias = true };
        c.DrawRoundRect(new SKRect(band.Left + 8, band.Top + 6, band.Right - 8, band.Bottom - 6), 10, 10, frame);

        var (typeface, text) = string.IsNullOrEmpty(fp.SurahNamesFontPath)
            ? (Font(RenderAssetMap.ArabicFontFileName("Amiri")), QuranMetadata.LatinName(surah))
            : (Typeface(fp.SurahNamesFontPath), surah.ToString("D3"));
        DrawShapedCentred(c, typeface, text, band.Height * 0.55f, band.MidX, band.Top + band.Height * 0.7f, ink);
    }

    /// <summary>Text mode: the ayah's Arabic wrapped and centred on the page card.</summary>
    private void DrawArabic(SKCanvas c, string arabic, SKColor ink)
    {
        var typeface = Font(RenderAssetMap.ArabicFontFileName("UthmanicHafs"));
        using var shaper = new SKShaper(typeface);
        using var font = new SKFont(typeface, ArabicSize);
        var lines = Wrap(arabic, ArabicWidth, s => shaper.Shape(s, font).Width);
        var y = PageBox.MidY - lines.Count * ArabicLineHeight / 2 + ArabicLineHeight * 0.65f;
        foreach (var line in lines)
        {
            DrawShapedCentred(c, typeface, line, ArabicSize, PageBox.MidX, y, ink);
            y += ArabicLineHeight;
        }
    }

    private static void DrawShapedCentred(SKCanvas c, SKTypeface typeface, string text, float size, float midX, float baseline, SKColor color)
    {
        using var shaper = new SKShaper(typeface);
        using var font = new SKFont(typeface, size);
        using var paint = new SKPaint { Color = color, IsAntialias = true };
        c.DrawShapedText(shaper, text, midX, baseline, SKTextAlign.Center, font, paint);
    }

    /// <summary>
    /// The panel: its decor, the surah and ayah title, the translation lines centred in their
    /// slots, the attribution in the last slot, and the reciter with the ayah's place at the foot.
    /// </summary>
    private void DrawPanel(SKCanvas c, MushafFrameSpec spec, MushafPanelPalette p)
    {
        DrawDecor(c, p);
        using var paint = new SKPaint { IsAntialias = true };

        using var titleFont = new SKFont(Font(RenderAssetMap.FontFileName("SourceSerif4")), 46f);
        var name = QuranMetadata.LatinName(spec.SurahNumber);
        paint.Color = p.Title;
        c.DrawText(spec.AyahNumber is { } ayah ? $"{name} · {spec.SurahNumber}:{ayah}" : name,
            Panel.MidX, Panel.Top + 170, SKTextAlign.Center, titleFont, paint);
        paint.Color = p.Accent;
        c.DrawRect(Panel.MidX - 60, Panel.Top + 195, 120, 3, paint);

        using var font = TranslationFont();
        var lines = Wrap(CleanTranslation(spec.Translation), TextWidth, s => font.MeasureText(s));
        var slots = spec.Attribution is null ? MaxTranslationLines : MaxTranslationLines - 1;
        var y = TextTop + (slots - lines.Count) * TranslationLineHeight / 2 + TranslationSize;
        paint.Color = p.Text;
        foreach (var line in lines)
        {
            c.DrawText(line, Panel.MidX, y, SKTextAlign.Center, font, paint);
            y += TranslationLineHeight;
        }

        using var labelFont = new SKFont(Font(RenderAssetMap.FontFileName("Poppins")), 22f);
        if (spec.Attribution is { } attribution)
        {
            paint.Color = p.Text.WithAlpha(170);
            c.DrawText(attribution, Panel.MidX, TextTop + (MaxTranslationLines - 1) * TranslationLineHeight + TranslationSize,
                SKTextAlign.Center, labelFont, paint);
        }

        labelFont.Size = 30f;
        paint.Color = p.Accent;
        var footer = spec.AyahNumber is null ? spec.ReciterName : $"{spec.ReciterName}  ·  {spec.AyahIndex}/{spec.AyahTotal}";
        c.DrawText(footer, Panel.MidX, Panel.Bottom - 70, SKTextAlign.Center, labelFont, paint);
    }

    /// <summary>The palette's arch when it has one, then its decor behind the type.</summary>
    private static void DrawDecor(SKCanvas c, MushafPanelPalette p)
    {
        var r = new SKRect(Panel.Left + 20, Panel.Top + 20, Panel.Right - 20, Panel.Bottom - 20);
        using var fill = new SKPaint { Color = p.ArchFill, IsAntialias = true };
        using var stroke = new SKPaint { Color = p.ArchStroke, IsStroke = true, StrokeWidth = 3, IsAntialias = true };
        if (p.HasArch)
        {
            using var builder = new SKPathBuilder();
            builder.MoveTo(r.Left, r.Bottom);
            builder.LineTo(r.Left, r.Top + 140);
            builder.QuadTo(r.Left, r.Top, r.MidX, r.Top);
            builder.QuadTo(r.Right, r.Top, r.Right, r.Top + 140);
            builder.LineTo(r.Right, r.Bottom);
            builder.Close();
            using var arch = builder.Detach();
            c.DrawPath(arch, fill);
            c.DrawPath(arch, stroke);
        }

        switch (p.Decor)
        {
            case PanelDecor.Rules:
                c.DrawLine(r.Left + 80, r.Top, r.Right - 80, r.Top, stroke);
                c.DrawLine(r.Left + 80, r.Bottom, r.Right - 80, r.Bottom, stroke);
                break;
            case PanelDecor.Frame:
                c.DrawRect(r, stroke);
                stroke.StrokeWidth = 1;
                c.DrawRect(new SKRect(r.Left + 10, r.Top + 10, r.Right - 10, r.Bottom - 10), stroke);
                break;
            case PanelDecor.Card:
            case PanelDecor.Zellige:
                c.DrawRoundRect(r, 28, 28, fill);
                c.DrawRoundRect(r, 28, 28, stroke);
                break;
            case PanelDecor.Light:
                fill.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 40);
                c.DrawRoundRect(r, 60, 60, fill);
                break;
            case PanelDecor.Mist:
                fill.Color = p.ArchFill.WithAlpha(60);
                fill.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 60);
                c.DrawOval(r, fill);
                break;
            case PanelDecor.Beam:
                fill.Shader = SKShader.CreateLinearGradient(new SKPoint(r.MidX - 260, 0), new SKPoint(r.MidX + 260, 0),
                    [SKColors.Transparent, p.Accent.WithAlpha(50), SKColors.Transparent], null, SKShaderTileMode.Clamp);
                c.DrawRect(r.MidX - 260, Panel.Top, 520, Panel.Height, fill);
                break;
            case PanelDecor.Reeded:
                fill.Color = p.ArchFill.WithAlpha(26);
                for (var x = r.Left; x < r.Right; x += 18)
                {
                    c.DrawRect(x, r.Top, 8, r.Height, fill);
                }
                break;
        }
    }

    private SKFont TranslationFont() => new(Font(RenderAssetMap.FontFileName("SourceSerif4")), TranslationSize);

    private SKTypeface Font(string fileName) => Typeface(Path.Combine(_fontsDir, fileName));

    private SKTypeface Typeface(string path) => _typefaces.GetOrAdd(path, p => SKTypeface.FromFile(p) ?? SKTypeface.Default);

    /// <summary>Greedy word wrap; a word wider than the line gets a line of its own.</summary>
    private static List<string> Wrap(string text, float maxWidth, Func<string, float> measure)
    {
        var lines = new List<string>();
        var current = new List<string>();
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            current.Add(word);
            if (current.Count > 1 && measure(string.Join(' ', current)) > maxWidth)
            {
                current.RemoveAt(current.Count - 1);
                lines.Add(string.Join(' ', current));
                current = [word];
            }
        }
        if (current.Count > 0)
        {
            lines.Add(string.Join(' ', current));
        }

        return lines;
    }

    private static int Pages(int lines, int perPage) => Math.Max(1, (lines + perPage - 1) / perPage);

    /// <summary>The lines spread evenly over the given number of pages, each page's lines joined.</summary>
    private static List<string> Chunk(List<string> lines, int pages) =>
        Enumerable.Range(0, pages)
            .Select(i => string.Join(' ', lines.Skip(i * lines.Count / pages).Take((i + 1) * lines.Count / pages - i * lines.Count / pages)))
            .ToList();

    [GeneratedRegex("<sup[^>]*>.*?</sup>")]
    private static partial Regex FootNote();

    [GeneratedRegex("<[^>]+>")]
    private static partial Regex Tag();

    [GeneratedRegex(@"[\s\u200B]+")]
    private static partial Regex Whitespace();
}
