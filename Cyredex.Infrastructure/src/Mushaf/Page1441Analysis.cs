/*
 * Crops a scanned mushaf page to its text area, finds the blue regions on it, fits a grid of line
 * rows, puts the ayah marker discs in reading order and returns a greyscale copy together with the
 * layout. Pages above 2 are trimmed to their inked height and divided into fifteen rows, and wide
 * blue bands mark heading rows. Pages 1 and 2 are cropped to their decorated block, and their rows
 * come from the spacing of the markers. The Blue and Ink pixel tests are shared by cropping,
 * component search and ink spans. Segments later uses the returned layout to cut one ayah into
 * per-line rectangles.
 */
using SkiaSharp;

namespace Cyredex.Infrastructure.Mushaf;

/// <summary>
/// Derives a <see cref="Mushaf1441Page"/> from a 1441H source image.
/// </summary>
internal static class Page1441Analysis
{
    /// <summary>
    /// Both blue and green must exceed red by a margin, e.g. (40,120,140) gives 100 &gt; 45 and 80
    /// &gt; 35, so it counts as blue.
    /// </summary>
    static bool Blue(SKColor c) => c.Blue - c.Red > 45 && c.Green - c.Red > 35;

    /// <summary>
    /// Any pixel with all three channels under 110 counts, so a dark blue such as (30,60,100) is
    /// ink as well.
    /// </summary>
    static bool Ink(SKColor c) => c.Red < 110 && c.Green < 110 && c.Blue < 110;

