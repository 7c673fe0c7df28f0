/*
 * Aligns timed transcribed words to the canonical words of a list of ayahs, returning timed chunks
 * of ayah text and a coverage ratio. BuildCanonical flattens the ayahs into one indexed word list
 * with normalized forms. MatchWordsToCanonical maps each recited word to a canonical index by
 * Levenshtein similarity around a moving cursor. The resulting hits are split into chunks, short
 * chunks are folded into same-ayah neighbours, and then overlaps are clipped. This order matters
 * because merging changes chunk spans before clipping sees them.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Infrastructure.Transcription;

public static class QuranWordAligner
{
    /// <summary>
    /// GlobalIdx is the word's position in the flattened list, WordIndex its position within its
    /// ayah; Norm is used for matching, Original for output text.
    /// </summary>
    private sealed record Canon(int GlobalIdx, int Ayah, int WordIndex, string Original, string Norm);
    private sealed record Hit(int CanonIdx, int Ayah, double StartSec, double EndSec);

    public sealed record CanonicalAyah(int AyahNumber, IReadOnlyList<string> Words);

    public sealed record AlignedChunk(
        int AyahNumber,
        string ArabicText,
        double StartSec,
        double EndSec,
        int WordStartIndex,
        int WordEndIndex);

    public sealed record AlignmentResult(IReadOnlyList<AlignedChunk> Chunks, double Coverage);

    /// <summary>
    /// Floor for any match; JumpSimilarity is the stricter bar for candidates outside the search
    /// window or more than one word behind the cursor.
    /// </summary>
    private const double MinSimilarity = 0.62;
    private const double JumpSimilarity = 0.86;
    /// <summary>
    /// Largest canonical index step allowed inside one chunk; PauseGapSec is the longest silence
    /// allowed inside one chunk.
    /// </summary>
    private const int MaxForwardSkip = 6;
    private const double PauseGapSec = 0.9;
    private const double MinChunkSec = 0.85;

    public static AlignmentResult Align(
        IReadOnlyList<TranscribedWord> recitedWords,
        IReadOnlyList<CanonicalAyah> ayahs)
    {
        var canon = BuildCanonical(ayahs);
        // Empty input returns no chunks and coverage 0, which also keeps the coverage division
        // from dividing by zero.
        if (canon.Count == 0 || recitedWords.Count == 0)
        {
            return new AlignmentResult(Array.Empty<AlignedChunk>(), 0);
        }

        var hits = MatchWordsToCanonical(recitedWords, canon);
        if (hits.Count == 0)
        {
            return new AlignmentResult(Array.Empty<AlignedChunk>(), 0);
        }

        // Group consecutive hits into chunks (per ayah, no big skips, short pauses allowed).
        var chunks = GroupHitsIntoChunks(hits, canon);

        // Merge tiny chunks into a neighbouring chunk of the same ayah.
        chunks = MergeUnsafeTinyChunks(chunks, canon);

        // Enforce strict non-overlap between chunks.
        EnforceNonOverlap(chunks);

        // Distinct stops a repeated phrase from counting twice, e.g. 15 hits over 12 distinct
        // indices of 20 canonical words gives 0.6.
        var matchedWords = hits.Select(h => h.CanonIdx).Distinct().Count();
        var coverage = (double)matchedWords / canon.Count;
        return new AlignmentResult(chunks, coverage);
    }

    private static List<Canon> BuildCanonical(IReadOnlyList<CanonicalAyah> ayahs)
    {
        var list = new List<Canon>();
        int idx = 0;
        foreach (var a in ayahs)
        {
            for (int w = 0; w < a.Words.Count; w++)
            {
                var word = a.Words[w];
                // idx runs across ayahs, so GlobalIdx equals the list position that canon[ci] and
                // BuildChunk rely on.
                list.Add(new Canon(idx++, a.AyahNumber, w, word, ArabicTextMatcher.Normalize(word)));
            }
        }
        return list;
    }

    private static List<Hit> MatchWordsToCanonical(IReadOnlyList<TranscribedWord> recited, List<Canon> canon)
    {
        var hits = new List<Hit>(recited.Count);
        // Cursor is the canonical index expected next, one past the last match.
        int cursor = 0;

        foreach (var r in recited)
        {
            var norm = ArabicTextMatcher.Normalize(r.Text);
            // Words that normalize to nothing yield no hit and leave the cursor unchanged.
            if (norm.Length == 0)
            {
                continue;
            }

            int bestIdx = -1;
            double bestScore = double.NegativeInfinity;
            double bestSimilarity = 0;

            void Consider(int ci, bool isLongJump)
            {
                var sim = Similarity(norm, canon[ci].Norm);
                if (sim < MinSimilarity)
                {
                    return;
                }
                if (isLongJump && sim < JumpSimilarity)
                {
                    return;
                }
                // The word just before the cursor passes at the normal threshold, so an
                // immediately repeated word can match; anything further back needs JumpSimilarity.
                if (ci < cursor - 1 && sim < JumpSimilarity)
                {
                    return;
                }
                // Position weight is 1 at the cursor and about 0.37 five words away. For example,
                // sim 0.9 at the cursor scores 0.912, while an exact match five away scores 0.924
                // and wins.
                var posPenalty = Math.Exp(-Math.Abs(ci - cursor) / 5.0);
                var score = sim * 0.88 + posPenalty * 0.12;
                if (score > bestScore)
                {
                    bestScore = score;
                    bestSimilarity = sim;
                    bestIdx = ci;
                }
            }

            // The window runs from 4 words behind to 14 ahead of the cursor, clamped to the list.
            var windowStart = Math.Max(0, cursor - 4);
            var windowEnd = Math.Min(canon.Count - 1, cursor + 14);
            for (int ci = windowStart; ci <= windowEnd; ci++)
            {
                Consider(ci, isLongJump: false);
            }

            // The full scan runs only when the window found nothing or nothing at JumpSimilarity.
            // A far candidate can still outscore a weaker window match.
            if (bestIdx < 0 || bestSimilarity < JumpSimilarity)
            {
                for (int ci = 0; ci < canon.Count; ci++)
                {
                    if (ci < windowStart || ci > windowEnd)
                    {
                        Consider(ci, isLongJump: true);
                    }
                }
            }

            if (bestIdx >= 0)
            {
                var c = canon[bestIdx];
                hits.Add(new Hit(bestIdx, c.Ayah, r.StartSec, r.EndSec));
                // The cursor follows the chosen match, including backward ones.
                cursor = bestIdx + 1;
            }
        }
        return hits;
    }

    private static List<AlignedChunk> GroupHitsIntoChunks(List<Hit> hits, List<Canon> canon)
    {
        var chunks = new List<AlignedChunk>();
        int groupStart = 0;

        // Running to hits.Count flushes the last group when breakHere is forced true.
        for (int i = 1; i <= hits.Count; i++)
        {
            bool breakHere = i == hits.Count;
            if (!breakHere)
            {
                var prev = hits[i - 1];
                var curr = hits[i];
                bool sameAyah = curr.Ayah == prev.Ayah;
                bool forward = curr.CanonIdx > prev.CanonIdx;
                bool smallSkip = curr.CanonIdx - prev.CanonIdx <= MaxForwardSkip;
                bool smallPause = curr.StartSec - prev.EndSec <= PauseGapSec;
                // Requiring a strictly larger index makes repeats and backtracks start a new
                // chunk. Indices 3 then 5 with a 0.4 s gap stay together, while 3 then 10 breaks
                // because the skip of 7 exceeds the limit.
                breakHere = !(sameAyah && forward && smallSkip && smallPause);
            }

            if (breakHere)
            {
                var chunk = BuildChunk(hits, groupStart, i - 1, canon);
                chunks.Add(chunk);
                groupStart = i;
            }
        }
        return chunks;
    }

    private static AlignedChunk BuildChunk(List<Hit> hits, int from, int to, List<Canon> canon)
    {
        // Grouping breaks on an ayah change, so every hit in the range shares this ayah.
        var ayah = hits[from].Ayah;
        int loIdx = int.MaxValue, hiIdx = int.MinValue;
        for (int i = from; i <= to; i++)
        {
            loIdx = Math.Min(loIdx, hits[i].CanonIdx);
            hiIdx = Math.Max(hiIdx, hits[i].CanonIdx);
        }
        // The text spans every canonical word from the lowest to the highest index, including
        // words skipped in recitation.
        var text = string.Join(' ', canon.Where(c => c.GlobalIdx >= loIdx && c.GlobalIdx <= hiIdx && c.Ayah == ayah).OrderBy(c => c.GlobalIdx).Select(c => c.Original));
        var ayahStart = canon.First(c => c.GlobalIdx == loIdx).WordIndex;
        var ayahEnd = canon.First(c => c.GlobalIdx == hiIdx).WordIndex;
        var start = hits[from].StartSec;
        // Pads short chunks, e.g. start 10.0 and last end 10.4 give end 10.85.
        var end = Math.Max(start + MinChunkSec, hits[to].EndSec);
        return new AlignedChunk(ayah, text, start, end, ayahStart, ayahEnd);
    }

    private static void EnforceNonOverlap(List<AlignedChunk> chunks)
    {
        // Sorting by start lets each chunk be compared only with its successor in time.
        chunks.Sort((a, b) => a.StartSec.CompareTo(b.StartSec));
        for (int i = 0; i < chunks.Count - 1; i++)
        {
            if (chunks[i].EndSec <= chunks[i + 1].StartSec)
            {
                continue;
            }
            // Clip the earlier chunk to end when the next starts.
            var clipped = Math.Max(chunks[i].StartSec + 0.05, chunks[i + 1].StartSec);
            chunks[i] = chunks[i] with { EndSec = clipped };
        }
    }

    private static List<AlignedChunk> MergeUnsafeTinyChunks(List<AlignedChunk> chunks, List<Canon> canon)
    {
        // Zero or one chunk is returned unchanged.
        if (chunks.Count <= 1)
        {
            return chunks;
        }

        var result = new List<AlignedChunk>();
        foreach (var c in chunks)
        {
            // Duration here includes any MinChunkSec padding from BuildChunk.
            var wordCount = c.WordEndIndex - c.WordStartIndex + 1;
            var duration = c.EndSec - c.StartSec;
            // Chunks with fewer than 4 words or under 1.1 s fold into the last kept chunk of the
            // same ayah, keeping its start. For example, prev words 0–5 at 8.0–11.0 plus words 6–7
            // ending 12.0 become words 0–7 ending 12.0.
            if ((wordCount < 4 || duration < 1.1) && result.Count > 0 && result[^1].AyahNumber == c.AyahNumber)
            {
                var prev = result[^1];
                var from = Math.Min(prev.WordStartIndex, c.WordStartIndex);
                var to = Math.Max(prev.WordEndIndex, c.WordEndIndex);
                result[^1] = prev with
                {
                    ArabicText = AyahWords(canon, c.AyahNumber, from, to),
                    EndSec = Math.Max(prev.EndSec, c.EndSec),
                    WordStartIndex = from,
                    WordEndIndex = to
                };
            }
            else
            {
                result.Add(c);
            }
        }

        // Second pass: a one-word chunk followed by a chunk of the same ayah
        // is merged into that next chunk.
        for (int i = 0; i < result.Count - 1; i++)
        {
            var c = result[i];
            var next = result[i + 1];
            var wordCount = c.WordEndIndex - c.WordStartIndex + 1;
            // A one-word chunk that stayed separate, such as a first chunk or one following
            // another ayah, is folded forward into the next chunk, taking the earlier start.
            if (wordCount <= 1 && c.AyahNumber == next.AyahNumber)
            {
                var from = Math.Min(c.WordStartIndex, next.WordStartIndex);
                var to = Math.Max(c.WordEndIndex, next.WordEndIndex);
                result[i + 1] = next with
                {
                    ArabicText = AyahWords(canon, c.AyahNumber, from, to),
                    StartSec = Math.Min(c.StartSec, next.StartSec),
                    WordStartIndex = from,
                    WordEndIndex = to
                };
                result.RemoveAt(i);
                // Stepping back re-checks the merged chunk, now at index i, against its own
                // successor.
                i--;
            }
        }
        return result;
    }

    /// <summary>
    /// The ayah's own words over a merged word range, once each and in order: joining the merged
    /// chunks' texts would repeat a phrase the reciter said twice, or put a word recited after a
    /// jump back out of place.
    /// </summary>
    private static string AyahWords(List<Canon> canon, int ayah, int from, int to)
        => string.Join(' ', canon.Where(c => c.Ayah == ayah && c.WordIndex >= from && c.WordIndex <= to).Select(c => c.Original));

    /// <summary>
    /// Returns 1 minus edit distance over the longer length, in 0..1; lengths 5 and 4 with distance
    /// 1 give 0.8.
    /// </summary>
    private static double Similarity(string a, string b)
    {
        if (a == b)
        {
            return 1.0;
        }
        var max = Math.Max(a.Length, b.Length);
        if (max == 0)
        {
            return 0.0;
        }
        var lev = LevenshteinDistance(a, b);
        return 1.0 - (double)lev / max;
    }

    private static int LevenshteinDistance(string a, string b)
    {
        // Keeps only two rows, O(|b|) memory and O(|a|·|b|) time.
        var prev = new int[b.Length + 1];
        var curr = new int[b.Length + 1];
        for (int j = 0; j <= b.Length; j++)
        {
            prev[j] = j;
        }
        for (int i = 1; i <= a.Length; i++)
        {
            curr[0] = i;
            for (int j = 1; j <= b.Length; j++)
            {
                var cost = a[i - 1] == b[j - 1] ? 0 : 1;
                // Takes the cheapest of insertion, deletion, and substitution or match.
                curr[j] = Math.Min(Math.Min(curr[j - 1] + 1, prev[j] + 1), prev[j - 1] + cost);
            }
            (prev, curr) = (curr, prev);
        }
        // After the final swap, prev holds the last row; for an empty a it is the initial row,
        // giving b.Length.
        return prev[b.Length];
    }
}
