using Cyredex.Infrastructure.Mushaf;

namespace Cyredex.Web.Helpers;

public static class QuranSurahs
{
    /// <summary>
    /// Number of ayahs in the surah; 0 for a number outside 1–114.
    /// </summary>
    public static int VerseCount(int surah) => QuranMetadata.VerseCount(surah);

    /// <summary>
    /// The range of the same length right after the given one. It continues in the same surah,
    /// cut at the surah's last ayah; a finished surah moves on to ayah 1 of the next. A one-ayah
    /// result has a null end. Returns null after the last ayah of surah 114 or for an invalid range.
    /// Example: 2:280–284 gives 2:285–286, then 3:1–5.
    /// </summary>
    public static (int Surah, int AyahStart, int? AyahEnd)? NextRange(int surah, int ayahStart, int? ayahEnd)
    {
        var count = VerseCount(surah);
        if (count == 0 || ayahStart < 1)
            return null;

        var end = Math.Min(ayahEnd is { } e && e > ayahStart ? e : ayahStart, count);
        var length = Math.Max(1, end - ayahStart + 1);

        var nextSurah = surah;
        var nextStart = end + 1;
        if (nextStart > count)
        {
            if (surah == 114)
                return null;
            nextSurah = surah + 1;
            nextStart = 1;
            count = VerseCount(nextSurah);
        }

        var nextEnd = Math.Min(nextStart + length - 1, count);
        return (nextSurah, nextStart, nextEnd > nextStart ? nextEnd : null);
    }
}
