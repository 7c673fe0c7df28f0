/*
 * Maps a speech-to-text transcript onto a verse's original words. Both sides are normalized, every
 * contiguous span of the verse is scored against the transcript word by word, and the best span is
 * returned in its original spelling. An empty transcript, or a best score below 0.25, returns the
 * whole verse.
 */
using System.Text.RegularExpressions;

namespace Cyredex.Infrastructure.Transcription;

public static class ArabicTextMatcher
{
    public static string MatchToQuranText(string[] quranWordsOriginal, string whisperText)
    {
        if (quranWordsOriginal.Length == 0) return string.Empty;

        var quran = Array.ConvertAll(quranWordsOriginal, Normalize);
        var whisper = whisperText
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(Normalize)
            .Where(w => w.Length > 0)
            .ToArray();

        if (whisper.Length == 0) return string.Join(' ', quranWordsOriginal);

        int n = quran.Length, m = whisper.Length;
        int bestStart = 0, bestLen = n;
        double bestScore = -1;

        for (int start = 0; start < n; start++)
        {
            for (int len = 1; len <= n - start; len++)
            {
                int matches = 0;
                for (int j = 0; j < Math.Min(m, len); j++)
                    if (quran[start + j] == whisper[j]) matches++;

                // Dividing by the longer length penalizes spans that are too long or too short: 2
                // matches on a 2-word span score 1.0, but on a 4-word span only 0.5.
                double score = (double)matches / Math.Max(m, len);
                if (score > bestScore)
                {
                    bestScore = score;
                    bestStart = start;
                    bestLen = len;
                }
            }
        }

        if (bestScore < 0.25) return string.Join(' ', quranWordsOriginal);

        return string.Join(' ', quranWordsOriginal.Skip(bestStart).Take(bestLen));
    }

    private static readonly Regex DiacriticsRe = new(
        @"[ً-ٰٟۖ-ۜ۟-ۤۧ-۪ۨ-ۭـ]",
        RegexOptions.Compiled);

    /// <summary>
    /// Strips every character matched by DiacriticsRe, then folds the letter variants below into
    /// one form.
    /// </summary>
    public static string Normalize(string word)
    {
        word = DiacriticsRe.Replace(word, "");
        // Hamza/alif variants → baseline
        word = word
            .Replace('آ', 'ا').Replace('أ', 'ا')
            .Replace('إ', 'ا').Replace('ٱ', 'ا')
            .Replace('ى', 'ي'); // Alif maqṣūrah → Ya
        return word.Trim();
    }
}