    /// <summary>
    /// Problems are added to the review list instead of being thrown, so a page always yields a
    /// bitmap and a layout. The crop keeps the full width, so only y coordinates shift.
    /// </summary>
    public static (SKBitmap Normalised, Mushaf1441Page Layout) Analyse(int page, SKBitmap full)
    {
        var W = full.Width;
        var H = full.Height;
        var px = full.Pixels;
        var review = new List<string>();
        var top = 0;
        var bottom = H;

        if (page > 2)
        {
            // Cut above the blue navigation band in the bottom 15% of
            // the sheet.
            var cut = H;
            // Scans upward through the bottom 15%, sampling every third pixel, and needs more than
            // 40% of the samples to be blue. With W=1200 that is 400 samples and more than 160
            // hits. cut ends on the topmost row of the first band found, and the scan stops at the
            // first row above it that fails.
            for (var y = H - 1; y > H * 0.85; y--)
            {
                var run = 0;
                for (var x = 0; x < W; x += 3)
                    if (Blue(px[y * W + x])) run++;
                if (run > W / 3 * 0.4)
                    cut = y;
                else if (cut < H)
                    break;
            }
            // With no band, cut stays H and bottom becomes H-4.
            bottom = cut - 4;

            // Trim to the first and last rows holding ink or blue,
            // keeping a small margin around them.
            var first = -1;
            var last = -1;
            // Samples every second pixel and stops a row at its first hit, since only whether the
            // row holds ink matters.
            for (var y = 0; y < bottom; y++)
                for (var x = 0; x < W; x += 2)
                {
                    var c = px[y * W + x];
                    if (Ink(c) || Blue(c))
                    {
                        if (first < 0) first = y;
                        last = y;
                        break;
                    }
                }
            if (first >= 0)
            {
                top = Math.Max(0, first - 8);
                // bottom is exclusive, so last+9 keeps eight rows below the last ink row, matching
                // the eight above first.
                bottom = Math.Min(bottom, last + 9);
            }
        }
        else
        {
            // The opening pages: keep only the decorated block, the
            // rows that hold enough blue.
            var by0 = -1;
            var by1 = -1;
            for (var y = 0; y < H; y++)
            {
                var blues = 0;
                for (var x = 0; x < W; x += 4)
                    if (Blue(px[y * W + x])) blues++;
                // A row qualifies when more than half of its W/4 samples are blue.
                if (blues > W / 4 * 0.5)
                {
                    if (by0 < 0) by0 = y;
                    by1 = y;
                }
            }
            if (by0 < 0) review.Add("decorated block not found");
            top = Math.Max(0, by0 - 6);
            bottom = Math.Min(H, by1 + 7);
        }

        var cropRect = new SKRectI(0, top, W, bottom);
        var cropped = new SKBitmap();
        // Copy gives normalised pixel storage of its own, which lets the subset be disposed
        // straight away.
        full.ExtractSubset(cropped, cropRect);
        var normalised = cropped.Copy();
        cropped.Dispose();
        // From here on every y coordinate refers to the cropped bitmap.
        var height = normalised.Height;
        px = normalised.Pixels;

        var components = BlueComponents(px, W, height);
        var rows = new List<Page1441Row>();
        List<SKRectI> markers;

        if (page > 2)
        {
            // Fifteen lines span the inked height.
            var firstInk = -1;
            var lastInk = -1;
            for (var y = 0; y < height; y++)
                for (var x = 0; x < W; x += 2)
                {
                    var c = px[y * W + x];
                    if (Ink(c) || Blue(c))
                    {
                        if (firstInk < 0) firstInk = y;
                        lastInk = y;
                        break;
                    }
                }
            // Example: ink from y=20 to y=1519 gives 1500/15 = 100 pixels per line.
            var pitch = (lastInk - firstInk + 1) / 15f;
            // With pitch 100, a marker is 35 to 95 pixels tall and 30 to 160 wide. A heading is
            // wider than half the page and 40 to 130 tall.
            markers = components
                .Where(r => r.Height > pitch * 0.35 && r.Height < pitch * 0.95 &&
                            r.Width > pitch * 0.3 && r.Width < pitch * 1.6).ToList();
            var headings = components
                .Where(r => r.Width > W * 0.5 && r.Height > pitch * 0.4 && r.Height < pitch * 1.3).ToList();

            // The grid starts half a pitch under the first ink row;
            // markers and headings then settle its origin by the
            // median of the origins they each imply.
            var c0 = firstInk + pitch / 2;
            var ys = markers.Select(r => (float)r.MidY).Concat(headings.Select(r => (float)r.MidY)).ToList();
            if (ys.Count > 0)
            {
                // Each y is shifted by a whole number of pitches toward c0 to get the origin it
                // implies. With c0=70, pitch 100 and y=378, round(3.08)=3 gives 78. The middle of
                // the sorted list, the upper one for an even count, becomes the new origin.
                var rels = ys.Select(y => y - (float)Math.Round((y - c0) / pitch) * pitch).OrderBy(v => v).ToList();
                c0 = rels[rels.Count / 2];
            }
            // Only the first y that lies more than a quarter pitch from its grid line is reported.
            foreach (var y in ys)
                if (Math.Abs(y - (c0 + Math.Round((y - c0) / pitch) * pitch)) > pitch * 0.25)
                {
                    review.Add($"row off the line grid at y={y:0}"); break;
                }

            // Grid indices of the headings, used to flag those rows as headers.
            var ruleRows = headings
                .Select(r => (int)Math.Round((r.MidY - c0) / pitch)).ToHashSet();
            for (var i = 0; i < 15; i++)
            {
                // Each band covers ±0.47 pitch, leaving a gap of 0.06 pitch between rows. With
                // c0=78 and pitch 100, row 0 spans 31 to 125.
                var y0 = c0 + (i - 0.47f) * pitch;
                var y1 = c0 + (i + 0.47f) * pitch;
                var (left, right) = InkSpan(px, W, height, y0, y1);
                rows.Add(new Page1441Row(y0, y1, left, right, ruleRows.Contains(i)));
            }
        }
        else
        {
            // Uses the uncropped sheet height, e.g. H=1590 gives 100.
            var normalPitch = H / 15.9f;
            markers = components
                .Where(r => r.Height > normalPitch * 0.35 && r.Height < normalPitch * 0.95 &&
                            r.Width > normalPitch * 0.3 && r.Width < normalPitch * 1.6).ToList();
            var centres = new List<float>();
            // Markers whose centres lie within 0.4 pitch of the previous kept centre fall on the
            // same line, so one centre is kept per line.
            foreach (var m in markers.OrderBy(m => m.MidY))
                if (centres.Count == 0 || m.MidY - centres[^1] > normalPitch * 0.4f)
                    centres.Add(m.MidY);
            var pitch = centres.Zip(centres.Skip(1), (a, b) => b - a)
                               .Where(d => d > 0).OrderBy(d => d).ToList();
            // The smallest positive gap between consecutive centres is taken as the line spacing.
            // With fewer than two centres, the estimate from the sheet height is used.
            var localPitch = pitch.Count > 0 ? pitch[0] : normalPitch;
            if (centres.Count == 0)
                review.Add("no ayah markers found");
            else
            {
                var origin = centres[0];
                foreach (var c in centres)
                    if (Math.Abs(c - (origin + Math.Round((c - origin) / localPitch) * localPitch)) > localPitch * 0.25)
                    {
                        review.Add("marker rows off the line grid"); break;
                    }
                // Rows run over the carved text found around the
                // marker rows, not only over the rows the markers reach.
                var veryTop = (int)Math.Max(0, centres[0] - 1.5f * localPitch);
                var veryBottom = (int)Math.Min(height - 1, centres[^1] + 1.5f * localPitch);
                var firstInk = -1;
                var lastInk = -1;
                for (var y = veryTop; y <= veryBottom; y++)
                    for (var x = 0; x < W; x += 2)
                        if (Ink(px[y * W + x]))
                        {
                            if (firstInk < 0) firstInk = y;
                            lastInk = y;
                            break;
                        }
                // Row indices are counted from the first marker row and can be negative. Pulling
                // in by 0.3 pitch keeps a few stray ink rows from adding a line. With origin 300,
                // pitch 100 and firstInk 140, (140+30-300)/100 = -1.3 rounds to row -1.
                var lowestRow = (int)Math.Round((firstInk + localPitch * 0.3f - origin) / localPitch);
                var highestRow = (int)Math.Round((lastInk - localPitch * 0.3f - origin) / localPitch);
                for (var i = lowestRow; i <= highestRow; i++)
                {
                    var t = origin + (i - 0.47f) * localPitch;
                    var b = origin + (i + 0.47f) * localPitch;
                    // Blue is left out because the decoration would widen every span. The marker
                    // boxes inside the band are merged in below.
                    var (l, r) = InkSpan(px, W, height, t, b, countBlue: false);
                    foreach (var d in markers.Where(m => m.MidY >= t && m.MidY <= b))
                    {
                        // r < 0 means the band held no ink, so the first marker sets the span by
                        // itself.
                        if (r < 0) { l = d.Left; r = d.Right; }
                        else { l = Math.Min(l, d.Left); r = Math.Max(r, d.Right); }
                    }
                    rows.Add(new Page1441Row(t, b, l, r, false));
                }
            }
        }

        // Read order, right to left, row by row.
        var ordered = markers
            .Select(m =>
            {
                // A marker takes the first row whose band holds its centre, and -1 when it falls
                // in a gap or outside all rows.
                var row = -1;
                for (var i = 0; i < rows.Count; i++)
                    if (m.MidY >= rows[i].Top && m.MidY <= rows[i].Bottom) { row = i; break; }
                return (row, m);
            })
            .OrderBy(x => x.row).ThenByDescending(x => x.m.MidX).ToList();
        if (ordered.Any(x => x.row < 0 || rows[x.row].IsHeader))
            review.Add("an ayah marker is outside the text lines");

        var analysed = new Mushaf1441Page(
            page, string.Empty, W, height, rows,
            ordered.Select(x => new Page1441Marker(x.row, x.m.Left, x.m.Top, x.m.Right, x.m.Bottom)).ToList(),
            review);

        // Runs after measuring because it turns blue areas white, which would hide the markers and
        // headings.
        Decolour(normalised);

        return (normalised, analysed);
    }

