/*
 * Builds the text of an ASS subtitle script from timed segments and a post style: a header
 * carrying the play resolution, one style named Main, and one Dialogue event per non-blank
 * segment. Build is the only entry point. It relies on ToAss for colors, Escape for event text and
 * Time for timestamps. All numbers are written with the invariant culture so decimals keep a '.'
 * on any server locale.
 */
using System.Globalization;
using System.Text;
using Cyredex.Application.DTOs;
using Cyredex.Application.PostStyles;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Renders subtitle segments into an Advanced SubStation Alpha (.ass) file for burning
/// crisp, outlined, styled text into video.
/// Colors use ASS &amp;HAABBGGRR ordering. MarginV anchors from the bottom edge (alignment 2),
/// so the lift is expressed as MarginVFraction of PlayResY.
/// </summary>
public static class AssSubtitleBuilder
{
    public static string Build(
        IReadOnlyList<SubtitleSegment> segments,
        PostSubtitleStyleDef style,
        int playResX,
        int playResY)
    {
        // The cast truncates toward zero. With playResY 1920 and MarginVFraction 0.2 the lift is
        // 384, and the left and right margins are each 8% of the width, so a width of 1080 gives
        // 86.
        var marginV = (int)(playResY * style.MarginVFraction);
        var marginL = (int)(playResX * 0.08f);

        // ASS alpha is inverted, so 0 means opaque. Primary and outline are therefore solid, and
        // BackAlpha is flipped the same way: BackAlpha 255 becomes ASS alpha 0, a solid box.
        var primary = ToAss(style.PrimaryColor, 0);
        var outline = ToAss(style.OutlineColor, 0);
        // Box style (3): the background fill takes BackColour with the style's alpha.
        var back = style.BorderStyle == 3
            ? ToAss(style.BackColor, 255 - Math.Clamp(style.BackAlpha, 0, 255))
            : ToAss("#000000", 100);

        var sb = new StringBuilder();
        sb.AppendLine("[Script Info]");
        sb.AppendLine("ScriptType: v4.00+");
        sb.AppendLine("WrapStyle: 0"); // width-aware wrapping that still honors \N
        sb.AppendLine("ScaledBorderAndShadow: yes");
        sb.AppendLine(CultureInfo.InvariantCulture, $"PlayResX: {playResX}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"PlayResY: {playResY}");
        sb.AppendLine();
        sb.AppendLine("[V4+ Styles]");
        sb.AppendLine("Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding");
        // Field order must match the Format line above. Primary also fills SecondaryColour, Bold
        // uses -1 for true, and marginL fills both MarginL and MarginR.
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
            "Style: Main,{0},{1},{2},{3},{4},{5},{6},0,0,0,100,100,0,0,{7},{8},{9},2,{10},{10},{11},1",
            style.AssFontName, style.FontSize, primary, primary, outline, back,
            style.Bold ? -1 : 0, style.BorderStyle, style.Outline.ToString(CultureInfo.InvariantCulture),
            style.Shadow.ToString(CultureInfo.InvariantCulture), marginL, marginV));
        sb.AppendLine();
        sb.AppendLine("[Events]");
        sb.AppendLine("Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text");

        // Event margins of 0 make each Dialogue use the Main style's margins. Segments are emitted
        // in the given order, unsorted, and blank ones are skipped.
        foreach (var seg in segments)
        {
            var text = seg.Text.Trim();
            if (text.Length == 0) continue;
            if (style.Uppercase) text = text.ToUpperInvariant();
            text = Escape(text);
            sb.AppendLine(CultureInfo.InvariantCulture,
                $"Dialogue: 0,{Time(seg.StartSec)},{Time(seg.EndSec)},Main,,0,0,0,,{text}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Backslashes are doubled first so the backslashes added before braces are not doubled again.
    /// CR is dropped and LF becomes the \N hard break, so a CRLF gives exactly one break.
    /// </summary>
    private static string Escape(string text) =>
        text.Replace("\\", "\\\\")
            .Replace("{", "\\{")
            .Replace("}", "\\}")
            .Replace("\r", "")
            .Replace("\n", "\\N");

    /// <summary>
    /// Produces H:MM:SS.cc, and negative input clamps to 0. For example, 3725.456 s rounds to
    /// 372546 cs, which splits into 1 h (12546 left), 2 min (546 left), 5 s and 46 cs, giving
    /// "1:02:05.46".
    /// </summary>
    private static string Time(double seconds)
    {
        if (seconds < 0) seconds = 0;
        var cs = (int)Math.Round(seconds * 100); // centiseconds
        var h = cs / 360000;
        cs %= 360000;
        var m = cs / 6000;
        cs %= 6000;
        var s = cs / 100;
        cs %= 100;
        return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}.{3:00}", h, m, s, cs);
    }

    /// <summary>
    /// Turns #RRGGBB into &amp;HAABBGGRR. Input that is not exactly six characters after the '#'
    /// (null included) gives black, and any pair that fails to parse becomes 0. For example,
    /// "#FF8800" with alpha 0 gives "&amp;H000088FF".
    /// </summary>
    private static string ToAss(string hex, int alpha)
    {
        hex = (hex ?? "").TrimStart('#');
        byte r = 0, g = 0, b = 0;
        if (hex.Length == 6)
        {
            byte.TryParse(hex.AsSpan(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out r);
            byte.TryParse(hex.AsSpan(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out g);
            byte.TryParse(hex.AsSpan(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b);
        }
        return string.Format(CultureInfo.InvariantCulture, "&H{0:X2}{1:X2}{2:X2}{3:X2}",
            Math.Clamp(alpha, 0, 255), b, g, r);
    }
}
