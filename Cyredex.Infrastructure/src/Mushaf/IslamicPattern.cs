using SkiaSharp;

namespace Cyredex.Infrastructure.Mushaf;

/// <summary>
/// An interlaced band traced on an eight-point star and cross tiling,
/// drawn as straight ribbon segments with a shadow, a fill and a groove.
/// </summary>
internal static class IslamicPattern
{
    /// <summary>
    /// The ribbon segments of the tiling covering the area, one cell beyond
    /// each edge: for every cell, the star's eight segments joining edge
    /// midpoints three apart, then the cross's four joining opposite ones.
    /// </summary>
    public static List<(SKPoint A, SKPoint B)> Segments(SKRect area, float side)
    {
        var segs = new List<(SKPoint, SKPoint)>();
        // A cell spans the star plus one side's diagonal gap: with side 10, cell ≈ 10 × 2.414 =
        // 24.14.
        float cell = side * (1f + MathF.Sqrt(2f));
        // Circumradius of a regular octagon with this side length: with side 10, R ≈ 10 / (2 ×
        // 0.383) ≈ 13.07.
        float R = side / (2f * MathF.Sin(MathF.PI / 8));
        // The square's radius keeps its side equal to the octagon's side, so the star and cross
        // share edges.
        float r = side / MathF.Sqrt(2f);

        // Starting and ending one cell outside the area keeps straps from stopping short at the
        // edges; a side of zero would never advance the loops.
        for (float y = area.Top - cell; y < area.Bottom + cell; y += cell)
        {
            for (float x = area.Left - cell; x < area.Right + cell; x += cell)
            {
                // The rotation by a sixteenth of a turn places the octagon's edges square to the
                // axes.
                var outer = Midpoints(x, y, 8, R, MathF.PI / 8);
                for (int i = 0; i < 8; i++)
                {
                    // Joining midpoints three apart makes the eight-pointed star; the modulo wraps
                    // the index back to the first edge.
                    segs.Add((outer[i], outer[(i + 3) % 8]));
                }

                // The cross sits in the gap centred half a cell across and down from each octagon.
                var inner = Midpoints(x + cell / 2, y + cell / 2, 4, r, 0);
                for (int i = 0; i < 4; i++)
                {
                    segs.Add((inner[i], inner[(i + 2) % 4]));
                }
            }
        }
        return segs;
    }

    /// <summary>Edge midpoints of a regular polygon.</summary>
    private static SKPoint[] Midpoints(float cx, float cy, int n, float r, float rot)
    {
        var v = new SKPoint[n];
        for (int i = 0; i < n; i++)
        {
            float a = rot + 2 * MathF.PI * i / n;
            v[i] = new SKPoint(cx + r * MathF.Cos(a), cy + r * MathF.Sin(a));
        }
        var m = new SKPoint[n];
        for (int i = 0; i < n; i++)
        {
            m[i] = new SKPoint((v[i].X + v[(i + 1) % n].X) / 2, (v[i].Y + v[(i + 1) % n].Y) / 2);
        }
        return m;
    }

    /// <summary>Whole straps: the shadow of every segment, then every
    /// fill, then every groove.</summary>
    public static void DrawStraps(SKCanvas c, SKRect area, float side,
        SKColor band, SKColor groove, SKColor shadow, float bandWidth)
    {
        var segs = Segments(area, side);
        using var p = new SKPath();
        foreach (var (a, b) in segs)
        {
            p.MoveTo(a); p.LineTo(b);
        }

        // One path, stroked three times: a blurred, offset shadow under the
        // band, then the band's colour, then a narrower groove down its middle.
        using var blur = new SKPaint
        {
            Color = shadow,
            IsStroke = true,
            StrokeWidth = bandWidth,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, bandWidth * 0.45f),
        };
        c.Save();
        // Pushes the shadow down and to the right before blurring; Restore undoes it so the fill
        // and groove stay in place.
        c.Translate(bandWidth * 0.25f, bandWidth * 0.35f);
        c.DrawPath(p, blur);
        c.Restore();

        using var fill = new SKPaint
        {
            Color = band,
            IsStroke = true,
            StrokeWidth = bandWidth,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            IsAntialias = true,
        };
        c.DrawPath(p, fill);
        using var rail = new SKPaint
        {
            Color = groove,
            IsStroke = true,
            StrokeWidth = bandWidth * 0.36f,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        // Drawn last and at about a third of the band's width, so the groove lies inside the fill.
        c.DrawPath(p, rail);
    }
}