    /// <summary>
    /// The per-line rectangles one ayah occupies on a page:
    ///
    ///  - the first line begins where the previous ayah's disc ends,
    ///    or on the next row when that disc sits at the row's end.
    ///  - when the ayah opens a surah, it starts after the surah's
    ///    heading row (one row for surahs 1 and 9, two otherwise).
    ///  - the last line ends where the ayah's own disc begins; without
    ///    one, it runs to the last inked text row.
    /// </summary>
    public static List<SKRect> Segments(
        Mushaf1441Page p, int prevMarker, int ownMarker, bool startsSurah, int surah)
    {
        var rows = p.Rows;
        var result = new List<SKRect>();
        if (rows.Count == 0) return result;
        // This is a band's height, 0.94 of the grid pitch, and gap is 8% of it. A band of 94 gives
        // a gap of about 7.5.
        var rowPitch = rows[0].Bottom - rows[0].Top;
        var gap = rowPitch * 0.08f;

        var first = 0;
        var start = float.NaN;
        // A missing previous marker, or one that lies on no row, starts the ayah at the top of row
        // 0 with no start edge.
        if (prevMarker >= 0 && p.Markers[prevMarker].Row >= 0)
        {
            var prev = p.Markers[prevMarker];
            first = prev.Row;
            // In right-to-left text the ayah begins just left of the previous disc.
            start = prev.Left - gap;
            // Next to the row's left ink end nothing is left of this
            // row, so the ayah starts on the following one.
            if (start - rows[first].InkLeft < rowPitch * 0.3f)
            {
                first++;
                start = float.NaN;
            }
        }

        if (startsSurah)
        {
            var heading = Enumerable.Range(first, Math.Max(0, rows.Count - first))
                .FirstOrDefault(i => rows[i].IsHeader, -1);
            if (heading >= 0)
            {
                // Surahs 1 and 9 skip only the heading row, and others skip one more row.
                first = heading + (surah is 1 or 9 ? 1 : 2);
                start = float.NaN;
            }
            else if (p.Page == 2 && surah == 2)
            {
                first = 1;
                start = float.NaN;
            }
        }

        // NaN means the edge is not fixed and the row's own ink extent is used instead.
        var end = float.NaN;
        int last;
        if (ownMarker >= 0)
        {
            last = p.Markers[ownMarker].Row;
            end = p.Markers[ownMarker].Left - gap;
        }
        else
        {
            // Takes the last row that has ink and is not a header, and the last row when none
            // qualifies.
            last = Enumerable.Range(0, rows.Count)
                             .LastOrDefault(i => rows[i].InkRight > 0 && !rows[i].IsHeader,
                                            rows.Count - 1);
        }

        for (var i = first; i <= last && i < rows.Count; i++)
        {
            var row = rows[i];
            // Skips rows with no ink and heading rows.
            if (row.InkRight < 0 || row.IsHeader) continue;
            // s is the right edge and e the left. Rows between the first and last run across the
            // whole ink width, padded by gap.
            var s = i == first && !float.IsNaN(start) ? start : row.InkRight + gap;
            var e = i == last && !float.IsNaN(end) ? end : row.InkLeft - gap;
            // Drops slivers narrower than 0.2 of the band height, such as a row whose previous
            // disc sits near its end.
            if (s - e < rowPitch * 0.2f) continue;
            result.Add(new SKRect(e, row.Top, s, row.Bottom));
        }
        return result;
    }

