/*
 * Kinds of video content; Quran is 0 and so the default.
 */
namespace Cyredex.Domain.Enums;

public enum ContentType
{
    Quran,
    Hadith,
    BismillahTitle
}