    /// <summary>
    /// Turns the page to greyscale; blue-tinted areas become white,
    /// with a dark edge where they meet light paper.
    /// </summary>
    static void Decolour(SKBitmap bmp)
    {
        var W = bmp.Width;
        var H = bmp.Height;
        var px = bmp.Pixels;
        // These thresholds are looser than Blue's 45 and 35, so faint blue tints are also turned
        // white.
        var covered = new bool[W * H];
        for (var i = 0; i < px.Length; i++)
        {
            var c = px[i];
            covered[i] = c.Blue - c.Red > 14 && c.Green - c.Red > 10;
        }

        var output = new SKColor[px.Length];
        var edge = new SKColor(52, 52, 52);
        for (var y = 0; y < H; y++)
            for (var x = 0; x < W; x++)
            {
                var i = y * W + x;
                var c = px[i];
                if (!covered[i])
                {
                    // Rec. 709 luma weights: (200,100,50) gives 42.5 + 71.5 + 3.6 = 117.6, which
                    // truncates to 117.
                    var v = (byte)Math.Clamp((int)(c.Red * .2126 + c.Green * .7152 + c.Blue * .0722), 0, 255);
                    output[i] = new SKColor(v, v, v);
                    continue;
                }
                var boundary = false;
                // Checks the 5×5 neighbourhood, skipping positions off the bitmap. A nearby
                // uncovered pixel with red above 170, that is light paper, makes this pixel part
                // of the dark edge.
                for (var dy = -2; dy <= 2 && !boundary; dy++)
                    for (var dx = -2; dx <= 2 && !boundary; dx++)
                    {
                        var nx = x + dx;
                        var ny = y + dy;
                        if (nx < 0 || ny < 0 || nx >= W || ny >= H) continue;
                        var j = ny * W + nx;
                        if (!covered[j] && px[j].Red > 170) boundary = true;
                    }
                output[i] = boundary ? edge : SKColors.White;
            }
        // Results go to a separate array so that neighbour checks read only the original pixels,
        // and the array is written back in one step.
        bmp.Pixels = output;
    }

    /// <summary>
    /// Extremes of the dark-ink mask over a vertical band, sampled one
    /// row in two.
    /// </summary>
    static (int Left, int Right) InkSpan(
        SKColor[] px, int W, int H, float top, float bottom, bool countBlue = true)
    {
        var y0 = (int)Math.Max(0, top);
        var y1 = (int)Math.Min(H - 1, bottom);
        // left starts at W and right at -1, so a band with no hit is detected by right staying
        // below zero.
        var left = W;
        var right = -1;
        // Takes every second row of the band but every column, so the horizontal extremes are
        // exact.
        for (var y = y0; y <= y1; y += 2)
            for (var x = 0; x < W; x++)
            {
                var c = px[y * W + x];
                if (!Ink(c) && !(countBlue && Blue(c))) continue;
                if (x < left) left = x;
                if (x > right) right = x;
            }
        return right < 0 ? (-1, -1) : (left, right);
    }

    /// <summary>
    /// Returns the bounding box of each 4-connected region of Blue pixels, however small. Analyse
    /// filters them by size.
    /// </summary>
    static List<SKRectI> BlueComponents(SKColor[] px, int W, int H)
    {
        var seen = new bool[W * H];
        var result = new List<SKRectI>();
        // A stack, so the fill is depth-first. Pixels are marked seen when pushed, so each one is
        // pushed at most once.
        var queue = new Stack<int>();
        for (var start = 0; start < W * H; start++)
        {
            if (seen[start] || !Blue(px[start])) continue;
            int minX = int.MaxValue, maxX = 0, minY = int.MaxValue, maxY = 0;
            seen[start] = true;
            queue.Push(start);
            while (queue.Count > 0)
            {
                var i = queue.Pop();
                var x = i % W;
                var y = i / W;
                if (x < minX) minX = x;
                if (x > maxX) maxX = x;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
                // 4-connectivity.
                if (x > 0 && !seen[i - 1] && Blue(px[i - 1])) { seen[i - 1] = true; queue.Push(i - 1); }
                if (x < W - 1 && !seen[i + 1] && Blue(px[i + 1])) { seen[i + 1] = true; queue.Push(i + 1); }
                if (y > 0 && !seen[i - W] && Blue(px[i - W])) { seen[i - W] = true; queue.Push(i - W); }
                if (y < H - 1 && !seen[i + W] && Blue(px[i + W])) { seen[i + W] = true; queue.Push(i + W); }
            }
            // Right and bottom are exclusive, hence the +1.
            result.Add(new SKRectI(minX, minY, maxX + 1, maxY + 1));
        }
        return result;
    }
}
